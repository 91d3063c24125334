/*
 * Exposes the catalog entity sets over whatever options the caller supplies, and builds its model
 * through the shared PostcardModel.ConfigureCatalog, passing true where the combined context
 * passes false. The entity classes are shared with PostcardDeskDbContext, so a change to catalog
 * mapping reaches both contexts through that one configuration method.
 */
using Microsoft.EntityFrameworkCore;

namespace PostcardDesk.Data;

/// <summary>
/// EF context for the catalog half of the schema, configured via <see cref="PostcardModel"/>.
/// </summary>
public class CatalogDbContext : DbContext
{
    /// <summary>
    /// Because the options are typed to this context, it can be registered alongside the combined
    /// context without their settings mixing. Provider and connection come from the caller.
    /// </summary>
    public CatalogDbContext(DbContextOptions<CatalogDbContext> options) : base(options) { }

    /// <summary>
    /// Each set is an expression-bodied property that calls Set&lt;T&gt;() on every read, so EF has
    /// no setter to fill in.
    /// </summary>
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
    public DbSet<PostcardDesk.Core.Entities.PostcardImage> PostcardImages => Set<PostcardDesk.Core.Entities.PostcardImage>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        base.OnModelCreating(b);
        PostcardModel.ConfigureCatalog(b, true);
    }
}
