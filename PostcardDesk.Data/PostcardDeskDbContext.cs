/*
 * Describes the full schema in one model. It repeats the catalog sets of CatalogDbContext, adds
 * the user-side sets such as collection entries, postmarks, valuations and wishlist items, and
 * applies catalog then user configuration from PostcardModel, each with false as the second
 * argument. Any entity added to either half needs a set and configuration here too, or design-time
 * tooling will not see it.
 */
using Microsoft.EntityFrameworkCore;

namespace PostcardDesk.Data;

/// <summary>
/// Combined EF context that unions both halves of the PostcardDesk schema so the model
/// can be resolved as a whole. Shares the same CLR entity types with
/// <see cref="CatalogDbContext"/>; used by the design-time factory.
/// </summary>
public class PostcardDeskDbContext : DbContext
{
    /// <summary>
    /// Takes options typed to this context, which the design-time factory builds with SQLite.
    /// </summary>
    public PostcardDeskDbContext(DbContextOptions<PostcardDeskDbContext> options)
        : base(options) { }

    public DbSet<PostcardDesk.Core.Entities.PostcardType> PostcardTypes => Set<PostcardDesk.Core.Entities.PostcardType>();
    public DbSet<PostcardDesk.Core.Entities.Publisher> Publishers => Set<PostcardDesk.Core.Entities.Publisher>();
    public DbSet<PostcardDesk.Core.Entities.Printer> Printers => Set<PostcardDesk.Core.Entities.Printer>();
    public DbSet<PostcardDesk.Core.Entities.CreatorPerson> Creators => Set<PostcardDesk.Core.Entities.CreatorPerson>();
    public DbSet<PostcardDesk.Core.Entities.PostcardSeries> Series => Set<PostcardDesk.Core.Entities.PostcardSeries>();
    public DbSet<PostcardDesk.Core.Entities.Place> Places => Set<PostcardDesk.Core.Entities.Place>();
    public DbSet<PostcardDesk.Core.Entities.Theme> Themes => Set<PostcardDesk.Core.Entities.Theme>();
    public DbSet<PostcardDesk.Core.Entities.PostcardThemeLink> PostcardThemeLinks => Set<PostcardDesk.Core.Entities.PostcardThemeLink>();
    public DbSet<PostcardDesk.Core.Entities.ExternalIdentifier> ExternalIdentifiers => Set<PostcardDesk.Core.Entities.ExternalIdentifier>();
    public DbSet<PostcardDesk.Core.Entities.CatalogSource> CatalogSources => Set<PostcardDesk.Core.Entities.CatalogSource>();
    public DbSet<PostcardDesk.Core.Entities.ImageRights> ImageRights => Set<PostcardDesk.Core.Entities.ImageRights>();
    /// <summary>
    /// From here on the sets belong to the user half, except PostcardImages, which CatalogDbContext
    /// also exposes.
    /// </summary>
    public DbSet<PostcardDesk.Core.Entities.CollectionPostcard> CollectionPostcards => Set<PostcardDesk.Core.Entities.CollectionPostcard>();
    public DbSet<PostcardDesk.Core.Entities.CustomPostcardType> CustomPostcardTypes => Set<PostcardDesk.Core.Entities.CustomPostcardType>();
    public DbSet<PostcardDesk.Core.Entities.Postmark> Postmarks => Set<PostcardDesk.Core.Entities.Postmark>();
    public DbSet<PostcardDesk.Core.Entities.AttachedStamp> Stamps => Set<PostcardDesk.Core.Entities.AttachedStamp>();
    public DbSet<PostcardDesk.Core.Entities.ConditionAssessment> ConditionAssessments => Set<PostcardDesk.Core.Entities.ConditionAssessment>();
    public DbSet<PostcardDesk.Core.Entities.AcquisitionEvent> AcquisitionEvents => Set<PostcardDesk.Core.Entities.AcquisitionEvent>();
    public DbSet<PostcardDesk.Core.Entities.ValuationEntry> ValuationEntries => Set<PostcardDesk.Core.Entities.ValuationEntry>();
    public DbSet<PostcardDesk.Core.Entities.StorageLocation> StorageLocations => Set<PostcardDesk.Core.Entities.StorageLocation>();
    public DbSet<PostcardDesk.Core.Entities.UserWishlist> Wishlist => Set<PostcardDesk.Core.Entities.UserWishlist>();
    public DbSet<PostcardDesk.Core.Entities.PostcardImage> PostcardImages => Set<PostcardDesk.Core.Entities.PostcardImage>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        base.OnModelCreating(b);
        // Both halves are configured into one builder with false, while CatalogDbContext passes
        // true. Whatever that argument controls in PostcardModel therefore differs between the two
        // contexts.
        PostcardModel.ConfigureCatalog(b, false);
        // User configuration is applied last, onto a builder that already holds the catalog
        // entities.
        PostcardModel.ConfigureUser(b, false);
    }
}
