/*
 * Mirrors LAME encoder options as typed enums whose explicit underlying types and values fix the
 * exact integer each option carries.
 */
namespace NAudio.Lame.DLL
{
    public enum VBRMode : uint
    {
        Off = 0,
        MT,
        RH,
        ABR,
        MTRH,
        /// <summary>
        /// Default is an alias with the same value as MTRH, so the two names compare equal.
        /// </summary>
        Default = MTRH
    }

    public enum MPEGMode : uint
    {
        Stereo = 0,
        DualChannel = 2,
        Mono = 3,
        NotSet = 4
    }

    public enum MPEGVersion : int
    {
        MPEG2 = 0,
        MPEG1,
        MPEG2_5
    }

    public enum ASMOptimizations : uint
    {
        MMX = 1,
        AMD_3DNow = 2,
        SSE = 3
    }
}
