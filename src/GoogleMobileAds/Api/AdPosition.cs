/*
 * These are fixed integer codes, zero to six, for where an overlay ad sits.
 */
namespace GoogleMobileAds.Api
{
    // Use to position overlay ads in a container.
    public enum AdPosition
    {
        Top = 0,
        Bottom = 1,
        TopLeft = 2,
        TopRight = 3,
        BottomLeft = 4,
        BottomRight = 5,
        Center = 6
    }
}
