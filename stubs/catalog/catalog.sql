-- Stand-in for the reference catalogue (catalog.db) that the product ships: nothing in the program
-- creates catalogue types, and the shipped database cannot be had. Run on an empty file, it builds a
-- small catalog.db: the catalogue tables as CatalogDbContext's model makes them (EF's
-- GenerateCreateScript, so SchemaReconciler finds them complete), twelve invented postcard types of
-- the early 20th century with their publishers, printers, creators, places, series and themes, and
-- the FTS5 table PostcardSearch that PostcardSearchService queries, filled for every type.
-- Values are stored as EF Core SQLite stores them: Guid as upper-case TEXT, enums as INTEGER,
-- decimal as TEXT, DateTime as TEXT 'yyyy-MM-dd HH:mm:ss'.
-- Image paths are relative to the reference images folder (images/reference under the data root);
-- the placeholder files are in stubs/catalog/images. Load: see README.md, "Stand-ins (stubs/)".

BEGIN;

CREATE TABLE "CatalogSources" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_CatalogSources" PRIMARY KEY,
    "Name" TEXT NOT NULL,
    "Author" TEXT NULL,
    "Url" TEXT NULL,
    "Notes" TEXT NULL
);

CREATE TABLE "Creators" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_Creators" PRIMARY KEY,
    "Name" TEXT NOT NULL,
    "Role" INTEGER NOT NULL,
    "Notes" TEXT NULL
);

CREATE TABLE "ImageRights" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_ImageRights" PRIMARY KEY,
    "Source" TEXT NULL,
    "OriginalUrl" TEXT NULL,
    "Author" TEXT NULL,
    "RightsStatus" TEXT NULL,
    "LicenseName" TEXT NULL,
    "LicenseUrl" TEXT NULL,
    "Attribution" TEXT NULL,
    "CommercialUseAllowed" INTEGER NOT NULL,
    "VerifiedOn" TEXT NULL,
    "Notes" TEXT NULL
);

CREATE TABLE "Places" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_Places" PRIMARY KEY,
    "Name" TEXT NOT NULL,
    "ParentId" TEXT NULL,
    "HistoricalName" TEXT NULL,
    "Type" INTEGER NOT NULL,
    "CountryCode" TEXT NULL,
    "AdministrativeCode" TEXT NULL,
    "Latitude" TEXT NULL,
    "Longitude" TEXT NULL,
    "Notes" TEXT NULL,
    CONSTRAINT "FK_Places_Places_ParentId" FOREIGN KEY ("ParentId") REFERENCES "Places" ("Id")
);

CREATE TABLE "Printers" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_Printers" PRIMARY KEY,
    "Name" TEXT NOT NULL,
    "CityPlaceId" TEXT NULL,
    "Notes" TEXT NULL
);

CREATE TABLE "Publishers" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_Publishers" PRIMARY KEY,
    "Name" TEXT NOT NULL,
    "ShortName" TEXT NULL,
    "Country" TEXT NULL,
    "CityPlaceId" TEXT NULL,
    "Notes" TEXT NULL
);

CREATE TABLE "Series" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_Series" PRIMARY KEY,
    "Name" TEXT NOT NULL,
    "PublisherId" TEXT NULL,
    "Notes" TEXT NULL
);

CREATE TABLE "Themes" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_Themes" PRIMARY KEY,
    "Name" TEXT NOT NULL,
    "ParentId" TEXT NULL,
    "IsUserDefined" INTEGER NOT NULL,
    "Notes" TEXT NULL,
    "NameEn" TEXT NULL,
    CONSTRAINT "FK_Themes_Themes_ParentId" FOREIGN KEY ("ParentId") REFERENCES "Themes" ("Id")
);

