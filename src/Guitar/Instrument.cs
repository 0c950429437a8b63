/*
 * Enumerates instrument choices, with Unset as the zero default before one is chosen.
 */
namespace Guitar
{
    public enum Instrument
    {
        Unset,
        Guitar,
        Bass
    }
}
