/*
 * Checks LocationCatalog.Load against a temporary JSON file, an absent file and non-JSON text.
 * Also checks that the catalog copied beside the test binaries loads and has locations on both
 * maps.
 */
using PalOverlay.Core;

namespace PalOverlay.Core.Tests;

public sealed class LocationCatalogTests
{
    [Fact]
    public void LoadReadsDocumentAndReportsMissingOrInvalidFiles()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(folder, "locations.json");
        File.WriteAllText(path, """
            {"schemaVersion": 2, "gameVersion": "v0.6", "source": "curated",
             "locations": [{"id": "tree-1", "layer": "bosses", "map": "WorldTree", "x": 0.25, "y": 0.5, "title": "Boss"}]}
            """);

        var document = LocationCatalog.Load(path);

        // The JSON uses camelCase keys and gives the map as an enum name, so passing shows Load
        // maps both onto the document's properties and MapKind.
        Assert.Equal((2, "v0.6", "curated"), (document.SchemaVersion, document.GameVersion, document.Source));
        var location = Assert.Single(document.Locations);
        Assert.Equal(MapKind.WorldTree, location.Map);
        Assert.Equal(("tree-1", 0.25, 0.5), (location.Id, location.X, location.Y));

        // Load reports failures through Source rather than throwing. An absent file gives
        // "missing", and unparseable text gives "invalid" with no locations.
        Assert.Equal("missing", LocationCatalog.Load(Path.Combine(folder, "absent.json")).Source);
        File.WriteAllText(path, "not json");
        var invalid = LocationCatalog.Load(path);
        Assert.Equal("invalid", invalid.Source);
        Assert.Empty(invalid.Locations);
    }

    [Fact]
    public void ShippedCatalogHasLocationsOnBothMaps()
    {
        var document = LocationCatalog.Load(Path.Combine(AppContext.BaseDirectory, "Data", "locations.json"));

        // Either failure value here would mean the shipped data file was not found or could not be
        // parsed.
        Assert.DoesNotContain(document.Source, new[] { "missing", "invalid" });
        Assert.Contains(document.Locations, location => location.Map == MapKind.Palpagos);
        Assert.Contains(document.Locations, location => location.Map == MapKind.WorldTree);
    }
}