CREATE TABLE "PostcardTypes" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_PostcardTypes" PRIMARY KEY,
    "CatalogCode" TEXT NOT NULL,
    "Title" TEXT NOT NULL,
    "PrintedCaption" TEXT NULL,
    "Description" TEXT NULL,
    "PublisherId" TEXT NULL,
    "PrinterId" TEXT NULL,
    "PhotographerId" TEXT NULL,
    "IllustratorId" TEXT NULL,
    "SeriesId" TEXT NULL,
    "PublisherReference" TEXT NULL,
    "SeriesNumber" TEXT NULL,
    "PlaceId" TEXT NULL,
    "PrimaryThemeId" TEXT NULL,
    "EstimatedYearFrom" INTEGER NULL,
    "EstimatedYearTo" INTEGER NULL,
    "DateDisplay" TEXT NULL,
    "Era" INTEGER NOT NULL,
    "BackType" INTEGER NOT NULL,
    "ProductionType" INTEGER NOT NULL,
    "PrintTechnique" INTEGER NULL,
    "ColorMode" INTEGER NOT NULL,
    "Orientation" INTEGER NOT NULL,
    "WidthMm" TEXT NULL,
    "HeightMm" TEXT NULL,
    "FormatName" TEXT NULL,
    "FrontDescription" TEXT NULL,
    "BackDescription" TEXT NULL,
    "OriginalLanguage" TEXT NULL,
    "OriginalPrintedText" TEXT NULL,
    "NormalizedPrintedText" TEXT NULL,
    "DescriptionFr" TEXT NULL,
    "DescriptionEn" TEXT NULL,
    "Keywords" TEXT NULL,
    "Notes" TEXT NULL,
    "IsTransitional" INTEGER NOT NULL,
    "IsDeprecated" INTEGER NOT NULL,
    "ReplacedById" TEXT NULL,
    "VerificationStatus" INTEGER NOT NULL,
    "CreatedAt" TEXT NOT NULL,
    "UpdatedAt" TEXT NOT NULL,
    CONSTRAINT "FK_PostcardTypes_Creators_IllustratorId" FOREIGN KEY ("IllustratorId") REFERENCES "Creators" ("Id"),
    CONSTRAINT "FK_PostcardTypes_Creators_PhotographerId" FOREIGN KEY ("PhotographerId") REFERENCES "Creators" ("Id"),
    CONSTRAINT "FK_PostcardTypes_Places_PlaceId" FOREIGN KEY ("PlaceId") REFERENCES "Places" ("Id"),
    CONSTRAINT "FK_PostcardTypes_Printers_PrinterId" FOREIGN KEY ("PrinterId") REFERENCES "Printers" ("Id"),
    CONSTRAINT "FK_PostcardTypes_Publishers_PublisherId" FOREIGN KEY ("PublisherId") REFERENCES "Publishers" ("Id"),
    CONSTRAINT "FK_PostcardTypes_Series_SeriesId" FOREIGN KEY ("SeriesId") REFERENCES "Series" ("Id"),
    CONSTRAINT "FK_PostcardTypes_Themes_PrimaryThemeId" FOREIGN KEY ("PrimaryThemeId") REFERENCES "Themes" ("Id")
);

CREATE TABLE "ExternalIdentifiers" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_ExternalIdentifiers" PRIMARY KEY,
    "PostcardTypeId" TEXT NOT NULL,
    "Scheme" TEXT NOT NULL,
    "Value" TEXT NOT NULL,
    "Url" TEXT NULL,
    CONSTRAINT "FK_ExternalIdentifiers_PostcardTypes_PostcardTypeId" FOREIGN KEY ("PostcardTypeId") REFERENCES "PostcardTypes" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PostcardImages" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_PostcardImages" PRIMARY KEY,
    "PostcardTypeId" TEXT NULL,
    "CollectionPostcardId" TEXT NULL,
    "Face" INTEGER NOT NULL,
    "LocalPath" TEXT NOT NULL,
    "ThumbnailPath" TEXT NULL,
    "OriginalPath" TEXT NULL,
    "Sha256" TEXT NULL,
    "PerceptualHash" TEXT NULL,
    "ImageRightsId" TEXT NULL,
    "Source" TEXT NULL,
    "SourceUrl" TEXT NULL,
    "Creator" TEXT NULL,
    "CreditLine" TEXT NULL,
    "LicenseName" TEXT NULL,
    "LicenseUrl" TEXT NULL,
    "CommercialUseAllowed" INTEGER NOT NULL,
    "RequiresAttribution" INTEGER NOT NULL,
    "IsUserOwned" INTEGER NOT NULL,
    "RetrievedAt" TEXT NOT NULL,
    CONSTRAINT "FK_PostcardImages_PostcardTypes_PostcardTypeId" FOREIGN KEY ("PostcardTypeId") REFERENCES "PostcardTypes" ("Id") ON DELETE CASCADE
);

CREATE TABLE "PostcardThemeLinks" (
    "Id" TEXT NOT NULL CONSTRAINT "PK_PostcardThemeLinks" PRIMARY KEY,
    "PostcardTypeId" TEXT NOT NULL,
    "ThemeId" TEXT NOT NULL,
    "IsPrimary" INTEGER NOT NULL,
    CONSTRAINT "FK_PostcardThemeLinks_PostcardTypes_PostcardTypeId" FOREIGN KEY ("PostcardTypeId") REFERENCES "PostcardTypes" ("Id") ON DELETE CASCADE,
    CONSTRAINT "FK_PostcardThemeLinks_Themes_ThemeId" FOREIGN KEY ("ThemeId") REFERENCES "Themes" ("Id") ON DELETE CASCADE
);

CREATE INDEX "IX_ExternalIdentifiers_PostcardTypeId" ON "ExternalIdentifiers" ("PostcardTypeId");

CREATE INDEX "IX_Places_ParentId" ON "Places" ("ParentId");

CREATE INDEX "IX_PostcardImages_PostcardTypeId" ON "PostcardImages" ("PostcardTypeId");

CREATE INDEX "IX_PostcardThemeLinks_PostcardTypeId" ON "PostcardThemeLinks" ("PostcardTypeId");

CREATE INDEX "IX_PostcardThemeLinks_ThemeId" ON "PostcardThemeLinks" ("ThemeId");

CREATE INDEX "IX_PostcardTypes_IllustratorId" ON "PostcardTypes" ("IllustratorId");

CREATE INDEX "IX_PostcardTypes_PhotographerId" ON "PostcardTypes" ("PhotographerId");

