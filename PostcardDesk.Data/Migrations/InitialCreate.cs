/*
 * Builds the whole initial schema for the postcard catalogue and collection in Up, and removes it
 * again in Down. Up first creates the tables that point at nothing, then PostcardTypes, which
 * refers to six of them, then CollectionPostcards, then the per-card and per-type child tables,
 * and finally one non-unique index per foreign-key column. Down drops the same tables in the
 * reverse dependency direction, so no table is dropped while another table still holds a
 * constraint on it. Both methods only describe operations on the MigrationBuilder; the migrations
 * runtime turns them into SQL and records the migration once Up has run.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PostcardDesk.Data.Migrations;

/// <inheritdoc />
[DbContext(typeof(PostcardDeskDbContext))]
[Migration("20261214040058_InitialCreate")]
public partial class InitialCreate : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Standalone table: it has no foreign key, and no other table in this migration has a
        // constraint pointing at it, so its position among the CreateTable calls is free. Every
        // Guid key in this migration is held in a TEXT column, and nullable: false on Name makes
        // the database reject a row without a name.
        migrationBuilder.CreateTable(
            name: "CatalogSources",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", nullable: false),
                Author = table.Column<string>(type: "TEXT", nullable: true),
                Url = table.Column<string>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                // The key is named explicitly, so any later change to it has to refer to
                // PK_CatalogSources by this exact name.
                table.PrimaryKey("PK_CatalogSources", x => x.Id);
            });

        // Role is a required INTEGER, so every creator row carries a role value. Two constraints
        // on PostcardTypes (photographer and illustrator) point at this table, which is why it has
        // to exist before PostcardTypes is created.
        migrationBuilder.CreateTable(
            name: "Creators",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", nullable: false),
                Role = table.Column<int>(type: "INTEGER", nullable: false),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Creators", x => x.Id);
            });

        // Repeats many PostcardTypes columns, but holds publisher, printer, photographer,
        // illustrator and series as free-text names instead of Guid references, and declares no
        // foreign keys. PlaceId and LinkedPostcardTypeId are plain Guid values: the database
        // accepts any value in them, including one that matches no row, and deleting a place or a
        // postcard type leaves them unchanged.
        migrationBuilder.CreateTable(
            name: "CustomPostcardTypes",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Title = table.Column<string>(type: "TEXT", nullable: false),
                PrintedCaption = table.Column<string>(type: "TEXT", nullable: true),
                Description = table.Column<string>(type: "TEXT", nullable: true),
                PublisherName = table.Column<string>(type: "TEXT", nullable: true),
                PrinterName = table.Column<string>(type: "TEXT", nullable: true),
                PhotographerName = table.Column<string>(type: "TEXT", nullable: true),
                IllustratorName = table.Column<string>(type: "TEXT", nullable: true),
                SeriesName = table.Column<string>(type: "TEXT", nullable: true),
                PublisherReference = table.Column<string>(type: "TEXT", nullable: true),
                SeriesNumber = table.Column<string>(type: "TEXT", nullable: true),
                PlaceId = table.Column<Guid>(type: "TEXT", nullable: true),
                PlaceText = table.Column<string>(type: "TEXT", nullable: true),
                EstimatedYearFrom = table.Column<int>(type: "INTEGER", nullable: true),
                EstimatedYearTo = table.Column<int>(type: "INTEGER", nullable: true),
                DateDisplay = table.Column<string>(type: "TEXT", nullable: true),
                Era = table.Column<int>(type: "INTEGER", nullable: false),
                BackType = table.Column<int>(type: "INTEGER", nullable: false),
                ProductionType = table.Column<int>(type: "INTEGER", nullable: false),
                PrintTechnique = table.Column<int>(type: "INTEGER", nullable: true),
                ColorMode = table.Column<int>(type: "INTEGER", nullable: false),
                Orientation = table.Column<int>(type: "INTEGER", nullable: false),
                WidthMm = table.Column<decimal>(type: "TEXT", nullable: true),
                HeightMm = table.Column<decimal>(type: "TEXT", nullable: true),
                FormatName = table.Column<string>(type: "TEXT", nullable: true),
                Keywords = table.Column<string>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true),
                LinkedPostcardTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                // The primary key is the only constraint on this table, and
                // CollectionPostcards.CustomPostcardTypeId refers here without one either, so Down
                // can drop it early, before CollectionPostcards and PostcardTypes.
                table.PrimaryKey("PK_CustomPostcardTypes", x => x.Id);
            });

        // CommercialUseAllowed is a required INTEGER, so each row stores 0 or 1 rather than
        // leaving the question open; VerifiedOn is a DateOnly held as TEXT and may be null.
        // PostcardImages.ImageRightsId refers to these rows only by value, with no constraint.
        migrationBuilder.CreateTable(
            name: "ImageRights",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Source = table.Column<string>(type: "TEXT", nullable: true),
                OriginalUrl = table.Column<string>(type: "TEXT", nullable: true),
                Author = table.Column<string>(type: "TEXT", nullable: true),
                RightsStatus = table.Column<string>(type: "TEXT", nullable: true),
                LicenseName = table.Column<string>(type: "TEXT", nullable: true),
                LicenseUrl = table.Column<string>(type: "TEXT", nullable: true),
                Attribution = table.Column<string>(type: "TEXT", nullable: true),
                CommercialUseAllowed = table.Column<bool>(type: "INTEGER", nullable: false),
                VerifiedOn = table.Column<DateOnly>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ImageRights", x => x.Id);
            });

        // Forms a tree through ParentId, which refers back to Places itself; a null ParentId marks
        // a top-level place. Latitude and Longitude are decimals kept in TEXT columns, which keeps
        // their exact digits instead of a floating-point approximation. CountryCode and
        // AdministrativeCode are free text with no format check.
        migrationBuilder.CreateTable(
            name: "Places",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", nullable: false),
                ParentId = table.Column<Guid>(type: "TEXT", nullable: true),
                HistoricalName = table.Column<string>(type: "TEXT", nullable: true),
                Type = table.Column<int>(type: "INTEGER", nullable: false),
                CountryCode = table.Column<string>(type: "TEXT", nullable: true),
                AdministrativeCode = table.Column<string>(type: "TEXT", nullable: true),
                Latitude = table.Column<decimal>(type: "TEXT", nullable: true),
                Longitude = table.Column<decimal>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Places", x => x.Id);
                // With no onDelete argument the constraint uses ReferentialAction.NoAction: where
                // the database enforces foreign keys, deleting a place that still has child places
                // is refused, so the children must be re-parented or removed first. The constraint
                // is declared inside CreateTable, so the table is created with it already in
                // place.
                table.ForeignKey(
                    name: "FK_Places_Places_ParentId",
                    column: x => x.ParentId,
                    principalTable: "Places",
                    principalColumn: "Id");
            });

        // CityPlaceId names a place by value only; no constraint ties it to Places, so the
        // database does not check it, and deleting that place leaves the value as it was.
        // Publishers.CityPlaceId and Series.PublisherId below behave the same way.
        migrationBuilder.CreateTable(
            name: "Printers",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", nullable: false),
                CityPlaceId = table.Column<Guid>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Printers", x => x.Id);
            });

        // Referenced by PostcardTypes.PublisherId through a constraint, and by Series.PublisherId
        // by value only; Country is free text kept beside the CityPlaceId value.
        migrationBuilder.CreateTable(
            name: "Publishers",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", nullable: false),
                ShortName = table.Column<string>(type: "TEXT", nullable: true),
                Country = table.Column<string>(type: "TEXT", nullable: true),
                CityPlaceId = table.Column<Guid>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Publishers", x => x.Id);
            });

        // PublisherId links a series to a publisher by value only, so a series row can be saved
        // before, or outlive, the publisher it names. PostcardTypes carries its own PublisherId as
        // well, and nothing in the schema keeps the two in agreement.
        migrationBuilder.CreateTable(
            name: "Series",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", nullable: false),
                PublisherId = table.Column<Guid>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Series", x => x.Id);
            });

        // A second self-referencing tree. Type and SortOrder are required ints, Capacity is
        // optional, and CreatedAt is a required DateTime held as TEXT.
        migrationBuilder.CreateTable(
            name: "StorageLocations",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", nullable: false),
                Type = table.Column<int>(type: "INTEGER", nullable: false),
                ParentId = table.Column<Guid>(type: "TEXT", nullable: true),
                Capacity = table.Column<int>(type: "INTEGER", nullable: true),
                SortOrder = table.Column<int>(type: "INTEGER", nullable: false),
                Notes = table.Column<string>(type: "TEXT", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_StorageLocations", x => x.Id);
                // SetNull differs from the Places and Themes self-references: deleting a location
                // turns each direct child's ParentId to NULL instead of blocking the delete. For
                // example, removing a location that has three child locations leaves those three
                // as top-level rows. CollectionPostcards.StorageLocationId follows the same rule.
                table.ForeignKey(
                    name: "FK_StorageLocations_StorageLocations_ParentId",
                    column: x => x.ParentId,
                    principalTable: "StorageLocations",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
            });

        // Themes also form a tree through ParentId; IsUserDefined is a required flag and NameEn an
        // optional second name. PostcardTypes points here through PrimaryThemeId and
        // PostcardThemeLinks through ThemeId, so both of those tables are created after this one.
        migrationBuilder.CreateTable(
            name: "Themes",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", nullable: false),
                ParentId = table.Column<Guid>(type: "TEXT", nullable: true),
                IsUserDefined = table.Column<bool>(type: "INTEGER", nullable: false),
                Notes = table.Column<string>(type: "TEXT", nullable: true),
                NameEn = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Themes", x => x.Id);
                // As with Places, no onDelete means NoAction: where foreign keys are enforced, a
                // theme with child themes can't be deleted until they are moved or removed, even
                // though its PostcardThemeLinks rows would cascade away.
                table.ForeignKey(
                    name: "FK_Themes_Themes_ParentId",
                    column: x => x.ParentId,
                    principalTable: "Themes",
                    principalColumn: "Id");
            });

        // Rows are described mostly by free-text fields. PostcardTypeId may hold a catalogue
        // entry's Id but carries no constraint, so the table stands alone and Down can drop it at
        // any point. Priority and TargetPrice are optional; AddedAt is required.
        migrationBuilder.CreateTable(
            name: "Wishlist",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                PostcardTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                Query = table.Column<string>(type: "TEXT", nullable: true),
                PlaceText = table.Column<string>(type: "TEXT", nullable: true),
                Publisher = table.Column<string>(type: "TEXT", nullable: true),
                SeriesText = table.Column<string>(type: "TEXT", nullable: true),
                ThemeText = table.Column<string>(type: "TEXT", nullable: true),
                ExternalSearchUrl = table.Column<string>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true),
                TargetPrice = table.Column<decimal>(type: "TEXT", nullable: true),
                Priority = table.Column<int>(type: "INTEGER", nullable: true),
                AddedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Wishlist", x => x.Id);
            });

        // The central catalogue table. It is created only after Creators, Places, Printers,
        // Publishers, Series and Themes exist, because its constraints point at all six; moving
        // this call earlier would make a constraint refer to a table that is not there yet.
        // CatalogCode and Title are required, but no unique index is created on CatalogCode, so
        // the database itself accepts two rows with the same code. ReplacedById refers to another
        // PostcardTypes row by value only.
        migrationBuilder.CreateTable(
            name: "PostcardTypes",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                CatalogCode = table.Column<string>(type: "TEXT", nullable: false),
                Title = table.Column<string>(type: "TEXT", nullable: false),
                PrintedCaption = table.Column<string>(type: "TEXT", nullable: true),
                Description = table.Column<string>(type: "TEXT", nullable: true),
                PublisherId = table.Column<Guid>(type: "TEXT", nullable: true),
                PrinterId = table.Column<Guid>(type: "TEXT", nullable: true),
                PhotographerId = table.Column<Guid>(type: "TEXT", nullable: true),
                IllustratorId = table.Column<Guid>(type: "TEXT", nullable: true),
                SeriesId = table.Column<Guid>(type: "TEXT", nullable: true),
                PublisherReference = table.Column<string>(type: "TEXT", nullable: true),
                SeriesNumber = table.Column<string>(type: "TEXT", nullable: true),
                PlaceId = table.Column<Guid>(type: "TEXT", nullable: true),
                PrimaryThemeId = table.Column<Guid>(type: "TEXT", nullable: true),
                EstimatedYearFrom = table.Column<int>(type: "INTEGER", nullable: true),
                EstimatedYearTo = table.Column<int>(type: "INTEGER", nullable: true),
                DateDisplay = table.Column<string>(type: "TEXT", nullable: true),
                Era = table.Column<int>(type: "INTEGER", nullable: false),
                BackType = table.Column<int>(type: "INTEGER", nullable: false),
                ProductionType = table.Column<int>(type: "INTEGER", nullable: false),
                PrintTechnique = table.Column<int>(type: "INTEGER", nullable: true),
                ColorMode = table.Column<int>(type: "INTEGER", nullable: false),
                Orientation = table.Column<int>(type: "INTEGER", nullable: false),
                WidthMm = table.Column<decimal>(type: "TEXT", nullable: true),
                HeightMm = table.Column<decimal>(type: "TEXT", nullable: true),
                FormatName = table.Column<string>(type: "TEXT", nullable: true),
                FrontDescription = table.Column<string>(type: "TEXT", nullable: true),
                BackDescription = table.Column<string>(type: "TEXT", nullable: true),
                OriginalLanguage = table.Column<string>(type: "TEXT", nullable: true),
                OriginalPrintedText = table.Column<string>(type: "TEXT", nullable: true),
                NormalizedPrintedText = table.Column<string>(type: "TEXT", nullable: true),
                DescriptionFr = table.Column<string>(type: "TEXT", nullable: true),
                DescriptionEn = table.Column<string>(type: "TEXT", nullable: true),
                Keywords = table.Column<string>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true),
                IsTransitional = table.Column<bool>(type: "INTEGER", nullable: false),
                IsDeprecated = table.Column<bool>(type: "INTEGER", nullable: false),
                ReplacedById = table.Column<Guid>(type: "TEXT", nullable: true),
                VerificationStatus = table.Column<int>(type: "INTEGER", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                // The enum-like columns Era, BackType, ProductionType, ColorMode, Orientation and
                // VerificationStatus are required INTEGERs, while PrintTechnique alone may be
                // null.
                table.PrimaryKey("PK_PostcardTypes", x => x.Id);
                // Two constraints point at Creators, one per role column. Both default to
                // NoAction, so a creator still named as photographer or illustrator on any
                // postcard type can't be deleted while the database enforces foreign keys.
                table.ForeignKey(
                    name: "FK_PostcardTypes_Creators_IllustratorId",
                    column: x => x.IllustratorId,
                    principalTable: "Creators",
                    principalColumn: "Id");
                table.ForeignKey(
                    name: "FK_PostcardTypes_Creators_PhotographerId",
                    column: x => x.PhotographerId,
                    principalTable: "Creators",
                    principalColumn: "Id");
                // A place referenced by PlaceId is protected the same way. This is separate from
                // the Places self-reference, so deleting a leaf place can still fail when a
                // postcard type uses it.
                table.ForeignKey(
                    name: "FK_PostcardTypes_Places_PlaceId",
                    column: x => x.PlaceId,
                    principalTable: "Places",
                    principalColumn: "Id");
                // Printer, publisher and series references follow the same NoAction rule; clearing
                // the column on every postcard type that uses the row lets that row be deleted.
                table.ForeignKey(
                    name: "FK_PostcardTypes_Printers_PrinterId",
                    column: x => x.PrinterId,
                    principalTable: "Printers",
                    principalColumn: "Id");
                table.ForeignKey(
                    name: "FK_PostcardTypes_Publishers_PublisherId",
                    column: x => x.PublisherId,
                    principalTable: "Publishers",
                    principalColumn: "Id");
                table.ForeignKey(
                    name: "FK_PostcardTypes_Series_SeriesId",
                    column: x => x.SeriesId,
                    principalTable: "Series",
                    principalColumn: "Id");
                // PrimaryThemeId keeps one theme on the row itself, while PostcardThemeLinks
                // carries an IsPrimary flag per link; no constraint here keeps the two choices
                // matched.
                table.ForeignKey(
                    name: "FK_PostcardTypes_Themes_PrimaryThemeId",
                    column: x => x.PrimaryThemeId,
                    principalTable: "Themes",
                    principalColumn: "Id");
            });

        // Each row is a card in the collection, which can point at a catalogue entry through
        // PostcardTypeId or at a custom entry through CustomPostcardTypeId. Both are nullable and
        // the schema doesn't require either, so a row with neither is accepted. InventoryNumber is
        // required but not unique at the database level. PurchasePrice and EstimatedValue are
        // decimals held as TEXT, each with its own optional currency column.
        migrationBuilder.CreateTable(
            name: "CollectionPostcards",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                PostcardTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                CustomPostcardTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                InventoryNumber = table.Column<string>(type: "TEXT", nullable: false),
                IsUsed = table.Column<bool>(type: "INTEGER", nullable: false),
                IsWritten = table.Column<bool>(type: "INTEGER", nullable: false),
                HasStamp = table.Column<bool>(type: "INTEGER", nullable: false),
                IsStampRemoved = table.Column<bool>(type: "INTEGER", nullable: false),
                PostmarkDate = table.Column<DateOnly>(type: "TEXT", nullable: true),
                PostmarkDateText = table.Column<string>(type: "TEXT", nullable: true),
                PostmarkPlaceId = table.Column<Guid>(type: "TEXT", nullable: true),
                PostmarkText = table.Column<string>(type: "TEXT", nullable: true),
                SenderName = table.Column<string>(type: "TEXT", nullable: true),
                RecipientName = table.Column<string>(type: "TEXT", nullable: true),
                RecipientAddress = table.Column<string>(type: "TEXT", nullable: true),
                MessageTranscription = table.Column<string>(type: "TEXT", nullable: true),
                MessageTranslation = table.Column<string>(type: "TEXT", nullable: true),
                OverallGrade = table.Column<int>(type: "INTEGER", nullable: false),
                ConditionNotes = table.Column<string>(type: "TEXT", nullable: true),
                PurchasePrice = table.Column<decimal>(type: "TEXT", nullable: true),
                PurchaseCurrency = table.Column<string>(type: "TEXT", nullable: true),
                PurchaseDate = table.Column<DateOnly>(type: "TEXT", nullable: true),
                Seller = table.Column<string>(type: "TEXT", nullable: true),
                PurchasePlace = table.Column<string>(type: "TEXT", nullable: true),
                EstimatedValue = table.Column<decimal>(type: "TEXT", nullable: true),
                EstimatedCurrency = table.Column<string>(type: "TEXT", nullable: true),
                EstimatedAt = table.Column<DateOnly>(type: "TEXT", nullable: true),
                EstimationSource = table.Column<string>(type: "TEXT", nullable: true),
                StorageLocationId = table.Column<Guid>(type: "TEXT", nullable: true),
                StoragePosition = table.Column<int>(type: "INTEGER", nullable: true),
                PageNumber = table.Column<int>(type: "INTEGER", nullable: true),
                SlotNumber = table.Column<int>(type: "INTEGER", nullable: true),
                SortOrderInLocation = table.Column<int>(type: "INTEGER", nullable: false),
                IsFavorite = table.Column<bool>(type: "INTEGER", nullable: false),
                IsDuplicate = table.Column<bool>(type: "INTEGER", nullable: false),
                IsForSale = table.Column<bool>(type: "INTEGER", nullable: false),
                IsForTrade = table.Column<bool>(type: "INTEGER", nullable: false),
                IsWanted = table.Column<bool>(type: "INTEGER", nullable: false),
                IsUnidentified = table.Column<bool>(type: "INTEGER", nullable: false),
                Notes = table.Column<string>(type: "TEXT", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                // Besides the key, only PostcardTypeId and StorageLocationId get constraints.
                // CustomPostcardTypeId and PostmarkPlaceId are stored as plain Guid values, so the
                // database neither checks them nor reacts when the row they name is deleted.
                table.PrimaryKey("PK_CollectionPostcards", x => x.Id);
                // No onDelete means NoAction: where foreign keys are enforced, a catalogue entry
                // that still has collection cards can't be deleted, unlike its images, identifiers
                // and theme links, which cascade. Deleting a PostcardType with two cards pointing
                // at it fails until both cards are removed or their PostcardTypeId is cleared.
                table.ForeignKey(
                    name: "FK_CollectionPostcards_PostcardTypes_PostcardTypeId",
                    column: x => x.PostcardTypeId,
                    principalTable: "PostcardTypes",
                    principalColumn: "Id");
                // Deleting a storage location keeps its cards and sets their StorageLocationId to
                // NULL. StoragePosition, PageNumber, SlotNumber and SortOrderInLocation are
                // separate columns that this rule does not touch, so they keep their old values.
                table.ForeignKey(
                    name: "FK_CollectionPostcards_StorageLocations_StorageLocationId",
                    column: x => x.StorageLocationId,
                    principalTable: "StorageLocations",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
            });

        // Each row ties one Scheme and Value pair to a required PostcardTypeId. There is no unique
        // index, so the same pair can be stored twice for one entry.
        migrationBuilder.CreateTable(
            name: "ExternalIdentifiers",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                PostcardTypeId = table.Column<Guid>(type: "TEXT", nullable: false),
                Scheme = table.Column<string>(type: "TEXT", nullable: false),
                Value = table.Column<string>(type: "TEXT", nullable: false),
                Url = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ExternalIdentifiers", x => x.Id);
                // Cascade removes a postcard type's identifiers along with it: deleting a type
                // that has three identifier rows deletes those three rows as well.
                table.ForeignKey(
                    name: "FK_ExternalIdentifiers_PostcardTypes_PostcardTypeId",
                    column: x => x.PostcardTypeId,
                    principalTable: "PostcardTypes",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Join table between PostcardTypes and Themes with its own Guid key, so nothing at the
        // database level stops the same type and theme being linked twice, or several links of one
        // type all having IsPrimary set.
        migrationBuilder.CreateTable(
            name: "PostcardThemeLinks",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                PostcardTypeId = table.Column<Guid>(type: "TEXT", nullable: false),
                ThemeId = table.Column<Guid>(type: "TEXT", nullable: false),
                IsPrimary = table.Column<bool>(type: "INTEGER", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_PostcardThemeLinks", x => x.Id);
                // Both sides cascade: removing either the postcard type or the theme removes the
                // link rows and leaves the other side intact.
                table.ForeignKey(
                    name: "FK_PostcardThemeLinks_PostcardTypes_PostcardTypeId",
                    column: x => x.PostcardTypeId,
                    principalTable: "PostcardTypes",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_PostcardThemeLinks_Themes_ThemeId",
                    column: x => x.ThemeId,
                    principalTable: "Themes",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Child rows of one collection card. Order is a required int in a column whose name is an
        // SQL keyword; the provider quotes identifiers when it writes SQL, so the name works as it
        // stands. Date, Price, Currency and DocumentPath are optional, and Price is a decimal held
        // as TEXT.
        migrationBuilder.CreateTable(
            name: "AcquisitionEvents",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                CollectionPostcardId = table.Column<Guid>(type: "TEXT", nullable: false),
                EventType = table.Column<int>(type: "INTEGER", nullable: false),
                Date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                Counterparty = table.Column<string>(type: "TEXT", nullable: true),
                Place = table.Column<string>(type: "TEXT", nullable: true),
                Price = table.Column<decimal>(type: "TEXT", nullable: true),
                Currency = table.Column<string>(type: "TEXT", nullable: true),
                DocumentPath = table.Column<string>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true),
                Order = table.Column<int>(type: "INTEGER", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_AcquisitionEvents", x => x.Id);
                // Cascade ties the history to its card: deleting a card with four acquisition
                // events deletes all four.
                table.ForeignKey(
                    name: "FK_AcquisitionEvents_CollectionPostcards_CollectionPostcardId",
                    column: x => x.CollectionPostcardId,
                    principalTable: "CollectionPostcards",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Defect is required text and Severity a required int; each row belongs to exactly one
        // card through its non-null CollectionPostcardId.
        migrationBuilder.CreateTable(
            name: "ConditionAssessments",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                CollectionPostcardId = table.Column<Guid>(type: "TEXT", nullable: false),
                Defect = table.Column<string>(type: "TEXT", nullable: false),
                Severity = table.Column<int>(type: "INTEGER", nullable: false),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ConditionAssessments", x => x.Id);
                // Same cascade rule as the other per-card tables, so a card's assessments never
                // outlive it.
                table.ForeignKey(
                    name: "FK_ConditionAssessments_CollectionPostcards_CollectionPostcardId",
                    column: x => x.CollectionPostcardId,
                    principalTable: "CollectionPostcards",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // An image can belong to a catalogue entry, a collection card or both, since both parent
        // ids are nullable and no check requires one of them. LocalPath is the only required path.
        // Sha256 and PerceptualHash are optional text with no index, so a lookup by hash has no
        // index to use. The licence columns sit on the row itself, beside an ImageRightsId that
        // has no constraint.
        migrationBuilder.CreateTable(
            name: "PostcardImages",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                PostcardTypeId = table.Column<Guid>(type: "TEXT", nullable: true),
                CollectionPostcardId = table.Column<Guid>(type: "TEXT", nullable: true),
                Face = table.Column<int>(type: "INTEGER", nullable: false),
                LocalPath = table.Column<string>(type: "TEXT", nullable: false),
                ThumbnailPath = table.Column<string>(type: "TEXT", nullable: true),
                OriginalPath = table.Column<string>(type: "TEXT", nullable: true),
                Sha256 = table.Column<string>(type: "TEXT", nullable: true),
                PerceptualHash = table.Column<string>(type: "TEXT", nullable: true),
                ImageRightsId = table.Column<Guid>(type: "TEXT", nullable: true),
                Source = table.Column<string>(type: "TEXT", nullable: true),
                SourceUrl = table.Column<string>(type: "TEXT", nullable: true),
                Creator = table.Column<string>(type: "TEXT", nullable: true),
                CreditLine = table.Column<string>(type: "TEXT", nullable: true),
                LicenseName = table.Column<string>(type: "TEXT", nullable: true),
                LicenseUrl = table.Column<string>(type: "TEXT", nullable: true),
                CommercialUseAllowed = table.Column<bool>(type: "INTEGER", nullable: false),
                RequiresAttribution = table.Column<bool>(type: "INTEGER", nullable: false),
                IsUserOwned = table.Column<bool>(type: "INTEGER", nullable: false),
                RetrievedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_PostcardImages", x => x.Id);
                // Two cascades reach this table: deleting either the card or the catalogue entry
                // deletes every image row that points at it, even when that row also points at the
                // other parent. Files named by LocalPath, ThumbnailPath or OriginalPath are
                // outside the database and are not removed by the cascade.
                table.ForeignKey(
                    name: "FK_PostcardImages_CollectionPostcards_CollectionPostcardId",
                    column: x => x.CollectionPostcardId,
                    principalTable: "CollectionPostcards",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                table.ForeignKey(
                    name: "FK_PostcardImages_PostcardTypes_PostcardTypeId",
                    column: x => x.PostcardTypeId,
                    principalTable: "PostcardTypes",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Several postmarks per card, ordered by the required Order column. Both a DateOnly and a
        // free-text DateText are kept, as are PlaceId and PlaceText, and PlaceId has no
        // constraint. The single postmark fields on CollectionPostcards are separate columns, and
        // nothing links their values to these rows.
        migrationBuilder.CreateTable(
            name: "Postmarks",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                CollectionPostcardId = table.Column<Guid>(type: "TEXT", nullable: false),
                Date = table.Column<DateOnly>(type: "TEXT", nullable: true),
                DateText = table.Column<string>(type: "TEXT", nullable: true),
                PlaceId = table.Column<Guid>(type: "TEXT", nullable: true),
                PlaceText = table.Column<string>(type: "TEXT", nullable: true),
                Text = table.Column<string>(type: "TEXT", nullable: true),
                Order = table.Column<int>(type: "INTEGER", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Postmarks", x => x.Id);
                table.ForeignKey(
                    name: "FK_Postmarks_CollectionPostcards_CollectionPostcardId",
                    column: x => x.CollectionPostcardId,
                    principalTable: "CollectionPostcards",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // FaceValue is an optional decimal stored as TEXT next to its Currency; Year is an
        // optional int.
        migrationBuilder.CreateTable(
            name: "Stamps",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                CollectionPostcardId = table.Column<Guid>(type: "TEXT", nullable: false),
                Description = table.Column<string>(type: "TEXT", nullable: true),
                Country = table.Column<string>(type: "TEXT", nullable: true),
                FaceValue = table.Column<decimal>(type: "TEXT", nullable: true),
                Currency = table.Column<string>(type: "TEXT", nullable: true),
                Year = table.Column<int>(type: "INTEGER", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Stamps", x => x.Id);
                table.ForeignKey(
                    name: "FK_Stamps_CollectionPostcards_CollectionPostcardId",
                    column: x => x.CollectionPostcardId,
                    principalTable: "CollectionPostcards",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Unlike the price columns elsewhere, Amount, Currency, ValuationDate and Source are all
        // required, so a valuation row is rejected without them. ValuationDate is a DateTime, not
        // a DateOnly like the other date columns on cards.
        migrationBuilder.CreateTable(
            name: "ValuationEntries",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                CollectionPostcardId = table.Column<Guid>(type: "TEXT", nullable: false),
                Amount = table.Column<decimal>(type: "TEXT", nullable: false),
                Currency = table.Column<string>(type: "TEXT", nullable: false),
                ValuationDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                Source = table.Column<string>(type: "TEXT", nullable: false),
                SourceUrl = table.Column<string>(type: "TEXT", nullable: true),
                GradeAtValuation = table.Column<string>(type: "TEXT", nullable: true),
                Notes = table.Column<string>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ValuationEntries", x => x.Id);
                // Cascade again: a card's valuation history is deleted with the card.
                table.ForeignKey(
                    name: "FK_ValuationEntries_CollectionPostcards_CollectionPostcardId",
                    column: x => x.CollectionPostcardId,
                    principalTable: "CollectionPostcards",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Non-unique indexes, one per foreign-key column, created only after every table exists.
        // They let the database find a parent's child rows without reading the whole child table,
        // which the cascade, set-null and NoAction checks above also need whenever a parent row is
        // deleted.
        migrationBuilder.CreateIndex(
            name: "IX_AcquisitionEvents_CollectionPostcardId",
            table: "AcquisitionEvents",
            column: "CollectionPostcardId");

        migrationBuilder.CreateIndex(
            name: "IX_CollectionPostcards_PostcardTypeId",
            table: "CollectionPostcards",
            column: "PostcardTypeId");

        // Supports the SetNull rule on CollectionPostcards: deleting a storage location finds the
        // cards to update through this index.
        migrationBuilder.CreateIndex(
            name: "IX_CollectionPostcards_StorageLocationId",
            table: "CollectionPostcards",
            column: "StorageLocationId");

        migrationBuilder.CreateIndex(
            name: "IX_ConditionAssessments_CollectionPostcardId",
            table: "ConditionAssessments",
            column: "CollectionPostcardId");

        migrationBuilder.CreateIndex(
            name: "IX_ExternalIdentifiers_PostcardTypeId",
            table: "ExternalIdentifiers",
            column: "PostcardTypeId");

        // Index on the self-referencing ParentId, used both to list a place's children and to
        // check the NoAction rule when a place is deleted.
        migrationBuilder.CreateIndex(
            name: "IX_Places_ParentId",
            table: "Places",
            column: "ParentId");

        migrationBuilder.CreateIndex(
            name: "IX_PostcardImages_CollectionPostcardId",
            table: "PostcardImages",
            column: "CollectionPostcardId");

        migrationBuilder.CreateIndex(
            name: "IX_PostcardImages_PostcardTypeId",
            table: "PostcardImages",
            column: "PostcardTypeId");

        // Two separate single-column indexes are created for the join table rather than one
        // composite index; neither is unique, which matches the table's allowance of repeated type
        // and theme pairs.
        migrationBuilder.CreateIndex(
            name: "IX_PostcardThemeLinks_PostcardTypeId",
            table: "PostcardThemeLinks",
            column: "PostcardTypeId");

        migrationBuilder.CreateIndex(
            name: "IX_PostcardThemeLinks_ThemeId",
            table: "PostcardThemeLinks",
            column: "ThemeId");

        // One index per PostcardTypes reference column, seven in all, matching the seven
        // constraints declared on that table.
        migrationBuilder.CreateIndex(
            name: "IX_PostcardTypes_IllustratorId",
            table: "PostcardTypes",
            column: "IllustratorId");

        migrationBuilder.CreateIndex(
            name: "IX_PostcardTypes_PhotographerId",
            table: "PostcardTypes",
            column: "PhotographerId");

        migrationBuilder.CreateIndex(
            name: "IX_PostcardTypes_PlaceId",
            table: "PostcardTypes",
            column: "PlaceId");

        migrationBuilder.CreateIndex(
            name: "IX_PostcardTypes_PrimaryThemeId",
            table: "PostcardTypes",
            column: "PrimaryThemeId");

        migrationBuilder.CreateIndex(
            name: "IX_PostcardTypes_PrinterId",
            table: "PostcardTypes",
            column: "PrinterId");

        migrationBuilder.CreateIndex(
            name: "IX_PostcardTypes_PublisherId",
            table: "PostcardTypes",
            column: "PublisherId");

        migrationBuilder.CreateIndex(
            name: "IX_PostcardTypes_SeriesId",
            table: "PostcardTypes",
            column: "SeriesId");

        migrationBuilder.CreateIndex(
            name: "IX_Postmarks_CollectionPostcardId",
            table: "Postmarks",
            column: "CollectionPostcardId");

        migrationBuilder.CreateIndex(
            name: "IX_Stamps_CollectionPostcardId",
            table: "Stamps",
            column: "CollectionPostcardId");

        // StorageLocations and Themes get the same ParentId index as Places, so each of the three
        // trees can be walked from a parent to its children by index.
        migrationBuilder.CreateIndex(
            name: "IX_StorageLocations_ParentId",
            table: "StorageLocations",
            column: "ParentId");

        migrationBuilder.CreateIndex(
            name: "IX_Themes_ParentId",
            table: "Themes",
            column: "ParentId");

        // Last index; any index added to Up would need no matching DropIndex in Down, because
        // DropTable removes a table's indexes with it.
        migrationBuilder.CreateIndex(
            name: "IX_ValuationEntries_CollectionPostcardId",
            table: "ValuationEntries",
            column: "CollectionPostcardId");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Reverses Up. Tables holding constraints are dropped before the tables they point at: the
        // per-card and per-type child tables first, then CollectionPostcards, then PostcardTypes
        // and StorageLocations, then the tables PostcardTypes referred to. Dropping a table also
        // drops its own indexes and constraints, so no separate DropIndex or DropForeignKey calls
        // appear.
        migrationBuilder.DropTable(
            name: "AcquisitionEvents");

        // CatalogSources, CustomPostcardTypes, ImageRights and Wishlist have no constraints in
        // either direction, so their position in this list is free.
        migrationBuilder.DropTable(
            name: "CatalogSources");

        migrationBuilder.DropTable(
            name: "ConditionAssessments");

        migrationBuilder.DropTable(
            name: "CustomPostcardTypes");

        migrationBuilder.DropTable(
            name: "ExternalIdentifiers");

        migrationBuilder.DropTable(
            name: "ImageRights");

        migrationBuilder.DropTable(
            name: "PostcardImages");

        migrationBuilder.DropTable(
            name: "PostcardThemeLinks");

        migrationBuilder.DropTable(
            name: "Postmarks");

        migrationBuilder.DropTable(
            name: "Stamps");

        migrationBuilder.DropTable(
            name: "ValuationEntries");

        migrationBuilder.DropTable(
            name: "Wishlist");

        // CollectionPostcards goes only after every table with a constraint on
        // CollectionPostcardId is gone; it still points at PostcardTypes and StorageLocations, so
        // it has to go before both of them.
        migrationBuilder.DropTable(
            name: "CollectionPostcards");

        // PostcardTypes is dropped while Creators, Places, Printers, Publishers, Series and Themes
        // still exist, since its constraints point at all of them; ExternalIdentifiers,
        // PostcardImages and PostcardThemeLinks, which pointed at it, are already gone.
        migrationBuilder.DropTable(
            name: "PostcardTypes");

        // Only CollectionPostcards pointed at StorageLocations, so it can be dropped once that
        // table is gone; its self-reference goes with the table.
        migrationBuilder.DropTable(
            name: "StorageLocations");

        migrationBuilder.DropTable(
            name: "Creators");

        // Places goes after PostcardTypes, whose PlaceId constraint pointed here; its own ParentId
        // constraint is removed with the table.
        migrationBuilder.DropTable(
            name: "Places");

        migrationBuilder.DropTable(
            name: "Printers");

        migrationBuilder.DropTable(
            name: "Publishers");

        migrationBuilder.DropTable(
            name: "Series");

        // Themes is last; PostcardThemeLinks and PostcardTypes, the two tables that pointed at it,
        // are already gone, and its self-reference goes with it.
        migrationBuilder.DropTable(
            name: "Themes");
    }
}
