// Stand-in for the Firebase SDK (Analytics and Messaging): it sends nothing. Logging prints what
// would be logged; a TokenReceived handler gets this device's token on a later frame, as the
// service calls it once the device has one.
using System;
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public const string EventLogin = "login";

        public static void LogEvent(string name)
        {
            Console.WriteLine("Firebase event " + name);
        }

        public static void LogEvent(string name, string parameterName, double parameterValue)
        {
            Console.WriteLine("Firebase event " + name + " " + parameterName + "=" + parameterValue);
        }

        public static void SetUserId(string userId)
        {
            Console.WriteLine("Firebase user " + userId);
        }
    }
}

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }

        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }
    }

    public static class FirebaseMessaging
    {
        static readonly string token = Guid.NewGuid().ToString("N");

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                Engine.Later(() => value(null, new TokenReceivedEventArgs(token)));
            }
            remove
            {
            }
        }
    }
}
