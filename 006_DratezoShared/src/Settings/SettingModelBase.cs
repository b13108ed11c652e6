/*
 * Holds the point settings that every settings model shares and checks that the point size is
 * valid. The length unit is read from the document's length format options once, at construction.
 * Subclasses supply the other settings and persist them through Save.
 */
using System;

using Autodesk.Revit.DB;

using Dratezo.Shared.MVVM;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.Settings
{
    public abstract class SettingModelBase : DataErrorInfoObject
    {
        private double pointSize;

        protected SettingModelBase(Document document)
        {
            Document = document;
            // UnitType has a private setter and is set only here, so later unit changes in the
            // document do not show up in it.
            UnitType = Document.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
        }

        public double PointSize
        {
            get => pointSize;
            set
            {
                // Zero and negative sizes are rejected. The error is recorded for the binding
                // layer before the throw, and the stored size stays unchanged.
                if (value <= 0)
                {
                    AddModelError("PointSize", Resources.PointSizeOutOfRange);

                    throw new ArgumentOutOfRangeException(Resources.PointSizeOutOfRange);
                }
                pointSize = value;
                RemoveModelError("PointSize");
            }
        }

        public ForgeTypeId UnitType { get; private set; }
        protected Document Document { get; }

        public abstract string Description { get; set; }
        public abstract PointGroup Group { get; set; }
        public abstract string Prefix { get; set; }
        public abstract double Rotation { get; set; }
        public abstract Symbol Symbol { get; set; }

        public abstract void Save();
    }
}
