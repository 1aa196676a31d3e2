// Stand-in for the AppLovin SDK: starting it prints.
using System;

public static class AppLovin
{
    public static void InitializeSdk()
    {
        Console.WriteLine("AppLovin SDK initialized");
    }
}