CREATE INDEX "IX_PostcardTypes_PlaceId" ON "PostcardTypes" ("PlaceId");

CREATE INDEX "IX_PostcardTypes_PrimaryThemeId" ON "PostcardTypes" ("PrimaryThemeId");

CREATE INDEX "IX_PostcardTypes_PrinterId" ON "PostcardTypes" ("PrinterId");

CREATE INDEX "IX_PostcardTypes_PublisherId" ON "PostcardTypes" ("PublisherId");

CREATE INDEX "IX_PostcardTypes_SeriesId" ON "PostcardTypes" ("SeriesId");

CREATE INDEX "IX_Themes_ParentId" ON "Themes" ("ParentId");


-- Full-text index of the types, as PostcardSearchService reads it (MATCH, rank) and
-- RebuildRelatedIndexAsync updates it (Extra by PostcardTypeId).
CREATE VIRTUAL TABLE "PostcardSearch" USING fts5("PostcardTypeId" UNINDEXED, "Title", "Description", "Extra");

-- Places: France (PlaceType Country 1), regions (2), departments (3), municipalities (4).
INSERT INTO "Places" ("Id", "Name", "ParentId", "HistoricalName", "Type", "CountryCode", "AdministrativeCode", "Latitude", "Longitude") VALUES
('10000000-0000-4000-8000-000000000001', 'France', NULL, NULL, 1, 'FR', NULL, NULL, NULL),
('10000000-0000-4000-8000-000000000011', 'Normandie', '10000000-0000-4000-8000-000000000001', NULL, 2, 'FR', '28', NULL, NULL),
('10000000-0000-4000-8000-000000000012', 'Bretagne', '10000000-0000-4000-8000-000000000001', NULL, 2, 'FR', '53', NULL, NULL),
('10000000-0000-4000-8000-000000000013', 'Provence-Alpes-Côte d''Azur', '10000000-0000-4000-8000-000000000001', 'Provence', 2, 'FR', '93', NULL, NULL),
('10000000-0000-4000-8000-000000000014', 'Auvergne-Rhône-Alpes', '10000000-0000-4000-8000-000000000001', NULL, 2, 'FR', '84', NULL, NULL),
('10000000-0000-4000-8000-000000000015', 'Île-de-France', '10000000-0000-4000-8000-000000000001', NULL, 2, 'FR', '11', NULL, NULL),
('10000000-0000-4000-8000-000000000021', 'Seine-Maritime', '10000000-0000-4000-8000-000000000011', 'Seine-Inférieure', 3, 'FR', '76', NULL, NULL),
('10000000-0000-4000-8000-000000000022', 'Calvados', '10000000-0000-4000-8000-000000000011', NULL, 3, 'FR', '14', NULL, NULL),
('10000000-0000-4000-8000-000000000023', 'Finistère', '10000000-0000-4000-8000-000000000012', NULL, 3, 'FR', '29', NULL, NULL),
('10000000-0000-4000-8000-000000000024', 'Bouches-du-Rhône', '10000000-0000-4000-8000-000000000013', NULL, 3, 'FR', '13', NULL, NULL),
('10000000-0000-4000-8000-000000000025', 'Savoie', '10000000-0000-4000-8000-000000000014', NULL, 3, 'FR', '73', NULL, NULL),
('10000000-0000-4000-8000-000000000026', 'Yvelines', '10000000-0000-4000-8000-000000000015', 'Seine-et-Oise', 3, 'FR', '78', NULL, NULL),
('10000000-0000-4000-8000-000000000031', 'Fécamp', '10000000-0000-4000-8000-000000000021', NULL, 4, 'FR', NULL, '49.7578', '0.3747'),
('10000000-0000-4000-8000-000000000032', 'Étretat', '10000000-0000-4000-8000-000000000021', NULL, 4, 'FR', NULL, '49.707', '0.205'),
('10000000-0000-4000-8000-000000000033', 'Honfleur', '10000000-0000-4000-8000-000000000022', NULL, 4, 'FR', NULL, '49.419', '0.233'),
('10000000-0000-4000-8000-000000000034', 'Trouville-sur-Mer', '10000000-0000-4000-8000-000000000022', 'Trouville', 4, 'FR', NULL, '49.366', '0.082'),
('10000000-0000-4000-8000-000000000035', 'Concarneau', '10000000-0000-4000-8000-000000000023', NULL, 4, 'FR', NULL, '47.875', '-3.918'),
('10000000-0000-4000-8000-000000000036', 'Douarnenez', '10000000-0000-4000-8000-000000000023', NULL, 4, 'FR', NULL, '48.093', '-4.329'),
('10000000-0000-4000-8000-000000000037', 'Marseille', '10000000-0000-4000-8000-000000000024', NULL, 4, 'FR', NULL, '43.2965', '5.3698'),
('10000000-0000-4000-8000-000000000038', 'Aix-les-Bains', '10000000-0000-4000-8000-000000000025', NULL, 4, 'FR', NULL, '45.688', '5.915'),
('10000000-0000-4000-8000-000000000039', 'Chambéry', '10000000-0000-4000-8000-000000000025', NULL, 4, 'FR', NULL, '45.564', '5.917'),
('10000000-0000-4000-8000-000000000040', 'Versailles', '10000000-0000-4000-8000-000000000026', NULL, 4, 'FR', NULL, '48.8049', '2.1204');

