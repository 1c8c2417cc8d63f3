/*
 * Shows a map image with curated locations and markers drawn on top, and switches between
 * click-through and editable modes. SetMap stores the data and redraws it, and each resize redraws
 * it again. The window starts out click-through: the native handle is captured on
 * SourceInitialized, and the Win32 extended-style flags are applied then. ToggleInteraction flips
 * the mode later. Dragging by the top bar works only in editable mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using PalOverlay.Core;

namespace PalOverlay.App;

public partial class OverlayWindow : Window
{
    /// <summary>
    /// Index of the extended window style. The two flags make mouse input pass to the windows
    /// beneath and stop clicks from activating this window.
    /// </summary>
    private const int GwlExStyle = -20;
    private const long WsExTransparent = 0x00000020;
    private const long WsExNoActivate = 0x08000000;

    private bool _interactive;
    private List<MapMarker> _markers = [];
    private List<CuratedLocation> _locations = [];
    /// <summary>
    /// Stays zero until SourceInitialized, so calls to ApplyInteractionMode before then change
    /// nothing.
    /// </summary>
    private IntPtr _handle;

    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtrW")]
    private static extern IntPtr GetWindowLongPtr(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

    public OverlayWindow()
    {
        InitializeComponent();
        // The native handle does not exist yet in the constructor, so the style is applied once
        // the source is initialized.
        SourceInitialized += (_, _) =>
        {
            _handle = new WindowInteropHelper(this).Handle;
            ApplyInteractionMode();
        };
        // Marker positions are fractions of the surface size, so every resize has to place them
        // again.
        SizeChanged += (_, _) => RenderMarkers();
        // Places the window 28 units inside the top-right corner of the work area, using the width
        // set in XAML.
        Left = SystemParameters.WorkArea.Right - Width - 28;
        Top = SystemParameters.WorkArea.Top + 28;
    }

    public void SetMap(MapKind map, IEnumerable<MapMarker> markers, IEnumerable<CuratedLocation> locations)
    {
        _markers = markers.ToList();
        _locations = locations.ToList();
        OverlayTitle.Text = map == MapKind.Palpagos ? "Palpagos Islands" : "World Tree";
        OverlayMapImage.Source = MainWindow.LoadMapBitmap(map);
        RenderMarkers();
    }

    public void ApplyBounds(double? left, double? top, double width, double height)
    {
        Width = Math.Max(MinWidth, width);
        Height = Math.Max(MinHeight, height);
        // A saved position is used only if enough of the window stays on screen. With the virtual
        // screen starting at 0, left -50 passes (30 ≥ 0) but -100 fails, and the default placement
        // is kept.
        if (left is not null && top is not null &&
            left + 80 >= SystemParameters.VirtualScreenLeft &&
            top + 50 >= SystemParameters.VirtualScreenTop &&
            left <= SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - 40 &&
            top <= SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - 30)
        {
            Left = left.Value;
            Top = top.Value;
        }
    }

    public bool ToggleInteraction()
    {
        _interactive = !_interactive;
        ApplyInteractionMode();
        return _interactive;
    }

    private void ApplyInteractionMode()
    {
        if (_handle == IntPtr.Zero) return;
        // Reads the current flags and then adds or clears only these two, so other extended styles
        // are kept.
        var extendedStyle = GetWindowLongPtr(_handle, GwlExStyle).ToInt64();
        extendedStyle = _interactive
            ? extendedStyle & ~(WsExTransparent | WsExNoActivate)
            : extendedStyle | WsExTransparent | WsExNoActivate;
        SetWindowLongPtr(_handle, GwlExStyle, new IntPtr(extendedStyle));
        InteractionStatus.Text = _interactive
            ? "Editable · drag the top bar or resize the corner"
            : "Click-through · game input passes underneath";
        DragBar.IsHitTestVisible = _interactive;
    }

    private void RenderMarkers()
    {
        OverlayMarkerCanvas.Children.Clear();
        var width = OverlayMapSurface.ActualWidth;
        var height = OverlayMapSurface.ActualHeight;
        // Before layout the size is 0, so the canvas stays empty until SizeChanged calls this
        // again.
        if (width <= 0 || height <= 0) return;
        foreach (var location in _locations)
        {
            var size = location.Layer is "combat-pals" or "worker-pals" or "oil-rig-prizes" ? 10.0 : 6.0;
            var element = MainWindow.CreateCuratedVisual(location, size);
            element.IsHitTestVisible = false;
            // X and Y are fractions from 0 to 1, and half the size is subtracted to centre the
            // visual. For example, X 0.5 on a width of 400 with size 6 gives 197.
            Canvas.SetLeft(element, location.X * width - size / 2);
            Canvas.SetTop(element, location.Y * height - size / 2);
            OverlayMarkerCanvas.Children.Add(element);
        }
        foreach (var marker in _markers)
        {
            var element = MainWindow.CreateMarkerVisual(marker, 13);
            // 6.5 is half of the 13-unit marker size, so the marker is centred on its point.
            Canvas.SetLeft(element, marker.X * width - 6.5);
            Canvas.SetTop(element, marker.Y * height - 6.5);
            OverlayMarkerCanvas.Children.Add(element);
        }
    }

    private void DragBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove needs the left button held down, and it runs only in editable mode.
        if (_interactive && e.LeftButton == MouseButtonState.Pressed) DragMove();
    }
}
