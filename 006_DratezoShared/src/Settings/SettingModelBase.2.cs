namespace Dratezo.Shared.Settings
{
    using System;
    using Autodesk.Revit.DB;
    using Dratezo.Shared.MVVM;
    using Dratezo.Shared.Points;
    using Dratezo.Shared.Properties;

    /// <summary>
    /// Specifies a setting model.
    /// </summary>
    public abstract class SettingModelBase : DataErrorInfoObject
    {
        /// <summary>
        /// Stays 0 until set; the setter rejects 0, so the default can only be read, never assigned
        /// back.
        /// </summary>
        private double pointSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingModelBase"/> class.
        /// </summary>
        /// <param name="document">
        /// The document.
        /// </param>
        protected SettingModelBase(Document document)
        {
            this.Document = document;
            // Captured once at construction; a later change to the document's length units is not
            // picked up by this model.
            this.UnitType = this.Document.GetUnits().GetFormatOptions(Autodesk.Revit.DB.UnitType.UT_Length).DisplayUnits;
        }

        /// <summary>
        /// Gets or sets the size of the points.
        /// </summary>
        public double PointSize
        {
            get
            {
                return this.pointSize;
            }

            set
            {
                // Zero and negative values are rejected; the error is recorded for IDataErrorInfo
                // before the throw, so the UI still shows it.
                if (value <= 0)
                {
                    this.AddModelError("PointSize", Resources.PointSizeOutOfRange);
                    throw new ArgumentOutOfRangeException(Resources.PointSizeOutOfRange);
                }

                this.pointSize = value;
                // Clears the error left by an earlier rejected value.
                this.RemoveModelError("PointSize");
            }
        }

        /// <summary>
        /// Gets the unit type of the document.
        /// </summary>
        public DisplayUnitType UnitType { get; private set; }

        /// <summary>
        /// Gets the document.
        /// </summary>
        protected Document Document { get; private set; }

        /// <summary>
        /// Gets or sets the suffix that goes in front of the start ID to identify
        /// points of a certain setting. Each starting ID with the same suffix
        /// identifies the same setting group.
        /// </summary>
        public abstract string Prefix { get; set; }

        /// <summary>
        /// Gets or sets the point group this setting applies to.
        /// </summary>
        public abstract PointGroup Group { get; set; }

        /// <summary>
        /// Gets or sets the symbol of this setting.
        /// </summary>
        public abstract Symbol Symbol { get; set; }

        /// <summary>
        /// Gets or sets the new rotation of the point.
        /// </summary>
        public abstract double Rotation { get; set; }

        /// <summary>
        /// Gets or sets the new description for points on this setting.
        /// </summary>
        public abstract string Description { get; set; }

        /// <summary>
        /// Saves the changes.
        /// </summary>
        public abstract void Save();
    }
}
