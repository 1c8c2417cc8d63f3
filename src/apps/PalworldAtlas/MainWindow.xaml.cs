/*
 * Shows the picked game map with catalog locations and user-placed markers as coloured dots, adds
 * a marker wherever the map is clicked, and can open a separate overlay window. Markers are held
 * in _markers and saved after each addition. Every view is filtered by the picked map. Redraw
 * repaints this window's canvas and sends the same filtered sets to the overlay when one is open.
 * The overlay's position and size are written to overlay.json when it closes and applied the next
 * time it opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PalOverlay.Core;

namespace PalOverlay.App;

public partial class MainWindow : Window
{
    // Kept beside the MarkerRepository's markers.json.
    private static readonly string BoundsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PalOverlay", "overlay.json");

    private readonly MarkerRepository _repository = new();
    private readonly List<MapMarker> _markers;
    private readonly CuratedLocationDocument _catalog;
    /// <summary>
    /// Null while no overlay is open; the button handlers and Overlay_Closed use this to track
    /// whether one exists.
    /// </summary>
    private OverlayWindow? _overlay;

    public MainWindow()
    {
        InitializeComponent();
        // Markers and catalog must be assigned before the picker selections below. A selection
        // change runs MapPicker_SelectionChanged, which draws from both.
        _markers = _repository.Load().ToList();
        _catalog = LocationCatalog.Load(Path.Combine(AppContext.BaseDirectory, "Data", "locations.json"));
        CatalogStatus.Text = $"Catalog: {_catalog.Source} · {_catalog.Locations.Count} locations";
        CategoryPicker.ItemsSource = Enum.GetValues<MarkerCategory>();
        CategoryPicker.SelectedIndex = 0;
        MapPicker.SelectedIndex = 0;
        // Dots are placed by fractions of the surface's actual size, so any resize has to
        // reposition all of them.
        MapSurface.SizeChanged += (_, _) => RenderMap();
        // Closing the overlay raises Overlay_Closed, so its bounds are also saved when the main
        // window shuts.
        Closed += (_, _) => _overlay?.Close();
    }

    /// <summary>
    /// Relies on the picker's items being in the same order as the MapKind values.
    /// </summary>
    private MapKind CurrentMap => (MapKind)MapPicker.SelectedIndex;
    private IEnumerable<MapMarker> CurrentMarkers => _markers.Where(marker => marker.Map == CurrentMap);
    private IEnumerable<CuratedLocation> CurrentLocations => _catalog.Locations.Where(location => location.Map == CurrentMap);

    public static BitmapImage LoadMapBitmap(MapKind map) => new(new Uri($"pack://application:,,,/Assets/{map}.png"));

    /// <summary>
    /// Unknown layer names fall back to sky blue.
    /// </summary>
    public static FrameworkElement CreateCuratedVisual(CuratedLocation location, double size)
        => CreateDot(location.Layer switch
        {
            "combat-pals" => Brushes.OrangeRed,
            "worker-pals" => Brushes.LimeGreen,
            "oil-rig-prizes" => Brushes.Gold,
            _ => Brushes.SkyBlue
        }, size, location.Title);

    public static FrameworkElement CreateMarkerVisual(MapMarker marker, double size)
        => CreateDot(marker.Category switch
        {
            MarkerCategory.Resource => Brushes.SandyBrown,
            MarkerCategory.Pal => Brushes.MediumSeaGreen,
            MarkerCategory.Boss => Brushes.Crimson,
            MarkerCategory.Dungeon => Brushes.MediumPurple,
            MarkerCategory.Base => Brushes.DodgerBlue,
            _ => Brushes.White
        }, size, marker.Title);

    private static FrameworkElement CreateDot(Brush fill, double size, string title)
        => new System.Windows.Shapes.Ellipse { Width = size, Height = size, Fill = fill, Stroke = Brushes.Black, StrokeThickness = 1, ToolTip = title };

    /// <summary>
    /// Every view refresh goes through Redraw so the overlay stays in step with this window.
    /// </summary>
    private void Redraw()
    {
        RenderMap();
        _overlay?.SetMap(CurrentMap, CurrentMarkers, CurrentLocations);
    }

    private void RenderMap()
    {
        MarkerCanvas.Children.Clear();
        // Catalog dots are drawn first and smaller (9 versus 13), so user markers sit on top.
        foreach (var location in CurrentLocations) Place(CreateCuratedVisual(location, 9), location.X, location.Y);
        foreach (var marker in CurrentMarkers) Place(CreateMarkerVisual(marker, 13), marker.X, marker.Y);
    }

    private void Place(FrameworkElement dot, double x, double y)
    {
        // X and Y are fractions of the map, and half the dot size is subtracted to centre it. For
        // example, a width of 800, x = 0.25 and a 13-pixel dot give a left of 200 − 6.5 = 193.5.
        Canvas.SetLeft(dot, x * MapSurface.ActualWidth - dot.Width / 2);
        Canvas.SetTop(dot, y * MapSurface.ActualHeight - dot.Height / 2);
        MarkerCanvas.Children.Add(dot);
    }

    private void MapPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        MapImage.Source = LoadMapBitmap(CurrentMap);
        Redraw();
    }

    private void MapSurface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var point = e.GetPosition(MapSurface);
        // Stores the click as a fraction of the surface size, so a click at 400 on an 800-wide map
        // gives 0.5 and markers survive resizing.
        _markers.Add(MapMarker.Create(CurrentMap, (MarkerCategory)CategoryPicker.SelectedItem,
            point.X / MapSurface.ActualWidth, point.Y / MapSurface.ActualHeight));
        // The whole list is rewritten after each addition.
        _repository.Save(_markers);
        Redraw();
    }

    private void OverlayButton_Click(object sender, RoutedEventArgs e)
    {
        // The button toggles. Closing here leaves the state reset to Overlay_Closed.
        if (_overlay is not null)
        {
            _overlay.Close();
            return;
        }
        _overlay = new OverlayWindow();
        // Bounds saved from the previous session are applied only if they could be read.
        if (LoadBounds() is { } bounds) _overlay.ApplyBounds(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
        _overlay.SetMap(CurrentMap, CurrentMarkers, CurrentLocations);
        _overlay.Closed += Overlay_Closed;
        _overlay.Show();
        OverlayButton.Content = "Close overlay";
        InteractionButton.IsEnabled = true;
    }

    private void Overlay_Closed(object? sender, EventArgs e)
    {
        // The null-forgiving use is sound because the handler is attached only after _overlay is
        // assigned.
        var bounds = new OverlayBounds(_overlay!.Left, _overlay.Top, _overlay.Width, _overlay.Height);
        Directory.CreateDirectory(Path.GetDirectoryName(BoundsPath)!);
        File.WriteAllText(BoundsPath, JsonSerializer.Serialize(bounds));
        _overlay = null;
        OverlayButton.Content = "Show overlay";
        InteractionButton.Content = "Click-through";
        InteractionButton.IsEnabled = false;
    }

    /// <summary>
    /// Enabled only while an overlay is open, so _overlay is set here.
    /// </summary>
    private void InteractionButton_Click(object sender, RoutedEventArgs e)
        => InteractionButton.Content = _overlay!.ToggleInteraction() ? "Editable" : "Click-through";

    /// <summary>
    /// Returns null when the file is absent, unreadable or not valid JSON, so the overlay then
    /// keeps its default placement.
    /// </summary>
    private static OverlayBounds? LoadBounds()
    {
        try
        {
            return JsonSerializer.Deserialize<OverlayBounds>(File.ReadAllText(BoundsPath));
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private sealed record OverlayBounds(double Left, double Top, double Width, double Height);
}
