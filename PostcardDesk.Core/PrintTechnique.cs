/*
 * Print techniques of a card; Unknown is zero and the default.
 */
namespace PostcardDesk.Core;

public enum PrintTechnique
{
    Unknown,
    Phototypie,
    Heliogravure,
    Lithography,
    Chromolithography,
    Offset,
    SilverGelatin,
    Bromide,
    DigitalPrint,
}
