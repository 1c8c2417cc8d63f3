/*
 * Defines user map markers and stores them as an indented JSON list. Create clamps X and Y to 0–1
 * and takes its title from the category. MarkerRepository loads and saves the whole list at a
 * single file path. Load returns an empty list for a missing, unreadable or malformed file; Save
 * writes a temporary file and then moves it over the target.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PalOverlay.Core;

public enum MapKind { Palpagos, WorldTree }
public enum MarkerCategory { Custom, Resource, Pal, Boss, Dungeon, Base }

public sealed record MapMarker(
    Guid Id,
    MapKind Map,
    MarkerCategory Category,
    double X,
    double Y,
    string Title,
    string Notes,
    DateTimeOffset CreatedAt)
{
    /// <summary>
    /// Example: Create(Palpagos, Boss, 1.4, -0.2) gives X=1, Y=0 and title "Boss"; the Custom
    /// category gets "Custom marker".
    /// </summary>
    public static MapMarker Create(MapKind map, MarkerCategory category, double x, double y)
        => new(Guid.NewGuid(), map, category, Math.Clamp(x, 0, 1), Math.Clamp(y, 0, 1),
               category == MarkerCategory.Custom ? "Custom marker" : category.ToString(),
               string.Empty, DateTimeOffset.UtcNow);
}

public sealed class MarkerRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly string _path;

    public MarkerRepository(string? path = null)
    {
        var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // With no path given, this defaults to PalOverlay\markers.json under the user's local
        // application data folder.
        _path = path ?? Path.Combine(root, "PalOverlay", "markers.json");
    }

    public IReadOnlyList<MapMarker> Load()
    {
        if (!File.Exists(_path)) return [];
        try
        {
            return JsonSerializer.Deserialize<List<MapMarker>>(File.ReadAllText(_path), JsonOptions) ?? [];
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    public void Save(IEnumerable<MapMarker> markers)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        var temp = _path + ".tmp";
        // Copies the current file to .backup, replacing any older backup, before the new list is
        // written.
        if (File.Exists(_path)) File.Copy(_path, _path + ".backup", true);
        File.WriteAllText(temp, JsonSerializer.Serialize(markers, JsonOptions));
        // The overwriting move replaces markers.json only after the full JSON has been written to
        // the temp file.
        File.Move(temp, _path, true);
    }
}
