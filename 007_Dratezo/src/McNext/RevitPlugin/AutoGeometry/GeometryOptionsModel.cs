/*
 * Holds the options chosen for automatic geometry insertion and exposes them to a WPF view through
 * change notification. A single Mode value drives the view: the four Use* booleans, their
 * Visibility counterparts and the page subtitle are all computed from it, so every Mode assignment
 * re-announces each of them. The face, centre-line and curve-type flags are plain auto properties
 * with no notification, and the segmentation settings live in a separate required view model.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Dratezo.McNext.RevitPlugin.Properties;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public class GeometryOptionsModel : INotifyPropertyChanged
{
    private GeometryMode _mode;

    public GeometryMode Mode
    {
        get => _mode;
        set
        {
            // SetField raises PropertyChanged for Mode only when the value differs, but the
            // derived notifications below run on every assignment, even an unchanged one.
            SetField(ref _mode, value);
            OnPropertyChanged(nameof(UseVertexPoints));
            OnPropertyChanged(nameof(UseCenterPoints));
            OnPropertyChanged(nameof(UseCenterLines));
            OnPropertyChanged(nameof(UseOrigin));
            OnPropertyChanged(nameof(UseVertexPointsVisibility));
            OnPropertyChanged(nameof(UseCenterPointsVisibility));
            OnPropertyChanged(nameof(UseCenterLinesVisibility));
            OnPropertyChanged(nameof(UseOriginVisibility));
            OnPropertyChanged(nameof(GeometryChoicePageSubTitle));
        }
    }

    /// <summary>
    /// Radio-button style binding: assigning true switches Mode to vertex points, while false
    /// reassigns the current Mode, so unchecking one option never leaves no mode selected.
    /// </summary>
    public bool UseVertexPoints
    {
        get => Mode == GeometryMode.VertexPoints;
        set => Mode = value ? GeometryMode.VertexPoints : Mode;
    }

    public bool UseCenterPoints
    {
        get => Mode == GeometryMode.CenterPoints;
        set => Mode = value ? GeometryMode.CenterPoints : Mode;
    }

    public bool UseCenterLines
    {
        get => Mode == GeometryMode.CenterLines;
        set => Mode = value ? GeometryMode.CenterLines : Mode;
    }

    public bool UseOrigin
    {
        get => Mode == GeometryMode.Origin;
        set => Mode = value ? GeometryMode.Origin : Mode;
    }

    public bool BottomFace { get; set; } = true;
    public bool TopFace { get; set; } = true;
    public bool VerticalCenterLines { get; set; } = true;
    public bool OtherCenterLines { get; set; } = true;
    /// <summary>
    /// Maps each mode to a resource string; a Mode outside the four named values, such as an
    /// undefined cast integer, throws.
    /// </summary>
    public string GeometryChoicePageSubTitle => Mode switch
    {
        GeometryMode.VertexPoints => Resources.GeometryVertexSegmentPointsLabel,
        GeometryMode.CenterPoints => Resources.GeometryCenterPointsLabel,
        GeometryMode.CenterLines => Resources.GeometrySelectPointsLabel,
        GeometryMode.Origin => Resources.GeometryOptionsPageSubTitle,
        _ => throw new ArgumentOutOfRangeException()
    };

    /// <summary>
    /// Visible only for the current mode and Collapsed otherwise, so at most one of these four
    /// panels shows at a time.
    /// </summary>
    public Visibility UseVertexPointsVisibility => UseVertexPoints ? Visibility.Visible : Visibility.Collapsed;
    public Visibility UseCenterPointsVisibility => UseCenterPoints ? Visibility.Visible : Visibility.Collapsed;
    public Visibility UseCenterLinesVisibility => UseCenterLines ? Visibility.Visible : Visibility.Collapsed;
    public Visibility UseOriginVisibility => UseOrigin ? Visibility.Visible : Visibility.Collapsed;
    public bool Lines { get; set; }
    public bool Arcs { get; set; }
    public bool Splines { get; set; }
    public required SegmentationControlViewModel Segmentation { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
