/*
 * Asks the license server whether a catalog package is available for the stored license token. If
 * so, it downloads the announced archive with progress, checks its SHA-256 when one is given,
 * extracts the reference images and records the new version. CheckAsync drops offers that match
 * the installed version or that were postponed less than 14 days ago. Postpone writes the marker
 * CheckAsync reads, and a completed download deletes it. CheckAsync turns every failure into null,
 * whereas DownloadAndStageAsync lets errors propagate.
 */
using System.IO.Compression;
using System.Net.Http.Json;
using System.Text.Json;
using PostcardDesk.Core.Licensing;
using PostcardDesk.Core.Product;
using PostcardDesk.Core.Update;

namespace PostcardDesk.Infrastructure;

/// <summary>
/// Vérifie la disponibilité d'une mise à jour et télécharge l'archive complète base+images.
/// </summary>
public class BaseUpdateService : IBaseUpdateService
{
    /// <summary>
    /// A single static client is shared by all instances and calls.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(30) };
    private static readonly TimeSpan PostponeDelay = TimeSpan.FromDays(14);

    private readonly AppPaths _paths;
    private readonly ILicenseStore _store;
    private readonly IProductConfigProvider _product;

    public BaseUpdateService(AppPaths paths, ILicenseStore store, IProductConfigProvider product)
    {
        _paths = paths;
        _store = store;
        _product = product;
    }

    /// <summary>
    /// The file is re-read and trimmed on every access. The value is null when no version has been
    /// recorded.
    /// </summary>
    public string? InstalledVersion => File.Exists(_paths.CatalogVersionFile)
        ? File.ReadAllText(_paths.CatalogVersionFile).Trim()
        : null;

    public async Task<BaseUpdateInfo?> CheckAsync(CancellationToken ct = default)
    {
        var lic = _store.Load();
        var server = _product.Get().LicenseServerUrl;
        // Without a token or a configured server, no request is made.
        if (string.IsNullOrWhiteSpace(lic?.RawToken) || string.IsNullOrWhiteSpace(server))
        {
            return null;
        }

        try
        {
            // TrimEnd stops a server URL that ends in '/' from producing a doubled slash before
            // base/download.
            using var resp = await Http.PostAsJsonAsync(
                server.TrimEnd('/') + "/base/download", new { token = lic.RawToken }, ct);
            if (!resp.IsSuccessStatusCode)
            {
                return null;
            }

            var doc = await resp.Content.ReadFromJsonAsync<JsonElement>(ct);
            // A missing or false "available" means no offer. A non-boolean value throws inside
            // GetBoolean and ends up as null through the catch below.
            if (!doc.TryGetProperty("available", out var avail) || !avail.GetBoolean())
            {
                return null;
            }

            // version and url are required: GetProperty throws when either is absent, which again
            // yields null.
            var version = doc.GetProperty("version").GetString() ?? "";
            var url = doc.GetProperty("url").GetString() ?? "";
            // checksum and size are optional. An empty checksum skips verification later, and a
            // size of 0 means unknown.
            var checksum = doc.TryGetProperty("checksum", out var cs) ? cs.GetString() ?? "" : "";
            var size = doc.TryGetProperty("size", out var sz) ? sz.GetInt64() : 0L;
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            // Déjà à jour ou reportée → rien.
            if (!string.IsNullOrWhiteSpace(version) && string.Equals(version, InstalledVersion, StringComparison.Ordinal))
            {
                return null;
            }

            if (IsPostponed(version))
            {
                return null;
            }

            return new BaseUpdateInfo(version, url, checksum, size);
        }
        catch
        {
            return null;
        }
    }