-- Publishers and printers (invented firms).
INSERT INTO "Publishers" ("Id", "Name", "ShortName", "Country", "CityPlaceId", "Notes") VALUES
('20000000-0000-4000-8000-000000000001', 'A. Duvergier, éditeur', 'A.D.', 'France', '10000000-0000-4000-8000-000000000031', 'Librairie-papeterie du quai, vues de la côte normande.'),
('20000000-0000-4000-8000-000000000002', 'Kerbiriou frères', 'K.F.', 'France', '10000000-0000-4000-8000-000000000035', NULL),
('20000000-0000-4000-8000-000000000003', 'Maison Roustan & Fils', 'R.F.', 'France', '10000000-0000-4000-8000-000000000037', NULL),
('20000000-0000-4000-8000-000000000004', 'Comptoir alpin de la carte postale', 'C.A.C.P.', 'France', '10000000-0000-4000-8000-000000000039', NULL),
('20000000-0000-4000-8000-000000000005', 'Librairie Vasseur-Danel', 'V.D.', 'France', '10000000-0000-4000-8000-000000000040', NULL);

INSERT INTO "Printers" ("Id", "Name", "CityPlaceId", "Notes") VALUES
('30000000-0000-4000-8000-000000000001', 'Phototypie Berthaud-Morel', NULL, NULL),
('30000000-0000-4000-8000-000000000002', 'Imprimerie Le Goff et Cie', '10000000-0000-4000-8000-000000000036', NULL),
('30000000-0000-4000-8000-000000000003', 'Lithographie Arnaud-Cabasse', '10000000-0000-4000-8000-000000000037', NULL);

-- Creators: CreatorRole Photographer 1, Illustrator 2.
INSERT INTO "Creators" ("Id", "Name", "Role", "Notes") VALUES
('40000000-0000-4000-8000-000000000001', 'Émile Tournadre', 1, NULL),
('40000000-0000-4000-8000-000000000002', 'Louis-Marie Quéméner', 1, NULL),
('40000000-0000-4000-8000-000000000003', 'Jeanne Méraud', 2, NULL),
('40000000-0000-4000-8000-000000000004', 'Henri Valcourt', 2, NULL);

INSERT INTO "Series" ("Id", "Name", "PublisherId", "Notes") VALUES
('50000000-0000-4000-8000-000000000001', 'Les Côtes normandes', '20000000-0000-4000-8000-000000000001', NULL),
('50000000-0000-4000-8000-000000000002', 'La Bretagne pittoresque', '20000000-0000-4000-8000-000000000002', NULL),
('50000000-0000-4000-8000-000000000003', 'Souvenir de Marseille', '20000000-0000-4000-8000-000000000003', NULL),
('50000000-0000-4000-8000-000000000004', 'Les Alpes de Savoie', '20000000-0000-4000-8000-000000000004', NULL);

-- Themes: roots and a few children; some carry NameEn, the others rely on CatalogTerms' table.
INSERT INTO "Themes" ("Id", "Name", "ParentId", "IsUserDefined", "Notes", "NameEn") VALUES
('60000000-0000-4000-8000-000000000001', 'Topographie', NULL, 0, NULL, NULL),
('60000000-0000-4000-8000-000000000002', 'Ports et marine', NULL, 0, NULL, 'Ports and shipping'),
('60000000-0000-4000-8000-000000000003', 'Phares', '60000000-0000-4000-8000-000000000002', 0, NULL, 'Lighthouses'),
('60000000-0000-4000-8000-000000000004', 'Rues et places', '60000000-0000-4000-8000-000000000001', 0, NULL, NULL),
('60000000-0000-4000-8000-000000000005', 'Gares et chemins de fer', '60000000-0000-4000-8000-000000000001', 0, NULL, 'Railways'),
('60000000-0000-4000-8000-000000000006', 'Monuments', NULL, 0, NULL, 'Monuments'),
('60000000-0000-4000-8000-000000000007', 'Paysages et tourisme', NULL, 0, NULL, NULL),
('60000000-0000-4000-8000-000000000008', 'Stations thermales', '60000000-0000-4000-8000-000000000007', 0, NULL, 'Spa towns'),
('60000000-0000-4000-8000-000000000009', 'Métiers et commerces', NULL, 0, NULL, 'Trades and shops'),
('60000000-0000-4000-8000-000000000010', 'Pêche', '60000000-0000-4000-8000-000000000009', 0, NULL, 'Fishing'),
('60000000-0000-4000-8000-000000000011', 'Costumes et folklore', NULL, 0, NULL, NULL),
('60000000-0000-4000-8000-000000000012', 'Illustrateurs et publicité', NULL, 0, NULL, 'Illustrators and advertising');

