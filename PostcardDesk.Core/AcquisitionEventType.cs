/*
 * Kinds of acquisition event; Unknown comes first, so it is the default value.
 */
namespace PostcardDesk.Core;

public enum AcquisitionEventType
{
    Unknown,
    Purchase,
    Gift,
    Trade,
    Inheritance,
    Sale,
}
