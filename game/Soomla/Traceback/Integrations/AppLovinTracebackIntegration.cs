/*
 * Describes the AppLovin integration to the native traceback layer by overriding
 * NativeTracebackIntegration with fixed values: an internal name, a display name, a version
 * string, and the paths of the iOS and Android native libraries it depends on.
 */
using System;
using UnityEngine;

namespace Soomla.Traceback.Integrations
{
    public class AppLovinTracebackIntegration : NativeTracebackIntegration
    {
        private const string TAG = "SoomlaTraceback AppLovinIntegration";

        private static AppLovinTracebackIntegration instance = null;
        /// <summary>
        /// The constructor is private, so the only instance comes from the Instance property.
        /// </summary>
        private AppLovinTracebackIntegration()
        {

        }

        private static AppLovinTracebackIntegration Instance
        {
            get
            {
                // Creates the instance on first read; later reads return that same object.
                if (instance == null)
                {
                    instance = new AppLovinTracebackIntegration();
                }
                return instance;
            }
        }

        public override string GetIntegrationName()
        {
            return "applovin";
        }

        public override string GetIntegrationDisplayName()
        {
            return "AppLovin";
        }

        public override string GetIntegrationVersion()
        {
            return "4.1.0";
        }

        public override string[] GetDependencies()
        {
            // Lists one native library per platform: an iOS static library and an Android jar.
            return new String[]
            {
                "Plugins/iOS/SoomlaTraceback/libAppLovinTracebackIntegration.a",
                "Plugins/Android/SoomlaTraceback/libs/AppLovinTracebackIntegration.jar"
            };
        }

        public override string GetiOSClassName()
        {
            return "";
        }

        public override string GetAndroidClassName()
        {
            return "";
        }
    }
}
