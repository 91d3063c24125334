/*
 * Image faces of a card; Unknown is zero and the default.
 */
namespace PostcardDesk.Core;

public enum PostcardFace
{
    Unknown,
    Front,
    Back,
    Detail,
    PostmarkDetail,
    StampDetail,
    ConditionDetail,
}
