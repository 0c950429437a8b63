namespace GoogleMobileAds.Common
{
    // This represents the common client interface for initializing Google Mobile Ads.
    public interface IMobileAdsClient
    {
        // Initializes the Mobile Ads SDK with the specified app ID.
        void Initialize(string appId);

        // Sets the volume of all ads.
        void SetApplicationVolume(float volume);

        // Controls mute for volume of all ads. Ensure that this method is called before
        // loading an ad to guarantee mute before an ad loads.
        void SetApplicationMuted(bool muted);

        // Sets the iOS-only setting to toggle whether ads should be allowed to play when your app
        // enters the background.
        void SetiOSAppPauseOnBackground(bool pause);
    }
}
