using System.Collections.Generic;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    // This represents the common client interface for setting up Custom Native Ads in Unity.
    public interface ICustomNativeTemplateClient
    {
        // Gets the ID of the Custom Native template used by this Custom Native ad specified in the
        // admob UI.
        string GetTemplateId();

        // Fetches the byte[] for a given key.
        byte[] GetImageByteArray(string key);

        // Returns a list of all available asset names.
        List<string> GetAvailableAssetNames();

        // Fetches the text for a given key.
        string GetText(string key);

        // This is an API to perform a click. The clickable asset should be specified.
        // The app should call this in its Action that is performed when the image is clicked.
        void PerformClick(string assetName);

        // This is an API to record an impression. The app should call this
        // when custom native ad is shown in app.
        void RecordImpression();
    }
}
