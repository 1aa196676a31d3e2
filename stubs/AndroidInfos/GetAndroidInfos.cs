// Stand-in for the studio's Android plug-in (called through AndroidJavaClass): it answers about
// this machine, and SetLoopData keeps and prints what it is given.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace games.loop.androidinfos
{
    public static class GetAndroidInfos
    {
        public static string[] loopData;

        public static string os_version()
        {
            return Environment.OSVersion.Version.ToString();
        }

        // The current culture as ll_CC, e.g. ms_MY.
        public static string locale()
        {
            return CultureInfo.CurrentCulture.Name.Replace('-', '_');
        }

        public static string device()
        {
            return Environment.MachineName;
        }

        public static string build()
        {
            return RuntimeInformation.OSDescription;
        }

        public static void SetLoopData(string audienceId, string game, string version, string userAgent, string idfa, string limitAd)
        {
            loopData = new string[] { audienceId, game, version, userAgent, idfa, limitAd };
            Console.WriteLine("SetLoopData " + string.Join(" ", loopData));
        }
    }
}
