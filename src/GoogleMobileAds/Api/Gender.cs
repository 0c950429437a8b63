/*
 * These are fixed integer codes, with zero meaning unknown.
 */
namespace GoogleMobileAds.Api
{
    // Constants for the gender values.
    public enum Gender
    {
        Unknown = 0,
        Male = 1,
        Female = 2
    }
}
