/*
 * Resolves services and objects through an IObjectBuilder, falling back to building a default
 * implementation when the builder yields nothing for the requested service type.
 */
namespace SimpleServiceBus.Utilities.ObjectBuilder
{
  using System;

  /// <summary>
  /// Hands every request on to an IObjectBuilder, a DefaultObjectBuilder unless one is given.
  /// </summary>
  public class DefaultObjectBuilderService : IObjectBuilderService
  {
    private readonly IObjectBuilder _objectBuilder;

    public DefaultObjectBuilderService()
      : this(new DefaultObjectBuilder())
    {
    }

    public DefaultObjectBuilderService(IObjectBuilder objectBuilder)
    {
      _objectBuilder = objectBuilder;
    }

    public TService BuildService<TService, DefaultImplementation>() where DefaultImplementation : TService
    {
      object registered = _objectBuilder.TryBuild(typeof(TService));
      if (registered != null)
        return (TService)registered;
      // A null from TryBuild means nothing is registered for TService, so DefaultImplementation is
      // made through its public parameterless constructor, and Activator throws if it has none.
      return Activator.CreateInstance<DefaultImplementation>();
    }

    public T BuildObject<T>()
    {
      return _objectBuilder.Build<T>();
    }

    public void RegisterSingleton<SingletonType>(SingletonType singleton)
    {
      _objectBuilder.RegisterSingleton(singleton);
    }
  }
}
