// Stand-in for StructureMap 2's static ObjectFactory and StructureMapConfiguration, which the
// StructureMap package served today (4.7.1) no longer has. Every call hands on to one StructureMap
// 4.7.1 Container, which does the real work.
using System;

namespace StructureMap
{
    public static class ObjectFactory
    {
        internal static readonly Container Container = new Container();

        public static object GetInstance(Type pluginType)
        {
            return Container.GetInstance(pluginType);
        }

        public static object TryGetInstance(Type pluginType)
        {
            return Container.TryGetInstance(pluginType);
        }

        public static void Inject<PluginType>(PluginType instance)
        {
            Container.Inject(typeof(PluginType), instance);
        }

        public static void EjectAllInstancesOf<PluginType>()
        {
            Container.EjectAllInstancesOf<PluginType>();
        }
    }

    public static class StructureMapConfiguration
    {
        public static RequestedTypeExpression<PluginType> ForRequestedType<PluginType>()
        {
            return new RequestedTypeExpression<PluginType>();
        }
    }

    public class RequestedTypeExpression<PluginType>
    {
        public void TheDefaultIsConcreteType<ConcreteType>() where ConcreteType : PluginType
        {
            ObjectFactory.Container.Configure(x => x.For(typeof(PluginType)).Use(typeof(ConcreteType)));
        }
    }
}