-- Postcard types. PostcardEra: Precursor 1, GoldenAge 2, Interwar 3. PostcardBackType: UndividedBack 1,
-- DividedBack 2. PostcardProductionType: PrintedPostcard 1, RealPhotoPostcard 2, ArtistPostcard 3,
-- AdvertisingPostcard 4. PrintTechnique: Phototypie 1, Heliogravure 2, Lithography 3,
-- Chromolithography 4, SilverGelatin 6, Bromide 7. ColorMode: BlackAndWhite 1, Sepia 2, Colorized 3,
-- Color 4. Orientation: Landscape 1, Portrait 2. VerificationStatus: Unverified 0, Verified 1.
INSERT INTO "PostcardTypes" ("Id", "CatalogCode", "Title", "PrintedCaption", "DescriptionFr", "DescriptionEn",
    "PublisherId", "PrinterId", "PhotographerId", "IllustratorId", "SeriesId", "PublisherReference", "SeriesNumber",
    "PlaceId", "PrimaryThemeId", "EstimatedYearFrom", "EstimatedYearTo", "DateDisplay",
    "Era", "BackType", "ProductionType", "PrintTechnique", "ColorMode", "Orientation",
    "WidthMm", "HeightMm", "FormatName", "OriginalLanguage", "Keywords",
    "IsTransitional", "IsDeprecated", "VerificationStatus", "CreatedAt", "UpdatedAt") VALUES
('70000000-0000-4000-8000-000000000001', 'PD-0001', 'Fécamp — Les quais et le bassin', 'FÉCAMP. — Les Quais et le Bassin',
    'Vue des quais animés, terre-neuvas à couple dans le bassin.', 'Busy quays, Newfoundland fishing schooners moored in the basin.',
    '20000000-0000-4000-8000-000000000001', '30000000-0000-4000-8000-000000000001', '40000000-0000-4000-8000-000000000001', NULL, '50000000-0000-4000-8000-000000000001', 'A.D. 112', '12',
    '10000000-0000-4000-8000-000000000031', '60000000-0000-4000-8000-000000000002', 1905, 1910, 'vers 1905-1910',
    2, 2, 1, 1, 1, 1, '140.0', '90.0', '9 × 14 cm', 'fr', 'quai; voiliers',
    0, 0, 1, '2024-03-01 09:00:00', '2024-03-01 09:00:00'),
('70000000-0000-4000-8000-000000000002', 'PD-0002', 'Étretat — La Porte d''Aval et l''Aiguille', 'ÉTRETAT. — La Porte d''Aval et l''Aiguille',
    'Les falaises vues de la plage, barques tirées sur les galets.', 'The cliffs seen from the beach, boats drawn up on the shingle.',
    '20000000-0000-4000-8000-000000000001', '30000000-0000-4000-8000-000000000001', '40000000-0000-4000-8000-000000000001', NULL, '50000000-0000-4000-8000-000000000001', 'A.D. 127', '27',
    '10000000-0000-4000-8000-000000000032', '60000000-0000-4000-8000-000000000007', 1908, 1912, 'vers 1910',
    2, 2, 1, 1, 3, 1, '140.0', '90.0', '9 × 14 cm', 'fr', 'falaises',
    0, 0, 1, '2024-03-01 09:00:00', '2024-03-01 09:00:00'),
('70000000-0000-4000-8000-000000000003', 'PD-0003', 'Souvenir de Honfleur', 'Souvenir de Honfleur',
    'Carte précurseur illustrée : vignettes du vieux bassin et de la lieutenance, bordure fleurie.', 'Early illustrated card: vignettes of the old harbour basin, floral border.',
    '20000000-0000-4000-8000-000000000001', NULL, NULL, '40000000-0000-4000-8000-000000000003', NULL, NULL, NULL,
    '10000000-0000-4000-8000-000000000033', '60000000-0000-4000-8000-000000000002', 1899, 1903, 'vers 1900',
    1, 1, 3, 4, 4, 1, '140.0', '90.0', '9 × 14 cm', 'fr', NULL,
    0, 0, 1, '2024-03-01 09:00:00', '2024-03-01 09:00:00'),
('70000000-0000-4000-8000-000000000004', 'PD-0004', 'Trouville — La plage à l''heure du bain', 'TROUVILLE. — La Plage à l''heure du bain',
    'Cabines roulantes et baigneurs devant les villas du front de mer.', NULL,
    '20000000-0000-4000-8000-000000000001', '30000000-0000-4000-8000-000000000001', '40000000-0000-4000-8000-000000000001', NULL, '50000000-0000-4000-8000-000000000001', 'A.D. 141', '41',
    '10000000-0000-4000-8000-000000000034', '60000000-0000-4000-8000-000000000007', 1910, 1914, '1910-1914',
    2, 2, 1, 2, 2, 1, '140.0', '90.0', '9 × 14 cm', 'fr', 'plage; cabines',
    0, 0, 0, '2024-03-01 09:00:00', '2024-03-01 09:00:00'),
