using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PostcardDesk.Data.Migrations;

/// <inheritdoc />
public partial class InitialCreate : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Drops dependent tables before the tables they point to. Every table from here through
        // Wishlist is dropped before CollectionPostcards, so no foreign key is left referencing a
        // missing table.
        migrationBuilder.DropTable(
            name: "AcquisitionEvents");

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

        // CollectionPostcards goes only after all its dependent tables are gone. It is dropped
        // before PostcardTypes, StorageLocations and the lookup tables that follow, presumably
        // because it references them.
        migrationBuilder.DropTable(
            name: "CollectionPostcards");

        migrationBuilder.DropTable(
            name: "PostcardTypes");

        migrationBuilder.DropTable(
            name: "StorageLocations");

        migrationBuilder.DropTable(
            name: "Creators");

        migrationBuilder.DropTable(
            name: "Places");

        migrationBuilder.DropTable(
            name: "Printers");

        migrationBuilder.DropTable(
            name: "Publishers");

        migrationBuilder.DropTable(
            name: "Series");

        // Themes goes last, after PostcardThemeLinks, which links to it.
        migrationBuilder.DropTable(
            name: "Themes");
    }
}