    public async Task DownloadAndStageAsync(BaseUpdateInfo info, IProgress<double>? progress, CancellationToken ct = default)
    {
        _paths.EnsureDirectories();
        // This fixed name is reused; File.Create below truncates any leftover from an earlier
        // attempt.
        var tmpZip = Path.Combine(_paths.DataDir, "catalog-download.zip");

        using (var resp = await Http.GetAsync(info.Url, HttpCompletionOption.ResponseHeadersRead, ct))
        {
            resp.EnsureSuccessStatusCode();
            // The Content-Length header wins over the announced size. When both are 0, no
            // intermediate progress is reported.
            var total = resp.Content.Headers.ContentLength ?? info.SizeBytes;
            await using var src = await resp.Content.ReadAsStreamAsync(ct);
            await using var dst = File.Create(tmpZip);
            var buffer = new byte[81920];
            long read = 0;
            int n;
            while ((n = await src.ReadAsync(buffer, ct)) > 0)
            {
                await dst.WriteAsync(buffer.AsMemory(0, n), ct);
                read += n;
                if (total > 0)
                {
                    // Progress is capped at 0.98 so that 1.0 only arrives after verification and
                    // extraction. For example, 50 MB read out of 100 MB reports 0.5.
                    progress?.Report(Math.Min(0.98, (double)read / total));
                }
            }
        }

        // Vérification SHA-256 si fournie.
        if (!string.IsNullOrWhiteSpace(info.Checksum))
        {
            string hash;
            await using (var fs = File.OpenRead(tmpZip))
            {
                // The hash is compared as lowercase hex, and the server's value is trimmed and
                // lowercased, so letter case in the checksum does not matter.
                hash = Convert.ToHexString(await System.Security.Cryptography.SHA256.HashDataAsync(fs, ct)).ToLowerInvariant();
            }

            if (!string.Equals(hash, info.Checksum.Trim().ToLowerInvariant(), StringComparison.Ordinal))
            {
                // A mismatched archive is deleted before the throw. The version file is not
                // touched, so the installed version stays as it was.
                File.Delete(tmpZip);
                throw new InvalidOperationException(DeskSuite.Localization.Localizer.Current["BaseCorrupted"]);
            }
        }

        // Seules les images de référence de l'archive sont extraites.
        using (var archive = System.IO.Compression.ZipFile.OpenRead(tmpZip))
        {
            foreach (var entry in archive.Entries)
            {
                // Entries whose name ends in '/' are folders and carry no data.
                if (entry.FullName.EndsWith("/"))
                {
                    continue;
                }

                // Backslashes are normalized so the prefix test also matches archives written with
                // Windows separators.
                var name = entry.FullName.Replace('\\', '/');
                if (name.StartsWith("images/reference/", StringComparison.OrdinalIgnoreCase))
                {
                    // GetFileName flattens subfolders. For example, images/reference/a/b.jpg lands
                    // as b.jpg directly in the reference folder, and identical names from
                    // different subfolders overwrite each other.
                    var dest = Path.Combine(_paths.ReferenceImagesDir, Path.GetFileName(name));
                    entry.ExtractToFile(dest, overwrite: true);
                }
            }
        }

        File.Delete(tmpZip);
        // The version is recorded only after every reference image has been extracted.
        await File.WriteAllTextAsync(_paths.CatalogVersionFile, info.Version, ct);

        // A completed install clears any postponement, whichever version it named.
        if (File.Exists(PostponeFile))
        {
            File.Delete(PostponeFile);
        }

        progress?.Report(1.0);
    }

    /// <summary>
    /// The marker file holds "version|timestamp", with the timestamp in UTC in round-trip ("O")
    /// format.
    /// </summary>
    private string PostponeFile => Path.Combine(_paths.DataDir, "catalog.version.later");

    public void Postpone(BaseUpdateInfo info)
    {
        try
        {
            _paths.EnsureDirectories();
            // A failed write is swallowed, so the same offer simply reappears on the next check.
            File.WriteAllText(PostponeFile, info.Version + "|" + DateTime.UtcNow.ToString("O"));
        }
        catch
        {
            // ignore
        }
    }

    private bool IsPostponed(string version)
    {
        try
        {
            if (!File.Exists(PostponeFile))
            {
                return false;
            }

            var parts = File.ReadAllText(PostponeFile).Trim().Split('|');
            // The offer is suppressed only when the marker names the same version, its timestamp
            // parses and less than 14 days have passed. A postponement made on day 0 still hides
            // the offer on day 13 but not on day 14. RoundtripKind keeps the parsed time as UTC so
            // the subtraction from UtcNow is consistent.
            return parts.Length == 2 && parts[0] == version &&
                DateTime.TryParse(parts[1], null, System.Globalization.DateTimeStyles.RoundtripKind, out var at) &&
                DateTime.UtcNow - at < PostponeDelay;
        }
        catch
        {
            // An unreadable marker counts as not postponed.
            return false;
        }
    }
}
