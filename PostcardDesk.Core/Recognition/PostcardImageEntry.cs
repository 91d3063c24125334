/*
 * Immutable record pairing a postcard type's identifier with its list of image paths.
 */
using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using PostcardDesk.Core;

namespace PostcardDesk.Core.Recognition;

public record PostcardImageEntry(Guid PostcardTypeId, IReadOnlyList<string> ImagePaths);
