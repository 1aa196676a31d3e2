// Stand-in for the Google Analytics plug-in: a behaviour that, once awake, is the instance, and
// prints what it logs.
using System;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    static GoogleAnalyticsV4 instance;
    public string bundleVersion;

    public static GoogleAnalyticsV4 getInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
    }

    public void LogScreen(string title)
    {
        Console.WriteLine("GA screen " + title + " (" + bundleVersion + ")");
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Console.WriteLine("GA event " + eventCategory + " " + eventAction + " " + eventLabel + " " + value);
    }
}
