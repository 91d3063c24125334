using System;

namespace PostcardDesk.App.Services;

/// <summary>Notifications non bloquantes : l'UI écoute Notified et affiche une bannière.</summary>
public class NotificationService
{
    public event Action<string>? Notified;

    /// <summary>
    /// With no subscriber, the message is dropped.
    /// </summary>
    public void Notify(string message) => Notified?.Invoke(message);
}