('70000000-0000-4000-8000-000000000005', 'PD-0005', 'Concarneau — Le retour des thoniers', 'CONCARNEAU. — Le Retour des Thoniers',
    'Thoniers à voiles rentrant au port devant la Ville Close.', 'Sailing tuna boats coming home past the walled town.',
    '20000000-0000-4000-8000-000000000002', '30000000-0000-4000-8000-000000000002', '40000000-0000-4000-8000-000000000002', NULL, '50000000-0000-4000-8000-000000000002', 'K.F. 5', '5',
    '10000000-0000-4000-8000-000000000035', '60000000-0000-4000-8000-000000000010', 1906, 1911, 'vers 1908',
    2, 2, 1, 1, 1, 1, '140.0', '90.0', '9 × 14 cm', 'fr', 'thoniers; voiles',
    0, 0, 1, '2024-03-02 10:30:00', '2024-03-02 10:30:00'),
('70000000-0000-4000-8000-000000000006', 'PD-0006', 'Douarnenez — Sardinières en coiffe', 'DOUARNENEZ. — Sardinières',
    'Trois ouvrières des conserveries en costume et coiffe du pays.', 'Three cannery workers in local costume and headdress.',
    '20000000-0000-4000-8000-000000000002', '30000000-0000-4000-8000-000000000002', '40000000-0000-4000-8000-000000000002', NULL, '50000000-0000-4000-8000-000000000002', 'K.F. 18', '18',
    '10000000-0000-4000-8000-000000000036', '60000000-0000-4000-8000-000000000011', 1905, 1910, 'vers 1905-1910',
    2, 2, 2, 6, 1, 2, '90.0', '140.0', '9 × 14 cm', 'fr', 'coiffe; conserverie',
    0, 0, 1, '2024-03-02 10:30:00', '2024-03-02 10:30:00'),
('70000000-0000-4000-8000-000000000007', 'PD-0007', 'Douarnenez — Le phare de l''île Tristan', 'DOUARNENEZ. — Le Phare de l''Île Tristan',
    'Le phare et l''entrée du port vus du Rosmeur.', NULL,
    '20000000-0000-4000-8000-000000000002', '30000000-0000-4000-8000-000000000002', '40000000-0000-4000-8000-000000000002', NULL, '50000000-0000-4000-8000-000000000002', 'K.F. 22', '22',
    '10000000-0000-4000-8000-000000000036', '60000000-0000-4000-8000-000000000003', 1920, 1925, 'années 1920',
    3, 2, 2, 7, 2, 1, '140.0', '90.0', '9 × 14 cm', 'fr', NULL,
    0, 0, 0, '2024-03-02 10:30:00', '2024-03-02 10:30:00'),
('70000000-0000-4000-8000-000000000008', 'PD-0008', 'Marseille — Le Vieux-Port et le pont transbordeur', 'MARSEILLE. — Le Vieux-Port et le Pont Transbordeur',
    'Le Vieux-Port vu du quai de Rive-Neuve, tartanes et vapeurs à quai.', 'The Old Port from the Rive-Neuve quay, sailing barges and steamers alongside.',
    '20000000-0000-4000-8000-000000000003', '30000000-0000-4000-8000-000000000003', NULL, NULL, '50000000-0000-4000-8000-000000000003', 'R.F. 3', '3',
    '10000000-0000-4000-8000-000000000037', '60000000-0000-4000-8000-000000000002', 1906, 1914, 'vers 1910',
    2, 2, 1, 1, 3, 1, '140.0', '90.0', '9 × 14 cm', 'fr', 'transbordeur; vapeurs',
    0, 0, 1, '2024-03-03 14:00:00', '2024-03-03 14:00:00'),
('70000000-0000-4000-8000-000000000009', 'PD-0009', 'Marseille — Notre-Dame-de-la-Garde', 'Marseille. Notre-Dame-de-la-Garde',
    'La basilique sur sa colline, vue en hauteur, dos non divisé.', NULL,
    '20000000-0000-4000-8000-000000000003', '30000000-0000-4000-8000-000000000003', NULL, NULL, '50000000-0000-4000-8000-000000000003', 'R.F. 9', '9',
    '10000000-0000-4000-8000-000000000037', '60000000-0000-4000-8000-000000000006', 1902, 1904, '1902-1904',
    1, 1, 1, 3, 4, 2, '90.0', '140.0', '9 × 14 cm', 'fr', 'basilique',
    0, 0, 0, '2024-03-03 14:00:00', '2024-03-03 14:00:00'),
('70000000-0000-4000-8000-000000000010', 'PD-0010', 'Aix-les-Bains — Les Thermes nationaux', 'AIX-LES-BAINS. — Les Thermes Nationaux',
    'La façade des thermes et la place animée de curistes.', 'The spa building and its square busy with visitors taking the waters.',
    '20000000-0000-4000-8000-000000000004', NULL, NULL, NULL, '50000000-0000-4000-8000-000000000004', 'C.A.C.P. 14', '14',
    '10000000-0000-4000-8000-000000000038', '60000000-0000-4000-8000-000000000008', 1925, 1930, 'vers 1927',
    3, 2, 1, 2, 1, 1, '140.0', '90.0', '9 × 14 cm', 'fr', 'thermes; curistes',
    0, 0, 1, '2024-03-04 08:15:00', '2024-03-04 08:15:00'),
