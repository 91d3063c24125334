/*
 * Holds one grading-catalog defect: a fixed key and label plus presence and severity state that
 * the UI can bind to and track changes on. BuildCatalog creates new instances on each call, so
 * every returned catalog starts with all defects absent and at index 0, and it shares no state
 * with earlier catalogs.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using PostcardDesk.App.Services;
namespace PostcardDesk.App.ViewModels;

/// <summary>
/// One defect row in the editor's grading catalog: a checkbox (present/absent) plus a
/// severity (light / medium / severe).
/// </summary>
public partial class DefectItem : ObservableObject
{
    /// <summary>
    /// Key is the stable identifier, while Label holds whatever text L.T returns for the matching
    /// resource name.
    /// </summary>
    public string Key { get; init; } = "";
    public string Label { get; init; } = "";
    /// <summary>
    /// Filled once per instance at construction, so these texts don't change later for that item;
    /// SeverityIndex selects an entry here.
    /// </summary>
    public string[] Severities { get; } = { L.T("SevLight"), L.T("SevMedium"), L.T("SevSevere") };

    /// <summary>
    /// The toolkit generates a public IsPresent property that raises change notifications; it
    /// starts false.
    /// </summary>
    [ObservableProperty] private bool _isPresent;
    /// <summary>
    /// Starts at 0, the "SevLight" entry, and is kept separately from IsPresent.
    /// </summary>
    [ObservableProperty] private int _severityIndex;

    /// <summary>The fixed defect catalog.</summary>
    public static ObservableCollection<DefectItem> BuildCatalog() => new()
    {
        new DefectItem { Key = "BluntedCorners", Label = L.T("DefectBluntedCorners") },
        new DefectItem { Key = "BentCorners", Label = L.T("DefectBentCorners") },
        new DefectItem { Key = "Crease", Label = L.T("DefectCrease") },
        new DefectItem { Key = "Tear", Label = L.T("DefectTear") },
        new DefectItem { Key = "Missing", Label = L.T("DefectMissing") },
        new DefectItem { Key = "PinHole", Label = L.T("DefectPinHole") },
        new DefectItem { Key = "Stain", Label = L.T("DefectStain") },
        new DefectItem { Key = "Foxing", Label = L.T("DefectFoxing") },
        new DefectItem { Key = "Moisture", Label = L.T("DefectMoisture") },
        new DefectItem { Key = "Discoloration", Label = L.T("DefectDiscoloration") },
        new DefectItem { Key = "Scratch", Label = L.T("DefectScratch") },
        new DefectItem { Key = "Abrasion", Label = L.T("DefectAbrasion") },
        new DefectItem { Key = "FrontWriting", Label = L.T("DefectFrontWriting") },
        new DefectItem { Key = "Adhesive", Label = L.T("DefectAdhesive") },
        new DefectItem { Key = "GlueResidue", Label = L.T("DefectGlueResidue") },
        new DefectItem { Key = "Trimmed", Label = L.T("DefectTrimmed") },
        new DefectItem { Key = "StampRemoved", Label = L.T("DefectStampRemoved") },
        new DefectItem { Key = "Repair", Label = L.T("DefectRepair") },
        new DefectItem { Key = "Lamination", Label = L.T("DefectLamination") }
    };
}
