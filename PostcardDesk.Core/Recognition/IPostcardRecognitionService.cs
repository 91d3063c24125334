namespace PostcardDesk.Core.Recognition;

public interface IPostcardRecognitionService
{
    // Rank catalogue entries by visual closeness to the query photo.
    IReadOnlyList<PostcardMatch> Match(string queryImagePath, IEnumerable<PostcardImageEntry> catalogue, int topN = 5);

    // Rank by the pooled fingerprint of both sides (reverse flipped onto the obverse).
    IReadOnlyList<PostcardMatch> MatchTwoSided(string obverseImagePath, string reverseImagePath, IEnumerable<PostcardSidedEntry> catalogue, int topN = 5);
}
