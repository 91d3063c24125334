using System;

namespace PostcardDesk.App.ViewModels;

/// <summary>Une carte présentée en pastille : identifiant, libellé et image éventuelle.</summary>
public record PostcardChip(Guid Id, string Label, string? ImagePath);
