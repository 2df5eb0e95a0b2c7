/*
 * Adapts the object-builder interface to StructureMap's static ObjectFactory, so builds and
 * singleton registrations all share one process-wide container; the generic methods cast results
 * from their Type-based overloads.
 */
using SimpleServiceBus.Utilities.ObjectBuilder;
using System;
using StructureMapObjectFactory = global::StructureMap.ObjectFactory;

namespace SimpleServiceBus.StructureMap
{
	public class StructureMapObjectBuilder : IObjectBuilder
	{
		public T TryBuild<T>()
		{
			return (T)TryBuild(typeof(T));
		}

		public object TryBuild(Type typeToBuild)
		{
			// TryGetInstance yields null rather than throwing when the type cannot be resolved.
			return StructureMapObjectFactory.TryGetInstance(typeToBuild);
		}

		public T Build<T>()
		{
			return (T)Build(typeof(T));
		}

		public object Build(Type typeToBuild)
		{
			return StructureMapObjectFactory.GetInstance(typeToBuild);
		}

		public void RegisterSingleton<SingletonType>(SingletonType singleton)
		{
			// Later builds of SingletonType return this same instance.
			StructureMapObjectFactory.Inject<SingletonType>(singleton);
		}
	}
}
