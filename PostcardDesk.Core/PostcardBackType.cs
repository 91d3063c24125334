/*
 * Kinds of postcard back; Unknown is zero and the default.
 */
namespace PostcardDesk.Core;

public enum PostcardBackType
{
    Unknown,
    UndividedBack,
    DividedBack,
    ModernBack,
    Precursor,
    SpecialLayout,
}
