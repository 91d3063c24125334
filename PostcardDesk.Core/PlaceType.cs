/*
 * Place levels from Country down to PointOfInterest; Unknown is the default.
 */
namespace PostcardDesk.Core;

public enum PlaceType
{
    Unknown,
    Country,
    Region,
    Department,
    Municipality,
    District,
    PointOfInterest,
}
