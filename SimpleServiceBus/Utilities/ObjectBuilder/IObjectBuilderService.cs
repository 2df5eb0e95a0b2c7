namespace SimpleServiceBus.Utilities.ObjectBuilder
{
  /// <summary>
  /// The endpoint's access to its object builder.
  /// </summary>
  public interface IObjectBuilderService
  {
    /// <summary>
    /// Returns what is registered for TService, else a new DefaultImplementation.
    /// </summary>
    TService BuildService<TService, DefaultImplementation>() where DefaultImplementation : TService;

    T BuildObject<T>();

    void RegisterSingleton<SingletonType>(SingletonType singleton);
  }
}
