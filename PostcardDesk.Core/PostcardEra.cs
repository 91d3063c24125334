/*
 * Postcard eras; Unknown is zero and the default, then Precursor through Modern.
 */
namespace PostcardDesk.Core;

public enum PostcardEra
{
    Unknown,
    Precursor,
    GoldenAge,
    Interwar,
    WWII,
    SemiModern,
    Modern,
}
