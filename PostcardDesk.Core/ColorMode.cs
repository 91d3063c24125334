/*
 * Colour modes of a card image; Unknown is zero and the default.
 */
namespace PostcardDesk.Core;

public enum ColorMode
{
    Unknown,
    BlackAndWhite,
    Sepia,
    Colorized,
    Color,
    MonochromeOther,
}
