using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PostcardDesk.App.Services;
using PostcardDesk.App.ViewModels;
using PostcardDesk.Core.Backup;
using PostcardDesk.Core.Catalogue;
using PostcardDesk.Core.Collection;
using PostcardDesk.Core.Dashboard;
using PostcardDesk.Core.Export;
using PostcardDesk.Core.Images;
using PostcardDesk.Core.Interfaces;
using PostcardDesk.Core.Licensing;
using PostcardDesk.Core.Pdf;
using PostcardDesk.Core.Product;
using PostcardDesk.Core.Search;
using PostcardDesk.Core.Settings;
using PostcardDesk.Core.Storage;
using PostcardDesk.Core.Update;
using PostcardDesk.Data;
using PostcardDesk.Infrastructure;
using PostcardDesk.Pdf;
using PostcardDesk.Services.Catalogue;
using PostcardDesk.Services.Collection;
using PostcardDesk.Services.Dashboard;
using PostcardDesk.Services.Export;
using PostcardDesk.Services.Search;
using PostcardDesk.Services.Storage;
using PostcardDesk.Stubs;

namespace PostcardDesk.App;

/// <summary>
/// Le conteneur de l'application (partagé par App et les tests) et les étapes de démarrage
/// qui précèdent toute fenêtre.
/// </summary>
public static class CompositionRoot
{
    public static ServiceProvider Build(AppPaths paths)
    {
        var s = new ServiceCollection();

        // Singletons: shared state and the licence.
        s.AddSingleton(paths);
        s.AddSingleton<NavigationService>();
        s.AddSingleton<NotificationService>();
        s.AddSingleton<DialogService>();
        s.AddSingleton<LanguageService>();
        s.AddSingleton<TickerService>();
        s.AddSingleton<ISettingsStore, JsonSettingsStore>();
        s.AddSingleton<IProductConfigProvider, ProductConfigProvider>();
        s.AddSingleton<ILicenseStore, FileLicenseStore>();
        s.AddSingleton<ISignatureVerifier, SignatureVerifier>();
        s.AddSingleton<ILicenseTokenVerifier, LicenseTokenVerifier>();
        s.AddSingleton<IDeviceFingerprintService, DeviceFingerprintService>();
        s.AddSingleton<ILicenseServerClient, RefusingLicenseServerClient>();
        s.AddSingleton<ILicenseEngine, LicenseEngine>();
        s.AddSingleton<IUpdateService, UpdateService>();
        s.AddSingleton<AppUpdateInstaller>();
        s.AddSingleton<AppUpdatePrompt>();
        s.AddSingleton<LicenseGate>();
        s.AddSingleton<MainWindowViewModel>();

        // Transient: a context per service, since pages load at the same time.
        s.AddTransient(_ => new CatalogDbContext(new DbContextOptionsBuilder<CatalogDbContext>()
            .UseSqlite($"Data Source={paths.CatalogDatabase}").Options));
        s.AddTransient(_ => new UserDbContext(new DbContextOptionsBuilder<UserDbContext>()
            .UseSqlite($"Data Source={paths.UserDatabase}").Options));
        s.AddTransient<IImageStorage, ImageStorage>();
        s.AddTransient<IImageCropper, ImageCropper>();
        s.AddTransient<IImageBackgroundRemover, ImageBackgroundRemover>();
        s.AddTransient<IBackupService, BackupService>();
        s.AddTransient<IBaseUpdateService, BaseUpdateService>();
        s.AddTransient<PostcardTypeResolver>();
        s.AddTransient<ICatalogueService, CatalogueService>();
        s.AddTransient<IWishlistService, WishlistService>();
        s.AddTransient<ICollectionService, CollectionService>();
        s.AddTransient<IStorageService, StorageService>();
        s.AddTransient<ISearchService, PostcardSearchService>();
        s.AddTransient<IPostcardFilterService, PostcardFilterService>();
        s.AddTransient<IDashboardService, DashboardService>();
        s.AddTransient<ITickerInsightsService, TickerInsightsService>();
        s.AddTransient<IExportService, CsvExportService>();
        s.AddTransient<IPostcardPdfGenerator, PostcardPdfGenerator>();

        // Transient pages: each loads in its constructor.
        s.AddTransient<DashboardViewModel>();
        s.AddTransient<CollectionViewModel>();
        s.AddTransient<CatalogueViewModel>();
        s.AddTransient<WishlistViewModel>();
        s.AddTransient<IdentifyViewModel>();
        s.AddTransient<TraysViewModel>();
        s.AddTransient<StatisticsViewModel>();
        s.AddTransient<ExchangesViewModel>();
        s.AddTransient<ImportExportViewModel>();
        s.AddTransient<SettingsViewModel>();

        return s.BuildServiceProvider();
    }

    /// <summary>
    /// Folders, database files, licence state, language and image roots, in that order, before
    /// the licence window or the main window opens.
    /// </summary>
    public static async Task StartAsync(IServiceProvider sp)
    {
        var paths = sp.GetRequiredService<AppPaths>();
        paths.EnsureDirectories();
        DbSplitMigrator.SplitIfNeeded(paths.Database, paths.CatalogDatabase, paths.UserDatabase);
        using (var catalog = sp.GetRequiredService<CatalogDbContext>()) SchemaReconciler.Reconcile(catalog);
        using (var user = sp.GetRequiredService<UserDbContext>()) SchemaReconciler.Reconcile(user);
        await sp.GetRequiredService<ILicenseEngine>().InitializeAsync();
        sp.GetRequiredService<LanguageService>().ApplyFirstRunDetection();
        PostcardPdfGenerator.ImagesRoot = paths.ReferenceImagesDir;
        ImagePathResolver.ImagesRoot = paths.ReferenceImagesDir;
    }
}
