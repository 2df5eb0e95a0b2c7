namespace SimpleServiceBus.Utilities.ObjectBuilder
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Object builder without a container: registered singletons are returned by their type, and
  /// concrete types are created with their parameterless constructor.
  /// </summary>
  public class DefaultObjectBuilder : IObjectBuilder
  {
    private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

    public T TryBuild<T>()
    {
      return (T)TryBuild(typeof(T));
    }

    public object TryBuild(Type typeToBuild)
    {
      object singleton;
      lock (_singletons)
        _singletons.TryGetValue(typeToBuild, out singleton);
      return singleton;
    }

    public T Build<T>()
    {
      return (T)Build(typeof(T));
    }

    public object Build(Type typeToBuild)
    {
      return TryBuild(typeToBuild) ?? Activator.CreateInstance(typeToBuild);
    }

    public void RegisterSingleton<SingletonType>(SingletonType singleton)
    {
      lock (_singletons)
        _singletons[typeof(SingletonType)] = singleton;
    }
  }
}
