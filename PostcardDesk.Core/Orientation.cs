/*
 * Card orientations; Unknown is zero and the default, and Other covers the rest.
 */
namespace PostcardDesk.Core;

public enum Orientation
{
    Unknown,
    Landscape,
    Portrait,
    Square,
    Panoramic,
    Other,
}
