/*
 * Roles a creator can hold; Unknown is zero and the default.
 */
namespace PostcardDesk.Core;

public enum CreatorRole
{
    Unknown,
    Photographer,
    Illustrator,
    Author,
}
