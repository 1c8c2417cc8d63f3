/*
 * Reads a CuratedLocationDocument from JSON and returns an empty document on failure instead of
 * throwing. The path overload checks that the file exists, opens it and passes the stream to the
 * stream overload. A missing file gives Source "missing"; unreadable or malformed input gives
 * "invalid".
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PalOverlay.Core;

public static class LocationCatalog
{
    /// <summary>
    /// Property names match regardless of case, and enums like MapKind are read from their names
    /// rather than numbers.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() }
    };

    public static CuratedLocationDocument Load(string path)
    {
        if (!File.Exists(path)) return Empty("missing");
        try
        {
            using var stream = File.OpenRead(path);
            return Load(stream);
        }
        catch (Exception exception) when (
            exception is JsonException or IOException or UnauthorizedAccessException)
        {
            // Malformed JSON is already handled inside the stream overload, so this mostly catches
            // file-open, read and permission errors.
            return Empty("invalid");
        }
    }

    public static CuratedLocationDocument Load(Stream stream)
    {
        try
        {
            // A JSON body of literal null deserializes to null and also becomes an "invalid" empty
            // document.
            return JsonSerializer.Deserialize<CuratedLocationDocument>(stream, Options) ?? Empty("invalid");
        }
        catch (JsonException)
        {
            return Empty("invalid");
        }
    }

    private static CuratedLocationDocument Empty(string source)
        => new(1, DateTimeOffset.MinValue, "unknown", source, Array.Empty<CuratedLocation>());
}
