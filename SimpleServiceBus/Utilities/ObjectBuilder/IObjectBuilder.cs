namespace SimpleServiceBus.Utilities.ObjectBuilder
{
  using System;

  /// <summary>
  /// Inversion of control container: Build creates or returns an instance of the type, TryBuild
  /// gives null for a type it has nothing registered for.
  /// </summary>
  public interface IObjectBuilder
  {
    T TryBuild<T>();

    object TryBuild(Type typeToBuild);

    T Build<T>();

    object Build(Type typeToBuild);

    void RegisterSingleton<SingletonType>(SingletonType singleton);
  }
}
