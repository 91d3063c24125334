namespace PostcardDesk.Core.Licensing;

public enum LicenseMode
{
    // No valid local license.
    Locked,
    /// <summary>
    /// Trial and Full both count as licensed.
    /// </summary>
    Trial,
    Full,
}
