namespace PostcardDesk.Core.Images;

public interface IImageBackgroundRemover
{
    // Removes the photo's background (local AI, no network) and writes a transparent PNG
    // to the temp folder; returns its path. The source file is never changed. Throws on
    // failure or if the background isn't clearly removable.
    string RemoveBackgroundToTemp(string sourcePath);
}
