using CommunityToolkit.Mvvm.ComponentModel;
using PostcardDesk.App.Services;

namespace PostcardDesk.App.ViewModels;

/// <summary>
/// Common base that NavigationService accepts for any screen.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
    /// <summary>A load that nobody waits for: if it fails, the user is told instead of left with an empty page.</summary>
    protected static async void Observe(Task load, NotificationService notifications)
    {
        try { await load; }
        catch (Exception ex) { notifications.Notify(L.F("CommonLoadFailed", ex.Message)); }
    }
}