('70000000-0000-4000-8000-000000000011', 'PD-0011', 'Chambéry — La gare, arrivée du train de Lyon', 'CHAMBÉRY. — La Gare. Arrivée du train de Lyon',
    'Locomotive et voyageurs sur le quai, fiacres devant le bâtiment des voyageurs.', NULL,
    '20000000-0000-4000-8000-000000000004', NULL, NULL, NULL, '50000000-0000-4000-8000-000000000004', 'C.A.C.P. 3', '3',
    '10000000-0000-4000-8000-000000000039', '60000000-0000-4000-8000-000000000005', 1910, 1914, 'vers 1912',
    2, 2, 1, 1, 2, 1, '140.0', '90.0', '9 × 14 cm', 'fr', 'locomotive',
    0, 0, 0, '2024-03-04 08:15:00', '2024-03-04 08:15:00'),
('70000000-0000-4000-8000-000000000012', 'PD-0012', 'Le marché Notre-Dame — Cafés Delorme', 'Cafés Delorme, Versailles — Au marché Notre-Dame',
    'Carte publicitaire illustrée : une marchande sous les halles, au dos la réclame du torréfacteur.', 'Illustrated advertising card: a market woman under the halls, the roaster''s advertisement on the back.',
    '20000000-0000-4000-8000-000000000005', '30000000-0000-4000-8000-000000000003', NULL, '40000000-0000-4000-8000-000000000004', NULL, NULL, NULL,
    '10000000-0000-4000-8000-000000000040', '60000000-0000-4000-8000-000000000009', 1928, 1932, 'vers 1930',
    3, 2, 4, 3, 4, 2, '90.0', '140.0', '9 × 14 cm', 'fr', 'réclame; café',
    0, 0, 1, '2024-03-05 16:45:00', '2024-03-05 16:45:00');

-- Theme links: the primary theme (IsPrimary 1) and further themes.
INSERT INTO "PostcardThemeLinks" ("Id", "PostcardTypeId", "ThemeId", "IsPrimary") VALUES
('80000000-0000-4000-8000-000000000101', '70000000-0000-4000-8000-000000000001', '60000000-0000-4000-8000-000000000002', 1),
('80000000-0000-4000-8000-000000000102', '70000000-0000-4000-8000-000000000001', '60000000-0000-4000-8000-000000000010', 0),
('80000000-0000-4000-8000-000000000201', '70000000-0000-4000-8000-000000000002', '60000000-0000-4000-8000-000000000007', 1),
('80000000-0000-4000-8000-000000000301', '70000000-0000-4000-8000-000000000003', '60000000-0000-4000-8000-000000000002', 1),
('80000000-0000-4000-8000-000000000302', '70000000-0000-4000-8000-000000000003', '60000000-0000-4000-8000-000000000012', 0),
('80000000-0000-4000-8000-000000000401', '70000000-0000-4000-8000-000000000004', '60000000-0000-4000-8000-000000000007', 1),
('80000000-0000-4000-8000-000000000501', '70000000-0000-4000-8000-000000000005', '60000000-0000-4000-8000-000000000010', 1),
('80000000-0000-4000-8000-000000000502', '70000000-0000-4000-8000-000000000005', '60000000-0000-4000-8000-000000000002', 0),
('80000000-0000-4000-8000-000000000601', '70000000-0000-4000-8000-000000000006', '60000000-0000-4000-8000-000000000011', 1),
('80000000-0000-4000-8000-000000000602', '70000000-0000-4000-8000-000000000006', '60000000-0000-4000-8000-000000000010', 0),
('80000000-0000-4000-8000-000000000701', '70000000-0000-4000-8000-000000000007', '60000000-0000-4000-8000-000000000003', 1),
('80000000-0000-4000-8000-000000000702', '70000000-0000-4000-8000-000000000007', '60000000-0000-4000-8000-000000000002', 0),
('80000000-0000-4000-8000-000000000801', '70000000-0000-4000-8000-000000000008', '60000000-0000-4000-8000-000000000002', 1),
('80000000-0000-4000-8000-000000000802', '70000000-0000-4000-8000-000000000008', '60000000-0000-4000-8000-000000000006', 0),
('80000000-0000-4000-8000-000000000901', '70000000-0000-4000-8000-000000000009', '60000000-0000-4000-8000-000000000006', 1),
('80000000-0000-4000-8000-000000001001', '70000000-0000-4000-8000-000000000010', '60000000-0000-4000-8000-000000000008', 1),
('80000000-0000-4000-8000-000000001101', '70000000-0000-4000-8000-000000000011', '60000000-0000-4000-8000-000000000005', 1),
('80000000-0000-4000-8000-000000001102', '70000000-0000-4000-8000-000000000011', '60000000-0000-4000-8000-000000000004', 0),
('80000000-0000-4000-8000-000000001201', '70000000-0000-4000-8000-000000000012', '60000000-0000-4000-8000-000000000009', 1),
('80000000-0000-4000-8000-000000001202', '70000000-0000-4000-8000-000000000012', '60000000-0000-4000-8000-000000000012', 0),
('80000000-0000-4000-8000-000000001203', '70000000-0000-4000-8000-000000000012', '60000000-0000-4000-8000-000000000004', 0);

