// Stand-in for the studio's tracking server, listening on 127.0.0.1:PORT. newuser.php registers a
// new install under the next id and answers {"id":"N","cc":"CC"}, CC taken from the locale in the
// user agent; fcm.php records a user's push token and answers ok. It prints each request it serves.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public class TrackServer
{
    readonly HttpListener listener = new HttpListener();
    public readonly List<string> installs = new List<string>();
    public readonly Dictionary<string, string> tokens = new Dictionary<string, string>();

    public static void Main(string[] args)
    {
        TrackServer server = new TrackServer(int.Parse(args[0]));
        Console.WriteLine("Tracking server on 127.0.0.1:" + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public TrackServer(int port)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Close();
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            Console.WriteLine("TrackServer GET " + context.Request.RawUrl);
            string answer = Answer(context.Request.Url.AbsolutePath, context.Request.QueryString);
            byte[] body = Encoding.UTF8.GetBytes(answer ?? "not found");
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    string Answer(string path, System.Collections.Specialized.NameValueCollection query)
    {
        lock (installs)
        {
            if (path == "/audience/newuser.php")
            {
                installs.Add(query["ua"] ?? "");
                Match locale = Regex.Match(query["ua"] ?? "", @"; [a-z]{2,3}_([A-Z]{2}); ");
                return "{\"id\":\"" + installs.Count + "\",\"cc\":\"" + locale.Groups[1].Value + "\"}";
            }
            if (path == "/audience/fcm.php")
            {
                tokens[query["u"] ?? ""] = query["t"];
                return "ok";
            }
            return null;
        }
    }
}
