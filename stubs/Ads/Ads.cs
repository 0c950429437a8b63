// Stand-ins for the ad SDKs: no ad can be shown here. The rewarded video always answers Failed,
// and the interstitial at a screen change shows nothing. No start, setting or stand-in opens a lock.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest { }
    public class CustomNativeEventArgs : EventArgs { }
    public class AdFailedToLoadEventArgs : EventArgs { }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ad " + placementId + ": no ad can be shown here");
            options.resultCallback?.Invoke(ShowResult.Failed);
        }
    }
}

namespace Ads
{
    public static class AdmobController
    {
        public static void SceneLoading() { }
    }
}