-- Blank placeholder images (PostcardFace Front 1, Back 2); LocalPath is relative to images/reference.
INSERT INTO "PostcardImages" ("Id", "PostcardTypeId", "CollectionPostcardId", "Face", "LocalPath", "ThumbnailPath",
    "Source", "CreditLine", "CommercialUseAllowed", "RequiresAttribution", "IsUserOwned", "RetrievedAt") VALUES
('90000000-0000-4000-8000-000000000101', '70000000-0000-4000-8000-000000000001', NULL, 1, 'pd-0001-recto.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-01 09:00:00'),
('90000000-0000-4000-8000-000000000102', '70000000-0000-4000-8000-000000000001', NULL, 2, 'pd-0001-verso.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-01 09:00:00'),
('90000000-0000-4000-8000-000000000201', '70000000-0000-4000-8000-000000000002', NULL, 1, 'pd-0002-recto.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-01 09:00:00'),
('90000000-0000-4000-8000-000000000301', '70000000-0000-4000-8000-000000000003', NULL, 1, 'pd-0003-recto.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-01 09:00:00'),
('90000000-0000-4000-8000-000000000302', '70000000-0000-4000-8000-000000000003', NULL, 2, 'pd-0003-verso.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-01 09:00:00'),
('90000000-0000-4000-8000-000000000501', '70000000-0000-4000-8000-000000000005', NULL, 1, 'pd-0005-recto.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-02 10:30:00'),
('90000000-0000-4000-8000-000000000502', '70000000-0000-4000-8000-000000000005', NULL, 2, 'pd-0005-verso.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-02 10:30:00'),
('90000000-0000-4000-8000-000000000601', '70000000-0000-4000-8000-000000000006', NULL, 1, 'pd-0006-recto.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-02 10:30:00'),
('90000000-0000-4000-8000-000000000801', '70000000-0000-4000-8000-000000000008', NULL, 1, 'pd-0008-recto.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-03 14:00:00'),
('90000000-0000-4000-8000-000000000802', '70000000-0000-4000-8000-000000000008', NULL, 2, 'pd-0008-verso.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-03 14:00:00'),
('90000000-0000-4000-8000-000000001001', '70000000-0000-4000-8000-000000000010', NULL, 1, 'pd-0010-recto.png', NULL, 'Placeholder', NULL, 0, 0, 0, '2024-03-04 08:15:00');

-- The search text of every type: title; caption and description; in Extra the related text that
-- RebuildRelatedIndexAsync writes (publisher, printer, photographer, illustrator, series, the place
-- and its parents with historical names, primary and linked themes).
WITH RECURSIVE "Chain" ("TypeId", "PlaceId", "Depth") AS (
    SELECT "Id", "PlaceId", 0 FROM "PostcardTypes" WHERE "PlaceId" IS NOT NULL
    UNION ALL
    SELECT c."TypeId", p."ParentId", c."Depth" + 1 FROM "Chain" c JOIN "Places" p ON p."Id" = c."PlaceId"
    WHERE p."ParentId" IS NOT NULL AND c."Depth" < 11
),
"Words" ("TypeId", "Ord", "Word") AS (
    SELECT t."Id", 1, x."Name" FROM "PostcardTypes" t JOIN "Publishers" x ON x."Id" = t."PublisherId"
    UNION ALL SELECT t."Id", 2, x."Name" FROM "PostcardTypes" t JOIN "Printers" x ON x."Id" = t."PrinterId"
    UNION ALL SELECT t."Id", 3, x."Name" FROM "PostcardTypes" t JOIN "Creators" x ON x."Id" = t."PhotographerId"
    UNION ALL SELECT t."Id", 4, x."Name" FROM "PostcardTypes" t JOIN "Creators" x ON x."Id" = t."IllustratorId"
    UNION ALL SELECT t."Id", 5, x."Name" FROM "PostcardTypes" t JOIN "Series" x ON x."Id" = t."SeriesId"
    UNION ALL SELECT c."TypeId", 10 + c."Depth", trim(p."Name" || ' ' || coalesce(p."HistoricalName", ''))
        FROM "Chain" c JOIN "Places" p ON p."Id" = c."PlaceId"
    UNION ALL SELECT t."Id", 30, x."Name" FROM "PostcardTypes" t JOIN "Themes" x ON x."Id" = t."PrimaryThemeId"
    UNION ALL SELECT l."PostcardTypeId", 31, x."Name" FROM "PostcardThemeLinks" l JOIN "Themes" x ON x."Id" = l."ThemeId"
)
INSERT INTO "PostcardSearch" ("PostcardTypeId", "Title", "Description", "Extra")
SELECT t."Id", t."Title",
    trim(coalesce(t."PrintedCaption", '') || ' ' || coalesce(t."DescriptionFr", t."Description", '')),
    coalesce((SELECT group_concat("Word", ' ') FROM (SELECT "Word" FROM "Words" w WHERE w."TypeId" = t."Id" ORDER BY "Ord")), '')
FROM "PostcardTypes" t ORDER BY t."CatalogCode";

COMMIT;
