/*
 * Verification states; Unverified is zero, so an unset field reads Unverified.
 */
namespace PostcardDesk.Core;

public enum VerificationStatus
{
    Unverified,
    Verified,
    NeedsReview,
}
