/*
 * Checks that MapMarker.Create clamps coordinates and sets titles by category. Also checks that
 * MarkerRepository round-trips markers and keeps the prior save as a backup.
 */
using PalOverlay.Core;

namespace PalOverlay.Core.Tests;

public sealed class MapMarkerTests
{
    [Fact]
    public void CreateClampsPositionAndTitlesByCategory()
    {
        var custom = MapMarker.Create(MapKind.Palpagos, MarkerCategory.Custom, -0.5, 1.5);
        var boss = MapMarker.Create(MapKind.WorldTree, MarkerCategory.Boss, 0.3, 0.7);

        // −0.5 clamps to 0 and 1.5 to 1, while in-range values pass through unchanged.
        Assert.Equal((0.0, 1.0), (custom.X, custom.Y));
        Assert.Equal("Custom marker", custom.Title);
        Assert.Equal((0.3, 0.7), (boss.X, boss.Y));
        Assert.Equal("Boss", boss.Title);
    }

    [Fact]
    public void RepositorySavesLoadsAndKeepsBackup()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(folder, "markers.json");
        var repository = new MarkerRepository(path);
        Assert.Empty(repository.Load());

        var first = MapMarker.Create(MapKind.Palpagos, MarkerCategory.Pal, 0.1, 0.2);
        var second = MapMarker.Create(MapKind.WorldTree, MarkerCategory.Base, 0.3, 0.4);
        repository.Save([first]);
        // After the second save, the contents of the first are expected at path + ".backup", read
        // back below through a second repository.
        repository.Save([first, second]);

        Assert.Equal([first, second], repository.Load());
        Assert.Equal([first], new MarkerRepository(path + ".backup").Load());

        File.WriteAllText(path, "{ broken");
        // A corrupt file loads as an empty list instead of throwing.
        Assert.Empty(repository.Load());
    }
}
