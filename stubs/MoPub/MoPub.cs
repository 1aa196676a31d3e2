// Stand-in for the MoPub ad SDK: it shows no ads. It answers as the SDK does, on a later frame:
// the SDK initialized, a banner loaded, an interstitial loaded; showing prints what is shown.
// The consent dialog is wanted until consent is granted.
using System;
using UnityEngine;

public class MoPubBase
{
    public class SdkConfiguration
    {
        public string AdUnitId;
        public AdvancedBidder[] AdvancedBidders;
        public RewardedNetwork[] NetworksToInit;
        public MediationSetting[] MediationSettings;
    }

    public class AdvancedBidder
    {
    }

    public class RewardedNetwork
    {
    }

    public class MediationSetting
    {
    }

    public enum AdPosition
    {
        BottomCenter
    }

    public static class Consent
    {
        public enum Status
        {
            Unknown, Consented
        }
    }
}

public class MoPubAndroid : MoPubBase
{
    internal static bool consented;

    public static void InitializeSdk(SdkConfiguration sdkConfiguration)
    {
        Console.WriteLine("MoPub initializes with " + sdkConfiguration.AdUnitId);
        Engine.Later(() => MoPubManager.OnSdkInitializedEvent?.Invoke(sdkConfiguration.AdUnitId));
    }

    /// <summary>
    /// Empty here; the MoPub plugin creates the native banner plugin for each ad unit.
    /// </summary>
    public static void LoadBannerPluginsForAdUnits(string[] adUnitIds)
    {
    }

    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds)
    {
    }

    public static void CreateBanner(string adUnitId, AdPosition position)
    {
        Console.WriteLine("MoPub requests banner " + adUnitId);
        // Always reports a load, height 50, on a later frame and never raises OnAdFailedEvent,
        // which the SDK raises when no banner is served.
        Engine.Later(() => MoPubManager.OnAdLoadedEvent?.Invoke(adUnitId, 50));
    }

    public static void ShowBanner(string adUnitId, bool shouldShow)
    {
        Console.WriteLine("MoPub " + (shouldShow ? "shows" : "hides") + " banner " + adUnitId);
    }

    public static void RequestInterstitialAd(string adUnitId)
    {
        Console.WriteLine("MoPub requests interstitial " + adUnitId);
        Engine.Later(() => MoPubManager.OnInterstitialLoadedEvent?.Invoke(adUnitId));
    }

    public static void ShowInterstitialAd(string adUnitId)
    {
        Console.WriteLine("MoPub shows interstitial " + adUnitId);
    }

    public static bool ShouldShowConsentDialog
    {
        get { return !consented; }
    }

    public static Consent.Status CurrentConsentStatus
    {
        get { return consented ? Consent.Status.Consented : Consent.Status.Unknown; }
    }

    public static class PartnerApi
    {
        public static void GrantConsent()
        {
            Console.WriteLine("MoPub consent granted");
            consented = true;
        }
    }
}

public static class MoPubManager
{
    public static Action<string> OnSdkInitializedEvent;
    public static Action<string, float> OnAdLoadedEvent;
    public static Action<string, string> OnAdFailedEvent;
    public static Action<string> OnInterstitialLoadedEvent;
    public static Action<string, string> OnInterstitialFailedEvent;
}
