/*
 * View models for the pages of a point-extraction wizard: choosing marker groups, entering a start
 * number, picking a geometry preset and tuning center-line or center-point options, plus a
 * selectable elevation item. Each page wraps a model through PageViewModelBase and turns text or
 * checkbox input into model writes, raising OnPropertyChanged for every property the write can
 * affect. Text setters parse the input, record or clear a model error under the property's name,
 * and rethrow on failure. Every geometry page's UpdateUndoStepSource writes its own full preset of
 * IGeometryOptions flags before passing the points to the base.
 */
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.Shared;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace Dratezo.McNext.RevitPlugin.ViewModels
{

  /// <summary>
  /// Lets the user tick which marker groups of the model to apply; its collection is created only
  /// in UpdateUndoStepSource, so members that read it depend on that call having run first.
  /// </summary>
  public class MarkerGroupSelectionViewModel : PageViewModelBase<IMarkerGroup>
  {

    public MarkerGroupSelectionViewModel( IMarkerGroup model )
      : base( model )
    {
      // The command passes only ticked groups, sorted by Description, and can run only while at
      // least one group is ticked.
      DoSelection = new DelegateCommand( commandData =>
      {
        Model.ApplySelection(
          selectedMarkerGroups
          .Where( s => s.Selected )
          .OrderBy( s => s.Description )
          .Select( s => s.Model ) );
      }, commandData => selectedMarkerGroups.Any( x => x.Selected ) );
    }

    /// <summary>
    /// Reads the command's own CanExecute, so the wizard's Next button follows the same "at least
    /// one ticked" rule.
    /// </summary>
    public bool AllowNext =>
      DoSelection.CanExecute( this );

    public bool AllSelected
    {
      // On an empty collection All returns true, so with no marker groups this reports everything
      // as selected.
      get => selectedMarkerGroups.All( x => x.Selected );
      set
      {
        // Each Selected write fires that item's handler, which already raises both notifications;
        // the two raises below repeat them once after the loop.
        foreach( var markerGroup in selectedMarkerGroups )
        {
          markerGroup.Selected = value;
        }
        OnPropertyChanged( nameof( SelectedMarkerGroupCount ) );
        OnPropertyChanged( nameof( AllSelected ) );
      }
    }

    public ICommand DoSelection { get; }

    public int SelectedMarkerGroupCount =>
      selectedMarkerGroups.Count( x => x.Selected );

    public ObservableCollection<SelectedItemViewModel<Markers.MarkerGroup>> SelectedMarkerGroups => selectedMarkerGroups;

    private ObservableCollection<SelectedItemViewModel<Markers.MarkerGroup>> selectedMarkerGroups;

    /// <summary>
    /// Rebuilds the whole list of groups from the model each time it runs, with every group ticked.
    /// </summary>
    public override void UpdateUndoStepSource( IEnumerable<Point> points )
    {
      // The base receives the points before the list is rebuilt.
      base.UpdateUndoStepSource( points );

      // The old items get ResetSubscriptions called before the collection that holds them is
      // replaced.
      if( selectedMarkerGroups != null )
        foreach( var selectedMarkerGroup in selectedMarkerGroups )
          selectedMarkerGroup.ResetSubscriptions();

      // The list is sorted by symbol name, and each item shows that name as its text.
      selectedMarkerGroups = new ObservableCollection<SelectedItemViewModel<Markers.MarkerGroup>>();
      var markerGroups = Model.MarkerGroups
        .OrderBy( x => x.Symbol.Name )
        .Select( x => new SelectedItemViewModel<Markers.MarkerGroup>( x, y => y.Symbol.Name ) );
      foreach( var selectedMarkerGroup in markerGroups )
      {
        // Selected is set before the handler is attached, so building the list raises no per-item
        // notifications.
        selectedMarkerGroup.Selected = true;
        // Any property change on an item refreshes the count and the "all selected" state.
        selectedMarkerGroup.PropertyChanged += ( c, d ) =>
        {
          OnPropertyChanged( nameof( SelectedMarkerGroupCount ) );
          OnPropertyChanged( nameof( AllSelected ) );
        };
        selectedMarkerGroups.Add( selectedMarkerGroup );
      }
      // The collection is a new instance, so the binding is told to pick up the new reference as
      // well as the new count.
      OnPropertyChanged( nameof( SelectedMarkerGroups ) );
      OnPropertyChanged( nameof( SelectedMarkerGroupCount ) );
    }
  }

  /// <summary>
  /// Edits the model's start number as text in the current UI culture.
  /// </summary>
  public class StartNumberViewModel : PageViewModelBase<IWizardModel>
  {

    public StartNumberViewModel( IWizardModel model )
      : base( model )
    { }

    /// <summary>
    /// Next is allowed only while Error is empty, so a failed parse in StartNumber blocks the page
    /// until valid text clears the error.
    /// </summary>
    public bool AllowNext => string.IsNullOrEmpty( Error );

    public string StartNumber
    {
      get => Model.StartNumber.ToString( CultureInfo.CurrentUICulture );
      set
      {
        try
        {
          // If parsing fails, the model keeps its old value because the assignment never runs. For
          // example, "abc" gives a FormatException and the StartIdFormat error, while
          // "99999999999" overflows int and is rethrown as an ArgumentOutOfRangeException with
          // StartIdOutOfRange.
          Model.StartNumber = int.Parse( value, CultureInfo.CurrentUICulture );
          RemoveModelError( nameof( StartNumber ) );
          OnPropertyChanged( nameof( StartNumber ) );
        }
        catch( ArgumentNullException e )
        {
          AddModelError( nameof( StartNumber ), Shared.Properties.Resources.StartIdNull );
          throw new ArgumentNullException( Shared.Properties.Resources.StartIdNull, e );

        }
        catch( FormatException e )
        {
          AddModelError( nameof( StartNumber ), Shared.Properties.Resources.StartIdFormat );
          throw new FormatException( Shared.Properties.Resources.StartIdFormat, e );

        }
        catch( OverflowException e )
        {
          AddModelError( nameof( StartNumber ), Shared.Properties.Resources.StartIdOutOfRange );
          throw new ArgumentOutOfRangeException( Shared.Properties.Resources.StartIdOutOfRange, e );

        }
      }
    }
  }

  /// <summary>
  /// Center-line page: chooses which curve kinds and center-line directions to sample, and how
  /// densely, by segment count or by distance along the curve.
  /// </summary>
  public class GeometryCenterLinesViewModel : PageViewModelBase<IGeometryOptions>
  {
    private readonly Autodesk.Revit.DB.ForgeTypeId units;

    public GeometryCenterLinesViewModel( IGeometryOptions model, UnitKind units )
      : base( model )
    {
      this.units = ( Autodesk.Revit.DB.ForgeTypeId )units;
      ExtractPointsCommand = new DelegateCommand(
        x => model.ExtractPoints(),
        x =>
        {
          // The model must implement IDataErrorInfo or this cast throws; extraction is enabled
          // only while neither DistanceOnCurve nor Segments has an error.
          var error = ( IDataErrorInfo )model;
          return string.IsNullOrEmpty( error[nameof( model.DistanceOnCurve )] )
            && string.IsNullOrEmpty( error[nameof( model.Segments )] );
        } );
    }

    public bool AllowNext => ExtractPointsCommand.CanExecute( this );

    public bool Arcs
    {
      // One checkbox drives two model flags. It shows ticked only when both Arcs and Ellipses are
      // set, so Arcs=true with Ellipses=false displays as unticked, and ticking it sets both.
      get => Model.Arcs && Model.Ellipses;
      set
      {
        Model.Arcs = value;
        Model.Ellipses = value;
        OnPropertyChanged( nameof( Arcs ) );
      }
    }

    public string DistanceOnCurve
    {
      // Shown and parsed in CurrentCulture, so the decimal separator follows the user's regional
      // settings.
      get => Model.DistanceOnCurve.ToString( CultureInfo.CurrentCulture );
      set
      {
        try
        {
          Model.DistanceOnCurve = double.Parse( value, CultureInfo.CurrentCulture );
          RemoveModelError( nameof( DistanceOnCurve ) );
          OnPropertyChanged( nameof( DistanceOnCurve ) );
        }
        catch( ArgumentNullException e )
        {
          AddModelError( nameof( DistanceOnCurve ), Properties.Resources.DistanceOnCurveNull );
          throw new ArgumentNullException( Properties.Resources.DistanceOnCurveNull, e );

        }
        catch( FormatException e )
        {
          AddModelError( nameof( DistanceOnCurve ), Properties.Resources.DistanceOnCurveFormat );
          throw new FormatException( Properties.Resources.DistanceOnCurveFormat, e );

        }
        catch( OverflowException e )
        {
          AddModelError( nameof( DistanceOnCurve ), Properties.Resources.DistanceOnCurveOutOfRange );
          throw new ArgumentOutOfRangeException( Properties.Resources.DistanceOnCurveOutOfRange, e );

        }
      }
    }

    public ICommand ExtractPointsCommand { get; }

    public bool Lines
    {
      get => Model.Lines;
      set
      {
        Model.Lines = value;
        OnPropertyChanged( nameof( Lines ) );
      }
    }

    /// <summary>
    /// True for Other or All. Together with VerticalCenterLines, this maps two checkboxes onto a
    /// single CenterLineOptions value.
    /// </summary>
    public bool OtherCenterLines
    {
      get => Model.CenterLineOptions == Models.CenterLineOptions.Other || Model.CenterLineOptions == Models.CenterLineOptions.All;
      set
      {
        // Unticking this option selects the other one, so both can never be off. For example, from
        // All, setting this false gives Vertical; from Other, setting it false also gives
        // Vertical.
        if( value && VerticalCenterLines )
          Model.CenterLineOptions = Models.CenterLineOptions.All;
        else if( value )
          Model.CenterLineOptions = Models.CenterLineOptions.Other;
        else
          Model.CenterLineOptions = Models.CenterLineOptions.Vertical;
        OnPropertyChanged( nameof( VerticalCenterLines ) );
        OnPropertyChanged( nameof( OtherCenterLines ) );
      }
    }

    public string Segments
    {
      get => Model.Segments.ToString( CultureInfo.CurrentCulture );
      set
      {
        try
        {
          // Parsed with CurrentUICulture, while the getter formats with CurrentCulture.
          Model.Segments = int.Parse( value, CultureInfo.CurrentUICulture );
          RemoveModelError( nameof( Segments ) );
          OnPropertyChanged( nameof( Segments ) );
        }
        catch( ArgumentNullException e )
        {
          AddModelError( nameof( Segments ), Properties.Resources.SegmentsNull );
          throw new ArgumentNullException( Properties.Resources.SegmentsNull, e );

        }
        catch( FormatException e )
        {
          AddModelError( nameof( Segments ), Properties.Resources.SegmentsFormat );
          throw new FormatException( Properties.Resources.SegmentsFormat, e );

        }
        catch( OverflowException e )
        {
          AddModelError( nameof( Segments ), Properties.Resources.SegmentsOutOfRange );
          throw new ArgumentOutOfRangeException( Properties.Resources.SegmentsOutOfRange, e );

        }
      }
    }

    public bool Splines
    {
      // Shows ticked only when both spline kinds are on, and writes both together, as Arcs does.
      get => Model.NurbSplines && Model.HermiteSplines;
      set
      {
        Model.NurbSplines = value;
        Model.HermiteSplines = value;
        OnPropertyChanged( nameof( Splines ) );
      }
    }

    public bool UseMinimumDistanceOnCurve
    {
      get => Model.UseMinimumDistanceOnCurve;
      set
      {
        Model.UseMinimumDistanceOnCurve = value;
        OnPropertyChanged( nameof( UseMinimumDistanceOnCurve ) );
      }
    }

    public bool UseSegments
    {
      get => Model.UseSegments;
      set
      {
        Model.UseSegments = value;
        OnPropertyChanged( nameof( UseSegments ) );
      }
    }

    public bool VerticalCenterLines
    {
      get => Model.CenterLineOptions == Models.CenterLineOptions.Vertical || Model.CenterLineOptions == Models.CenterLineOptions.All;
      set
      {
        // Mirrors OtherCenterLines: ticking this with Other already on gives All, and unticking it
        // falls back to Other.
        if( value && OtherCenterLines )
          Model.CenterLineOptions = Models.CenterLineOptions.All;
        else if( value )
          Model.CenterLineOptions = Models.CenterLineOptions.Vertical;
        else
          Model.CenterLineOptions = Models.CenterLineOptions.Other;
        OnPropertyChanged( nameof( VerticalCenterLines ) );
        OnPropertyChanged( nameof( OtherCenterLines ) );
      }
    }

    /// <summary>
    /// Preset for center lines: center lines on, every curve kind on, midpoints off, 12 segments,
    /// and the distance set by unit.
    /// </summary>
    public override void UpdateUndoStepSource( IEnumerable<Point> points )
    {
      Model.CenterPoints = false;
      Model.CenterLines = true;
      Model.MidpointsArcs = false;
      Model.MidpointsEllipses = false;
      Model.MidpointsFaces = false;
      Model.UseSegments = true;
      Model.Segments = 12;
      Model.UseMinimumDistanceOnCurve = true;
      // The default distance is 1000 for millimeters, 100 for centimeters and 1 for any other
      // unit.
      if( units == UnitKind.Millimeters )
        Model.DistanceOnCurve = 1000;
      else if( units == UnitKind.Centimeters )
        Model.DistanceOnCurve = 100;
      else
        Model.DistanceOnCurve = 1;
      Model.Lines = true;
      Model.Arcs = true;
      Model.Ellipses = true;
      Model.NurbSplines = true;
      Model.HermiteSplines = true;
      Model.Elements = true;
      Model.Instances = true;
      Model.Meshes = false;
      Model.DoPoints = false;
      Model.Polylines = false;
      Model.Profiles = false;
      Model.Solids = false;
      Model.FaceOptions = Models.FaceOptions.All;
      Model.CenterLineOptions = Models.CenterLineOptions.All;
      // The base is called only after every flag is written, so it sees the finished preset.
      base.UpdateUndoStepSource( points );
    }

  }

  /// <summary>
  /// Center-point page: picks the top face, the bottom face or both for face midpoints and runs
  /// extraction with no validity check.
  /// </summary>
  public class GeometryCenterPointsViewModel : PageViewModelBase<IGeometryOptions>
  {
    private readonly Autodesk.Revit.DB.ForgeTypeId units;

    public GeometryCenterPointsViewModel( IGeometryOptions model, UnitKind units )
      : base( model )
    {
      this.units = ( Autodesk.Revit.DB.ForgeTypeId )units;
      ExtractPointsCommand = new DelegateCommand(
        x => model.ExtractPoints() );
    }

    public bool BottomFace
    {
      get => Model.FaceOptions == Models.FaceOptions.BottomFace || Model.FaceOptions == Models.FaceOptions.All;
      set
      {
        // Works like the center-line toggles: ticking this with TopFace on gives All, and
        // unticking it leaves only TopFace, so one face always stays chosen.
        if( value && TopFace )
          Model.FaceOptions = Models.FaceOptions.All;
        else if( value )
          Model.FaceOptions = Models.FaceOptions.BottomFace;
        else
          Model.FaceOptions = Models.FaceOptions.TopFace;
        OnPropertyChanged( nameof( TopFace ) );
        OnPropertyChanged( nameof( BottomFace ) );
      }
    }

    public ICommand ExtractPointsCommand { get; private set; }

    public bool TopFace
    {
      get => Model.FaceOptions == Models.FaceOptions.TopFace || Model.FaceOptions == Models.FaceOptions.All;
      set
      {
        if( value && BottomFace )
          Model.FaceOptions = Models.FaceOptions.All;
        else if( value )
          Model.FaceOptions = Models.FaceOptions.TopFace;
        else
          Model.FaceOptions = Models.FaceOptions.BottomFace;
        OnPropertyChanged( nameof( TopFace ) );
        OnPropertyChanged( nameof( BottomFace ) );
      }
    }

    /// <summary>
    /// Preset for midpoints: midpoints of arcs, ellipses and faces on, all curve kinds off, and
    /// meshes, points, polylines, profiles and solids on. UseSegments is off, but Segments is still
    /// set to 12.
    /// </summary>
    public override void UpdateUndoStepSource( IEnumerable<Point> points )
    {
      Model.CenterPoints = false;
      Model.CenterLines = false;
      Model.MidpointsArcs = true;
      Model.MidpointsEllipses = true;
      Model.MidpointsFaces = true;
      Model.UseSegments = false;
      Model.Segments = 12;
      Model.UseMinimumDistanceOnCurve = true;
      if( units == UnitKind.Millimeters )
        Model.DistanceOnCurve = 1000;
      else if( units == UnitKind.Centimeters )
        Model.DistanceOnCurve = 100;
      else
        Model.DistanceOnCurve = 1;
      Model.Lines = false;
      Model.Arcs = false;
      Model.Ellipses = false;
      Model.NurbSplines = false;
      Model.HermiteSplines = false;
      Model.Elements = true;
      Model.Instances = true;
      Model.Meshes = true;
      Model.DoPoints = true;
      Model.Polylines = true;
      Model.Profiles = true;
      Model.Solids = true;
      Model.FaceOptions = Models.FaceOptions.All;
      Model.CenterLineOptions = Models.CenterLineOptions.All;
      base.UpdateUndoStepSource( points );
    }
  }

  /// <summary>
  /// Wraps one elevation value as a selectable row whose text uses the current culture.
  /// </summary>
  public class ElevationViewModel : ViewModelBase<double>
  {
    /// <summary>
    /// New rows start selected.
    /// </summary>
    private bool selected = true;

    public ElevationViewModel( double elevation )
    {
      Model = elevation;
    }

    public string Elevation => Model.ToString( CultureInfo.CurrentCulture );

    public bool Selected
    {
      get => selected;
      set
      {
        selected = value;
        OnPropertyChanged( nameof( Selected ) );
        // Changing the selection clears any error recorded under Selected.
        RemoveModelError( nameof( Selected ) );
      }
    }

  }

  /// <summary>
  /// First geometry page: one of five mutually exclusive presets is held in a single choice field
  /// and exposed as radio-style booleans.
  /// </summary>
  public class GeometryChoiceViewModel : PageViewModelBase<IGeometryOptions>
  {
    private readonly Autodesk.Revit.DB.ForgeTypeId units;
    /// <summary>
    /// Holds the selected preset, which starts at the enum's default value.
    /// </summary>
    private GeometryChoice choice;

    public GeometryChoiceViewModel( IGeometryOptions model, UnitKind units )
      : base( model )
    {
      this.units = ( Autodesk.Revit.DB.ForgeTypeId )units;
      ExtractPointsCommand = new DelegateCommand(
        x => model.ExtractPoints() );
    }

    public bool Advanced
    {
      get => choice == GeometryChoice.Advanced;
      set
      {
        // A false write leaves choice unchanged but still raises all five notifications, so every
        // bound control rereads the single real state.
        if( value )
          choice = GeometryChoice.Advanced;
        OnPropertyChanged( nameof( VertexPoints ) );
        OnPropertyChanged( nameof( CenterPoints ) );
        OnPropertyChanged( nameof( CenterLines ) );
        OnPropertyChanged( nameof( Origin ) );
        OnPropertyChanged( nameof( Advanced ) );
      }
    }

    public bool CenterLines
    {
      get => choice == GeometryChoice.CenterLines;
      set
      {
        if( value )
          choice = GeometryChoice.CenterLines;
        OnPropertyChanged( nameof( VertexPoints ) );
        OnPropertyChanged( nameof( CenterPoints ) );
        OnPropertyChanged( nameof( CenterLines ) );
        OnPropertyChanged( nameof( Origin ) );
        OnPropertyChanged( nameof( Advanced ) );
      }
    }

    public bool CenterPoints
    {
      get => choice == GeometryChoice.CenterPoints;
      set
      {
        if( value )
          choice = GeometryChoice.CenterPoints;
        OnPropertyChanged( nameof( VertexPoints ) );
        OnPropertyChanged( nameof( CenterPoints ) );
        OnPropertyChanged( nameof( CenterLines ) );
        OnPropertyChanged( nameof( Origin ) );
        OnPropertyChanged( nameof( Advanced ) );
      }
    }

    /// <summary>
    /// Sets the field directly and raises no notifications, so bound radio properties stay
    /// unchanged until something else raises them.
    /// </summary>
    public GeometryChoice Choice
    {
      get => choice;
      set
      {
        choice = value;
      }
    }

    public ICommand ExtractPointsCommand { get; private set; }

    public bool Origin
    {
      get => choice == GeometryChoice.Origin;
      set
      {
        if( value )
          choice = GeometryChoice.Origin;
        OnPropertyChanged( nameof( VertexPoints ) );
        OnPropertyChanged( nameof( CenterPoints ) );
        OnPropertyChanged( nameof( CenterLines ) );
        OnPropertyChanged( nameof( Origin ) );
        OnPropertyChanged( nameof( Advanced ) );
      }
    }

    public bool VertexPoints
    {
      get => choice == GeometryChoice.VertexPoints;
      set
      {
        if( value )
          choice = GeometryChoice.VertexPoints;
        OnPropertyChanged( nameof( VertexPoints ) );
        OnPropertyChanged( nameof( CenterPoints ) );
        OnPropertyChanged( nameof( CenterLines ) );
        OnPropertyChanged( nameof( Origin ) );
        OnPropertyChanged( nameof( Advanced ) );
      }
    }

    /// <summary>
    /// Preset for center points: center points on, and every curve, element and solid source off.
    /// </summary>
    public override void UpdateUndoStepSource( IEnumerable<Point> points )
    {
      Model.CenterPoints = true;
      Model.CenterLines = false;
      Model.MidpointsArcs = false;
      Model.MidpointsEllipses = false;
      Model.MidpointsFaces = false;
      Model.UseSegments = false;
      Model.Segments = 12;
      Model.UseMinimumDistanceOnCurve = false;
      // Adds inch cases to the other presets' unit table. For example, Inches or FractionalInches
      // gives 12, millimeters 1000, centimeters 100, and anything else 1.
      if( units == UnitKind.Millimeters )
        Model.DistanceOnCurve = 1000;
      else if( units == UnitKind.Centimeters )
        Model.DistanceOnCurve = 100;
      else if( units == UnitKind.FractionalInches )
        Model.DistanceOnCurve = 12;
      else if( units == UnitKind.Inches )
        Model.DistanceOnCurve = 12;
      else
        Model.DistanceOnCurve = 1;
      Model.Lines = false;
      Model.Arcs = false;
      Model.Ellipses = false;
      Model.NurbSplines = false;
      Model.HermiteSplines = false;
      Model.Elements = false;
      Model.Instances = false;
      Model.Meshes = false;
      Model.DoPoints = false;
      Model.Polylines = false;
      Model.Profiles = false;
      Model.Solids = false;
      Model.FaceOptions = Models.FaceOptions.All;
      Model.CenterLineOptions = Models.CenterLineOptions.All;
      // As on the other pages, the base runs after the preset is complete.
      base.UpdateUndoStepSource( points );
    }

  }

}
