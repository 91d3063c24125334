using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core.Entities;

namespace PostcardDesk.Data;

/// <summary>
/// The shared model setup of the two halves of the schema. catalog.db and user.db are separate files,
/// so with <c>separateDatabase</c> true each half ignores the navigations that lead into the other:
/// <see cref="CollectionPostcard.PostcardTypeId"/> and the image owners' ids stay plain columns there.
/// </summary>
public static class PostcardModel
{
    public static void ConfigureCatalog(ModelBuilder b, bool separateDatabase)
    {
        if (separateDatabase)
        {
            b.Entity<PostcardType>().Ignore(t => t.Postcards);
            b.Entity<PostcardImage>().Ignore(i => i.CollectionPostcard);
        }

        // A type's images go with it (the type is deleted with raw SQL).
        b.Entity<PostcardType>().HasMany(t => t.Images).WithOne(i => i.PostcardType)
            .HasForeignKey(i => i.PostcardTypeId).OnDelete(DeleteBehavior.Cascade);
    }

    public static void ConfigureUser(ModelBuilder b, bool separateDatabase)
    {
        if (separateDatabase)
        {
            b.Entity<CollectionPostcard>().Ignore(c => c.PostcardType);
            b.Entity<PostcardImage>().Ignore(i => i.PostcardType);
        }

        // A card's photos go with it.
        b.Entity<CollectionPostcard>().HasMany(c => c.Images).WithOne(i => i.CollectionPostcard)
            .HasForeignKey(i => i.CollectionPostcardId).OnDelete(DeleteBehavior.Cascade);
        // Deleting a location leaves its sub-locations and cards unassigned.
        b.Entity<StorageLocation>().HasOne(l => l.Parent).WithMany(l => l.Children)
            .HasForeignKey(l => l.ParentId).OnDelete(DeleteBehavior.SetNull);
        b.Entity<CollectionPostcard>().HasOne(c => c.StorageLocation).WithMany(l => l.Postcards)
            .HasForeignKey(c => c.StorageLocationId).OnDelete(DeleteBehavior.SetNull);
    }
}
