/*
 * Kinds of postcard production; Unknown is the default and Other covers the rest.
 */
namespace PostcardDesk.Core;

public enum PostcardProductionType
{
    Unknown,
    PrintedPostcard,
    RealPhotoPostcard,
    ArtistPostcard,
    AdvertisingPostcard,
    HandmadePostcard,
    OfficialPostcard,
    SouvenirCard,
    Other,
}
