/*
 * Backs the segmentation options panel: a radio-button group picks the SegmentationMode, and the
 * distance, segment-count and vertical-line inputs are shown or collapsed to match.
 * SegmentationMode is the only notifying source; the four Check* flags and the three Show*
 * visibilities derive from it and are re-announced whenever it changes. The numeric inputs and the
 * vertical-line flag are plain properties that raise no change events.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry;

public class SegmentationControlViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Read through UnitKindString, which formats it with GetShortHand on each access.
    /// </summary>
    public required UnitKind UnitKind { get; set; }
    public string UnitKindString => UnitKind.GetShortHand();
    private SegmentationMode _segmentationMode;

    public SegmentationMode SegmentationMode
    {
        get => _segmentationMode;
        set
        {
            // Equal assignments return early, so none of the dependent notifications fire for
            // them.
            if (value == _segmentationMode) return;
            _segmentationMode = value;
            OnPropertyChanged(nameof(SegmentationMode));
            OnPropertyChanged(nameof(ShowMaxDistance));
            OnPropertyChanged(nameof(ShowNumberOfArcSegments));
            OnPropertyChanged(nameof(CheckSegmentationModeByMaxLength));
            OnPropertyChanged(nameof(CheckSegmentationModeByAmount));
            OnPropertyChanged(nameof(CheckSegmentationModeNone));
            OnPropertyChanged(nameof(CheckSegmentationModeByBoth));
            OnPropertyChanged(nameof(ShowSegmentVerticalLines));
        }
    }

    /// <summary>
    /// The setter acts only on true, so the radio button being unchecked in a group leaves the mode
    /// set by the newly checked one.
    /// </summary>
    public bool CheckSegmentationModeNone
    {
        get => SegmentationMode == AutoGeometry.SegmentationMode.None;
        set
        {
            if (value)
                SegmentationMode = AutoGeometry.SegmentationMode.None;
        }
    }

    public bool CheckSegmentationModeByMaxLength
    {
        get => SegmentationMode == AutoGeometry.SegmentationMode.ByMaxLength;
        set
        {
            if (value)
                SegmentationMode = AutoGeometry.SegmentationMode.ByMaxLength;
        }
    }

    public bool CheckSegmentationModeByAmount
    {
        get => SegmentationMode == AutoGeometry.SegmentationMode.ByAmount;
        set
        {
            if (value)
                SegmentationMode = AutoGeometry.SegmentationMode.ByAmount;
        }
    }

    public bool CheckSegmentationModeByBoth
    {
        get => SegmentationMode == AutoGeometry.SegmentationMode.BothByAmountAndMaxLength;
        set
        {
            if (value)
                SegmentationMode = AutoGeometry.SegmentationMode.BothByAmountAndMaxLength;
        }
    }

    public double MaxDistance { get; set; }
    public int AmountOfSegments { get; set; }
    /// <summary>
    /// Visible for ByMaxLength and BothByAmountAndMaxLength, the modes that use a maximum length;
    /// the segment count below shows for ByAmount and the combined mode.
    /// </summary>
    public Visibility ShowMaxDistance => SegmentationMode is SegmentationMode.ByMaxLength or SegmentationMode.BothByAmountAndMaxLength ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ShowNumberOfArcSegments => SegmentationMode is SegmentationMode.ByAmount or SegmentationMode.BothByAmountAndMaxLength ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Hidden only for None, where nothing is segmented, so the vertical-line choice has no effect.
    /// </summary>
    public Visibility ShowSegmentVerticalLines => SegmentationMode is SegmentationMode.None ? Visibility.Collapsed : Visibility.Visible;

    public bool SegmentVerticalLines { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
