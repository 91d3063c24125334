/*
 * Condition grades rising from Poor to Mint; Unknown, value zero, is the default.
 */
namespace PostcardDesk.Core;

public enum PostcardGrade
{
    Unknown,
    Poor,
    Fair,
    Good,
    VeryGood,
    Excellent,
    Mint,
}
