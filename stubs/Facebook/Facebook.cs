// Stand-in for the Facebook SDK: Init calls back at once, ActivateApp prints, and the deferred
// app link is "{}" or, where the setting FB_DEFERRED_LINK gives a link, {"target_url": link}.
using System;
using System.Text.Json;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result);

    public interface IAppLinkResult
    {
        string RawResult { get; }
    }

    class AppLinkResult : IAppLinkResult
    {
        public string RawResult { get; set; }
    }

    public static class FB
    {
        public static void Init(InitDelegate onInitComplete)
        {
            onInitComplete();
        }

        public static void ActivateApp()
        {
            Console.WriteLine("Facebook app activated");
        }

        public static class Mobile
        {
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
            {
                string link = Environment.GetEnvironmentVariable("FB_DEFERRED_LINK");
                string raw = string.IsNullOrEmpty(link) ? "{}" : "{\"target_url\":" + JsonSerializer.Serialize(link) + "}";
                callback(new AppLinkResult { RawResult = raw });
            }
        }
    }
}
