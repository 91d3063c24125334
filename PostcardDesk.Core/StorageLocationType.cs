/*
 * Kinds of storage location; Unknown is the default and Custom covers the rest.
 */
namespace PostcardDesk.Core;

public enum StorageLocationType
{
    Unknown,
    Album,
    Binder,
    Box,
    Sleeve,
    Drawer,
    Custom,
}
