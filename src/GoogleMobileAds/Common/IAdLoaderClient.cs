using System;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // Represents a client that can load ads.
    public interface IAdLoaderClient
    {
        // This event gets fired when a custom native template ad is loaded.
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        // This event gets fired by the native Android and iOS components when an ad failed to load.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // Loads an ad for the specified request.
        void LoadAd(AdRequest request);
    }
}
