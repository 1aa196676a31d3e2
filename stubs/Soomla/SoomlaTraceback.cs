// Stand-in for the Soomla Traceback SDK: Initialize loads the add-ons as the SDK does, taking each
// concrete NativeTracebackIntegration from its class' static Instance property, and prints what
// each declares. SoomlaTraceback (the namespace) is only imported by the scripts.
using System;
using System.Linq;
using System.Reflection;

namespace Soomla.Traceback
{
    public static class SoomlaTraceback
    {
        public static void Initialize(string appKey)
        {
            Console.WriteLine("Soomla Traceback initializes with " + appKey);
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes()))
            {
                if (!type.IsAbstract && type.IsSubclassOf(typeof(Integrations.NativeTracebackIntegration)))
                {
                    PropertyInfo instance = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    Integrations.NativeTracebackIntegration integration = (Integrations.NativeTracebackIntegration)instance.GetValue(null);
                    Console.WriteLine("Soomla Traceback loads " + integration.GetIntegrationName() + " (" + integration.GetIntegrationDisplayName()
                        + " " + integration.GetIntegrationVersion() + "), dependencies: " + string.Join(", ", integration.GetDependencies())
                        + ", iOS class '" + integration.GetiOSClassName() + "', Android class '" + integration.GetAndroidClassName() + "'");
                }
            }
        }
    }
}

namespace Soomla.Traceback.Integrations
{
    public abstract class NativeTracebackIntegration
    {
        public abstract string GetIntegrationName();
        public abstract string GetIntegrationDisplayName();
        public abstract string GetIntegrationVersion();
        public abstract string[] GetDependencies();
        public abstract string GetiOSClassName();
        public abstract string GetAndroidClassName();
    }
}

namespace SoomlaTraceback
{
    class Namespace
    {
    }
}
