/*
 * Starts a downloaded installer with a fixed set of silent-install arguments and then shuts the
 * app down so the installer can replace its files. DownloadDirectory gives the per-user local
 * application data folder where downloaded updates are kept.
 */
using System;
using System.Diagnostics;
using System.IO;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace PostcardDesk.App.Services;

/// <summary>Lance l'installateur silencieux puis libère l'application pour qu'il remplace les fichiers.</summary>
public sealed class AppUpdateInstaller
{
    public const string Arguments = "/SILENT /SP- /NORESTART /CLOSEAPPLICATIONS /NOFORCECLOSEAPPLICATIONS /UPDATE=1";

    public void InstallAndExit(string installerPath)
    {
        // A missing installer throws before any process starts, so the app keeps running.
        if (!File.Exists(installerPath)) throw new FileNotFoundException("Installateur introuvable.", installerPath);
        var start = new ProcessStartInfo(installerPath)
        {
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(installerPath),
            Arguments = Arguments
        };
        // Disposing the Process handle when the method returns does not stop the installer
        // process.
        using var process = Process.Start(start) ?? throw new InvalidOperationException("L'installateur n'a pas démarré.");
        // With a desktop lifetime the app shuts down in order; otherwise Environment.Exit(0) ends
        // the process at once.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.Shutdown();
        else
            Environment.Exit(0);
    }

    /// <summary>Dossier des mises à jour téléchargées, dans les données utilisateur.</summary>
    public static string DownloadDirectory => Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData), "PostcardDesk", "updates");
}
