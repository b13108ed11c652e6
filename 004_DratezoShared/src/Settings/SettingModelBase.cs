/*
 * Abstract base for point-setting models tied to a Revit document. It reads the document's length
 * display unit once at construction, validates the point size, and leaves the other settings and
 * saving them to subclasses.
 */
using System;
using Autodesk.Revit.DB;
using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.Settings;

public abstract class SettingModelBase : DataErrorInfoObject
{
    private double pointSize;

    protected SettingModelBase(Document document)
    {
        Document = document;
        UnitType = Document.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
    }

    protected Document Document { get; }

    public double PointSize
    {
        get => pointSize;
        // A value of zero or less is first recorded as a model error and then thrown, so the
        // stored size stays unchanged. A positive value is stored and clears that error.
        set
        {
            if (value <= 0)
            {
                AddModelError(nameof(PointSize), Resources.PointSizeOutOfRange);
                throw new ArgumentOutOfRangeException(Resources.PointSizeOutOfRange);
            }

            pointSize = value;
            RemoveModelError(nameof(PointSize));
        }
    }

    public ForgeTypeId UnitType { get; private set; }

    public abstract string Description { get; set; }

    public abstract PointGroup Group { get; set; }

    public abstract string Prefix { get; set; }

    public abstract double Rotation { get; set; }

    public abstract Symbol Symbol { get; set; }

    public abstract void Save();
}
