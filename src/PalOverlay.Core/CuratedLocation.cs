/*
 * Immutable records for a versioned list of map locations, which LocationCatalog fills from JSON,
 * each with fractional X/Y plus integer GameX/GameY.
 */
namespace PalOverlay.Core;

public sealed record CuratedLocationDocument(
    int SchemaVersion,
    DateTimeOffset GeneratedAtUtc,
    string GameVersion,
    string Source,
    IReadOnlyList<CuratedLocation> Locations);

/// <summary>
/// Map is read from its enum name, such as "WorldTree".
/// </summary>
public sealed record CuratedLocation(
    string Id,
    string Layer,
    MapKind Map,
    double X,
    double Y,
    string Title,
    string Details,
    string Reason,
    int GameX,
    int GameY);
