namespace PostcardDesk.Core.Images;

public interface IImageCropper
{
    // Crops the already-oriented source by a relative rect (0..1, top-left-anchored) and
    // writes the result to the temp folder; returns its path. The source file is untouched.
    string CropToTemp(string sourcePath, double relX, double relY, double relW, double relH);
}
