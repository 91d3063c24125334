/*
 * Tests the installer update service, whose manifest address comes from the
 * POSTCARDDESK_UPDATE_ENDPOINT environment variable. UpdateHost serves a dictionary of paths on a
 * free loopback port, points the variable at its manifest, and restores the previous value on
 * Dispose. The tests check version comparison, the errors reported for a bad manifest, a missing
 * manifest and an unreachable host, and that a downloaded installer is kept only when its SHA-256
 * matches.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using DeskSuite.Localization;
using PostcardDesk.Core;
using PostcardDesk.Core.Interfaces;
using PostcardDesk.Infrastructure;

namespace PostcardDesk.Tests.Infrastructure;

public class UpdateServiceTests
{
    private const string EndpointVariable = "POSTCARDDESK_UPDATE_ENDPOINT";

    private static int FreePort()
    {
        // Binding to port 0 makes the system choose a free loopback port, which is read and
        // released for the caller to use.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>Serves the given paths on 127.0.0.1 (404 for the rest) and points the update endpoint at its manifest.</summary>
    private sealed class UpdateHost : IDisposable
    {
        private readonly HttpListener _listener = new();
        /// <summary>
        /// Read as the object is created, before the constructor overwrites the variable, so
        /// Dispose can put the old value back.
        /// </summary>
        private readonly string? _previous = Environment.GetEnvironmentVariable(EndpointVariable);
        public Dictionary<string, byte[]> Files { get; } = new();
        public string Url { get; } = $"http://127.0.0.1:{FreePort()}";

        public UpdateHost()
        {
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Environment.SetEnvironmentVariable(EndpointVariable, Url + "/manifest.json");
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    try { c = await _listener.GetContextAsync(); } catch (Exception) { return; }
                    // Files are looked up by the request's absolute path, so keys must start with
                    // "/". Unknown paths get a 404 with an empty body.
                    if (Files.TryGetValue(c.Request.Url!.AbsolutePath, out var body))
                        await c.Response.OutputStream.WriteAsync(body);
                    else
                        c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            });
        }

        /// <summary>
        /// The manifest points at this host's /setup.exe. The default hash "00" matches no file,
        /// which is enough for tests that only compare versions.
        /// </summary>
        public void Manifest(string version, string sha256 = "00") => Files["/manifest.json"] = Encoding.UTF8.GetBytes(
            $$"""{"version":"{{version}}","installerUrl":"{{Url}}/setup.exe","sha256":"{{sha256}}"}""");

        public void Dispose()
        {
            _listener.Close();
            Environment.SetEnvironmentVariable(EndpointVariable, _previous);
        }
    }

    [Fact]
    public async Task Check_ComparesVersionsAsVersionsAndReportsAnUnreachableHostOrABadManifest()
    {
        var updates = new UpdateService();
        using (var host = new UpdateHost())
        {
            // "0.10.0" has to be offered as newer than AppInfo.Version, although compared as text
            // it would sort below a version such as "0.9.0".
            host.Manifest("0.10.0");
            var newer = await updates.CheckForUpdateAsync();
            Assert.True(newer.IsUpdateAvailable);
            Assert.Equal(("0.10.0", AppInfo.Version, null), (newer.Manifest!.Version, newer.CurrentVersion, newer.Error));

            host.Manifest(AppInfo.Version);
            var same = await updates.CheckForUpdateAsync();
            Assert.False(same.IsUpdateAvailable);
            Assert.Null(same.Error);

            // An HTML page and a 404 each give UpdateManifestInvalid as the error.
            host.Files["/manifest.json"] = Encoding.UTF8.GetBytes("<html>moved</html>");
            Assert.Equal(Localizer.Current["UpdateManifestInvalid"], (await updates.CheckForUpdateAsync()).Error);
            host.Files.Remove("/manifest.json");
            Assert.Equal(Localizer.Current["UpdateManifestInvalid"], (await updates.CheckForUpdateAsync()).Error);
        }

        var previous = Environment.GetEnvironmentVariable(EndpointVariable);
        // The port is released before use, so nothing listens there. The check fails to connect
        // and reports the fixed code "network" instead of a localised text.
        Environment.SetEnvironmentVariable(EndpointVariable, $"http://127.0.0.1:{FreePort()}/manifest.json");
        try
        {
            var offline = await updates.CheckForUpdateAsync();
            Assert.Equal((false, "network"), (offline.IsUpdateAvailable, offline.Error));
        }
        finally { Environment.SetEnvironmentVariable(EndpointVariable, previous); }
    }

    [Fact]
    public async Task Download_KeepsTheInstallerOnlyWhenItsSha256Matches()
    {
        using var data = new TestData();
        using var host = new UpdateHost();
        var installer = Encoding.UTF8.GetBytes(new string('x', 200_000));
        host.Files["/setup.exe"] = installer;
        var sha = Convert.ToHexString(SHA256.HashData(installer));
        var destination = Path.Combine(data.Root, "updates", "setup.exe");
        var updates = new UpdateService();
        var progress = new List<double>();

        var manifest = new UpdateManifest("0.3.0", host.Url + "/setup.exe", sha);
        // A matching hash keeps the file with the served bytes, and the final progress report is
        // 1.0.
        Assert.True(await updates.DownloadAndVerifyAsync(manifest, destination, new SyncProgress(progress.Add)));
        Assert.Equal(installer, File.ReadAllBytes(destination));
        Assert.Equal(1.0, progress[^1]);

        // A hash of 64 zeros fails verification, and the file written at the destination by the
        // previous call is removed.
        Assert.False(await updates.DownloadAndVerifyAsync(manifest with { Sha256 = new string('0', 64) }, destination));
        Assert.False(File.Exists(destination));
    }

    private sealed class SyncProgress(Action<double> report) : IProgress<double>
    {
        public void Report(double value) => report(value);
    }
}
