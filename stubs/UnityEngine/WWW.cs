// Stand-in for Unity's WWW (a real HTTP GET) and AndroidJavaClass (which calls the C# class of the
// same full name among the stand-ins). UNITY_HOSTS ("host=address:port,...") sends a request for a
// listed host over plain HTTP to that address instead, path and query kept.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<string> request;
        string failure;

        public WWW(string url)
        {
            request = Get(Redirect(url));
            Engine.requests.Add(request);
        }

        static string Redirect(string url)
        {
            Uri uri = new Uri(url);
            foreach (string entry in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=');
                if (pair.Length == 2 && pair[0].Trim() == uri.Host)
                {
                    return "http://" + pair[1].Trim() + uri.PathAndQuery;
                }
            }
            return url;
        }

        async Task<string> Get(string url)
        {
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                return body;
            }
            catch (Exception e)
            {
                failure = e.Message;
                return "";
            }
        }

        public bool isDone
        {
            get { return request.IsCompleted; }
        }

        public string error
        {
            get { return isDone ? failure : null; }
        }

        public string text
        {
            get { return isDone ? request.Result : ""; }
        }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }

    public class AndroidJavaClass
    {
        readonly Type type;

        public AndroidJavaClass(string className)
        {
            // Unity's AndroidJavaClass reaches a Java class through JNI; here First throws
            // InvalidOperationException when no loaded assembly has a type of that full name.
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return (T)type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }
    }
}
