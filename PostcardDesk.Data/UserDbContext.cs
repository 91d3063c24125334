/*
 * Exposes the user's postcard collection entities as EF Core sets and builds their model through
 * one shared configuration call.
 */
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core.Entities;

namespace PostcardDesk.Data;

public class UserDbContext : DbContext
{
    public UserDbContext(DbContextOptions<UserDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Each set is an expression-bodied property over Set&lt;T&gt;(), so it is looked up on every
    /// access rather than stored in a field.
    /// </summary>
    public DbSet<CollectionPostcard> CollectionPostcards => Set<CollectionPostcard>();

    public DbSet<CustomPostcardType> CustomPostcardTypes => Set<CustomPostcardType>();

    public DbSet<Postmark> Postmarks => Set<Postmark>();

    public DbSet<AttachedStamp> Stamps => Set<AttachedStamp>();

    public DbSet<ConditionAssessment> ConditionAssessments => Set<ConditionAssessment>();

    public DbSet<AcquisitionEvent> AcquisitionEvents => Set<AcquisitionEvent>();

    public DbSet<ValuationEntry> ValuationEntries => Set<ValuationEntry>();

    public DbSet<StorageLocation> StorageLocations => Set<StorageLocation>();

    public DbSet<UserWishlist> Wishlist => Set<UserWishlist>();

    public DbSet<PostcardImage> PostcardImages => Set<PostcardImage>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        // The base call runs first, so the shared configuration applies on top of EF Core's
        // default model building.
        base.OnModelCreating(b);

        PostcardModel.ConfigureUser(b, true);
    }
}
