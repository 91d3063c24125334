/*
 * Builds a fixed reference catalogue in a catalogue database for service tests, and can add the
 * full-text search table that search code queries. `Into` wires the place tree and every type's
 * links through entity `Id` values before anything is added, then saves once and detaches
 * everything. The returned `Seed` keeps the detached entities so tests can compare against their
 * ids and titles. `SearchTable` reads back the saved types, so it must run after `Into` on the
 * same database. `Collection` gives tests a collection service that reads this catalogue through a
 * resolver.
 */
using Microsoft.EntityFrameworkCore;
using PostcardDesk.Core;
using PostcardDesk.Core.Entities;
using PostcardDesk.Data;
using PostcardDesk.Services.Catalogue;
using PostcardDesk.Services.Collection;

namespace PostcardDesk.Tests.Services;

/// <summary>
/// A small reference catalogue: France › Normandie › Calvados › Caen and Italia › Roma, two publishers,
/// a series, three creators, two themes and four types (two with images).
/// </summary>
public sealed class Seed
{
    public Place France = new() { Name = "France", Type = PlaceType.Country, CountryCode = "FR" };
    public Place Normandie = new() { Name = "Normandie", Type = PlaceType.Region, CountryCode = "FR" };
    public Place Calvados = new() { Name = "Calvados", Type = PlaceType.Department, CountryCode = "fr" };
    public Place Caen = new() { Name = "Caen", Type = PlaceType.Municipality, CountryCode = "fr" };
    public Place Italia = new() { Name = "Italia", Type = PlaceType.Country, CountryCode = "IT" };
    public Place Roma = new() { Name = "Roma", Type = PlaceType.Municipality, CountryCode = "IT" };
    public Publisher Neurdein = new() { Name = "Neurdein" };
    public Publisher Levy = new() { Name = "Lévy" };
    public PostcardSeries Series = new() { Name = "Caen pittoresque" };
    public CreatorPerson Photographer = new() { Name = "Blaise", Role = CreatorRole.Photographer };
    public CreatorPerson Illustrator = new() { Name = "Mucha", Role = CreatorRole.Illustrator };
    public CreatorPerson Author = new() { Name = "Hugo", Role = CreatorRole.Author };
    public Theme Churches = new() { Name = "Églises", NameEn = "Churches" };
    public Theme Ports = new() { Name = "Ports" };
    /// <summary>
    /// The four types stay null until `Into` assigns them, so a `Seed` made any other way has no
    /// types.
    /// </summary>
    public PostcardType Abbey = null!, Harbour = null!, Colosseum = null!, Untitled = null!;

    public static Seed Into(CatalogDbContext db)
    {
        var s = new Seed();
        // Parents are linked by `Id` rather than by navigation, so each link uses the `Id` the
        // entity already holds before it is added.
        s.Normandie.ParentId = s.France.Id;
        s.Calvados.ParentId = s.Normandie.Id;
        s.Caen.ParentId = s.Calvados.Id;
        s.Roma.ParentId = s.Italia.Id;
        // Abbey fills most optional fields. Its back image comes before its front image, and only
        // the front has a thumbnail.
        s.Abbey = new PostcardType
        {
            CatalogCode = "A1", Title = "L'Abbaye aux Hommes", Description = "Façade de l'abbatiale",
            PlaceId = s.Caen.Id, PublisherId = s.Neurdein.Id, SeriesId = s.Series.Id, SeriesNumber = "12",
            PhotographerId = s.Photographer.Id, PrimaryThemeId = s.Churches.Id, Era = PostcardEra.GoldenAge,
            EstimatedYearFrom = 1905, EstimatedYearTo = 1912, DateDisplay = "vers 1905", FormatName = "9x14",
            BackType = PostcardBackType.DividedBack, ColorMode = ColorMode.Sepia,
            Images =
            [
                new PostcardImage { Face = PostcardFace.Back, LocalPath = "reference/a1-back.jpg" },
                new PostcardImage { Face = PostcardFace.Front, LocalPath = "reference/a1.jpg", ThumbnailPath = "reference/a1.thumb.jpg" },
            ],
        };
        // Harbour is placed on the department Calvados, not on the municipality Caen. It reaches
        // its theme only through `ThemeLinks`, with no primary theme, and has only a back image.
        s.Harbour = new PostcardType
        {
            CatalogCode = "A2", Title = "Le port de Caen", PlaceId = s.Calvados.Id, PublisherId = s.Levy.Id,
            IllustratorId = s.Illustrator.Id, Era = PostcardEra.Interwar, EstimatedYearFrom = 1925,
            ThemeLinks = [new PostcardThemeLink { ThemeId = s.Ports.Id }],
            Images = [new PostcardImage { Face = PostcardFace.Back, LocalPath = "reference/a2-back.jpg" }],
        };
        // Colosseum has no publisher, creators, themes or images.
        s.Colosseum = new PostcardType
        {
            CatalogCode = "B1", Title = "Roma, il Colosseo", PlaceId = s.Roma.Id, Era = PostcardEra.Precursor,
            EstimatedYearFrom = 1899, FormatName = "9x14", PrintTechnique = PrintTechnique.Phototypie,
        };
        // Untitled sets only a code and an empty title, so every optional link is left empty.
        s.Untitled = new PostcardType { CatalogCode = "C1", Title = "" };
        // The creator and publisher with empty names are held by no field, so tests reach them
        // only through queries.
        db.AddRange(s.France, s.Normandie, s.Calvados, s.Caen, s.Italia, s.Roma, s.Neurdein, s.Levy, s.Series,
            s.Photographer, s.Illustrator, s.Author, s.Churches, s.Ports,
            new CreatorPerson { Name = "", Role = CreatorRole.Photographer }, new Publisher { Name = "" });
        db.AddRange(s.Abbey, s.Harbour, s.Colosseum, s.Untitled);
        // Everything is saved in one `SaveChanges`, so the order of the two `AddRange` calls does
        // not split the data across saves.
        db.SaveChanges();
        // Clearing the tracker detaches the seeded entities, so later queries on this context read
        // rows from the file instead of returning these instances.
        db.ChangeTracker.Clear();
        return s;
    }

    /// <summary>The FTS5 table the shipped catalog.db holds, filled with each type's title and description.</summary>
    public static void SearchTable(CatalogDbContext db)
    {
        // `PostcardTypeId` is stored but not indexed, so a match finds the row by title,
        // description or extra text and returns the id.
        db.Database.ExecuteSqlRaw(
            "CREATE VIRTUAL TABLE PostcardSearch USING fts5(PostcardTypeId UNINDEXED, Title, Description, Extra)");
        // The id goes in as text, a missing description as an empty string, and `Extra` is always
        // empty.
        foreach (var t in db.PostcardTypes.AsNoTracking().ToList())
            db.Database.ExecuteSqlInterpolated(
                $"INSERT INTO PostcardSearch (PostcardTypeId, Title, Description, Extra) VALUES ({t.Id.ToString()}, {t.Title}, {t.Description ?? ""}, '')");
    }

    /// <summary>
    /// Each call opens fresh user and catalogue contexts from the test folder.
    /// </summary>
    public static CollectionService Collection(TestData data) => new(data.User(), new PostcardTypeResolver(data.Catalog()));
}
