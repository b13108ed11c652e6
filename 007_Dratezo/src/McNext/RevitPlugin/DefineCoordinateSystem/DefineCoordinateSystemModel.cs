using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.Shared;

namespace Dratezo.McNext.RevitPlugin.DefineCoordinateSystem
{
    /// <summary>A binding model for <see cref="DefineCoordinateSystemDialog" /></summary>
    public class DefineCoordinateSystemModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until picked. HasPointA, HasPointB, both angles and AllowSubmit depend on that.
        /// </summary>
        private XYZ pointA;
        private XYZ pointB;
        private string newName = string.Empty;
        private double oldAx;
        private bool useNewCoordinateSystem;
        private double oldAy;
        private double oldAz;
        private double oldBx;
        private double oldBy;
        private double oldBz;
        private double newAx;
        private double newAy;
        private double newAz;
        private double newBx;
        private double newBy;

        /// <summary>Gets all existing project location names</summary>
        public required IReadOnlyList<string> ExistingNames { get; init; }

        /// <summary>Gets a value indicating whether a point A has been selected</summary>
        public bool HasPointA => this.pointA != null;

        /// <summary>Gets a value indicating whether a point B has been selected</summary>
        public bool HasPointB => this.pointB != null;

        /// <summary>Gets or sets the new name</summary>
        public string NewName
        {
            get
            {
                return this.newName;
            }

            set
            {
                // When the value is unchanged, SetField raises nothing, and the dependent
                // notifications below are skipped too.
                if (!this.SetField(ref this.newName, value))
                {
                    return;
                }

                // IsNameInUse and AllowSubmit read NewName, so they must be re-raised whenever it
                // changes.
                this.OnPropertyChanged(nameof(this.IsNameInUse));
                this.OnPropertyChanged(nameof(this.AllowSubmit));
            }
        }

        /// <summary>Gets or sets a value indicating whether we should use the new coordinate system after saving it</summary>
        public bool UseNewCoordinateSystem
        {
            get
            {
                return this.useNewCoordinateSystem;
            }

            set => this.SetField(ref this.useNewCoordinateSystem, value);
        }

        /// <summary>Gets or sets the picked 3D location of point A</summary>
        public XYZ PointA
        {
            get
            {
                return this.pointA;
            }

            set
            {
                if (!this.SetField(ref this.pointA, value))
                {
                    return;
                }

                // Picking a point takes the angles from 0 to calculated values and can change
                // AllowSubmit. HasPointA raises no notification of its own. The command builds a
                // new dialog after each pick, so the binding reads it fresh.
                this.OnAngleUpdated();
            }
        }

        /// <summary>Gets or sets the picked 3D location of point B</summary>
        public XYZ PointB
        {
            get
            {
                return this.pointB;
            }

            set
            {
                if (!this.SetField(ref this.pointB, value))
                {
                    return;
                }

                this.OnAngleUpdated();
            }
        }

        /// <summary>Gets or sets the old value for the X axis of point A</summary>
        public double OldAx
        {
            get
            {
                return this.oldAx;
            }

            set
            {
                if (!this.SetField(ref this.oldAx, value))
                {
                    return;
                }

                this.OnAngleUpdated();
            }
        }

        /// <summary>Gets or sets the old value for the Y axis of point A</summary>
        public double OldAy
        {
            get
            {
                return this.oldAy;
            }

            set
            {
                if (!this.SetField(ref this.oldAy, value))
                {
                    return;
                }

                this.OnAngleUpdated();
            }
        }

        /// <summary>Gets or sets the old value for the Z axis of point A</summary>
        public double OldAz
        {
            get
            {
                return this.oldAz;
            }

            // Heights feed neither angle, so only the property itself is raised.
            set => this.SetField(ref this.oldAz, value);
        }

        /// <summary>Gets or sets the old value for the X axis of point B</summary>
        public double OldBx
        {
            get
            {
                return this.oldBx;
            }

            set
            {
                if (!this.SetField(ref this.oldBx, value))
                {
                    return;
                }

                this.OnAngleUpdated();
            }
        }

        /// <summary>Gets or sets the old value for the Y axis of point B</summary>
        public double OldBy
        {
            get
            {
                return this.oldBy;
            }

            set
            {
                if (!this.SetField(ref this.oldBy, value))
                {
                    return;
                }

                // OldBy feeds only OldAngle, and AllowSubmit does not read old values, so only the
                // angle is re-raised.
                this.OnPropertyChanged(nameof(this.OldAngle));
            }
        }

        /// <summary>Gets or sets the old value for the Z axis of point B</summary>
        public double OldBz
        {
            get
            {
                return this.oldBz;
            }

            set => this.SetField(ref this.oldBz, value);
        }

        /// <summary>Gets or sets the new value for the X axis of point A</summary>
        public double NewAx
        {
            get
            {
                return this.newAx;
            }

            set
            {
                if (!this.SetField(ref this.newAx, value))
                {
                    return;
                }

                this.OnAngleUpdated();
            }
        }

        /// <summary>Gets or sets the new value for the Y axis of point A</summary>
        public double NewAy
        {
            get
            {
                return this.newAy;
            }

            set
            {
                if (!this.SetField(ref this.newAy, value))
                {
                    return;
                }

                this.OnAngleUpdated();
            }
        }

        /// <summary>Gets or sets the new value for the Z axis of point A</summary>
        public double NewAz
        {
            get
            {
                return this.newAz;
            }

            set => this.SetField(ref this.newAz, value);
        }

        /// <summary>Gets or sets the new value for the X axis of point B</summary>
        public double NewBx
        {
            get
            {
                return this.newBx;
            }

            set
            {
                if (!this.SetField(ref this.newBx, value))
                {
                    return;
                }

                this.OnAngleUpdated();
            }
        }

        /// <summary>Gets or sets the new value for the Y axis of point B</summary>
        public double NewBy
        {
            get
            {
                return this.newBy;
            }

            set
            {
                if (!this.SetField(ref this.newBy, value))
                {
                    return;
                }

                this.OnAngleUpdated();
            }
        }

        /// <summary>Gets the new angle between new point A and new point B</summary>
        public double NewAngle
        {
            get
            {
                // Stays 0 until both points are picked, whatever coordinates have been entered.
                if (this.PointA == null || this.PointB == null)
                {
                    return 0;
                }

                return ArgumentCalculator.CalculateArgument(this.NewAx, this.NewAy, this.NewBx, this.NewBy);
            }
        }

        /// <summary>Gets the old angle between old point A and old point B</summary>
        public double OldAngle
        {
            get
            {
                if (this.PointA == null || this.PointB == null)
                {
                    return 0;
                }

                return ArgumentCalculator.CalculateArgument(this.OldAx, this.OldAy, this.OldBx, this.OldBy);
            }
        }

        /// <summary>
        /// Raises all three derived properties, because any picked point or planimetric coordinate
        /// can change them.
        /// </summary>
        private void OnAngleUpdated()
        {
            this.OnPropertyChanged(nameof(this.NewAngle));
            this.OnPropertyChanged(nameof(this.OldAngle));
            this.OnPropertyChanged(nameof(this.AllowSubmit));
        }

        /// <summary>Gets a value indicating whether the new name is already in use in the document</summary>
        public bool IsNameInUse => this.ExistingNames.Contains(this.NewName);

        /// <summary>Gets a value indicating whether to allow the persisting of the new coordinate system</summary>
        public bool AllowSubmit
        {
            get
            {
                // An exact, case-sensitive match on the untrimmed name. Trimming is used only to
                // detect a blank name.
                if (this.IsNameInUse || (this.NewName ?? string.Empty).Trim().Length == 0)
                {
                    return false;
                }

                if (this.pointA == null || this.pointB == null)
                {
                    return false;
                }

                // Two picks at the same model location give no direction, so submit is refused.
                if (this.pointA.IsAlmostEqualTo(this.pointB))
                {
                    return false;
                }

                // The new coordinates are still in the display unit, so the 0.001 tolerance
                // applies in that unit. For example, it is 1 mm when the unit is meters.
                var a = new Vec3d(this.newAx, this.newAy, this.newAz);
                var b = new Vec3d(this.newBx, this.newBy, this.newAz);
                if (new Vec3dEqualityComparer(0.001).Equals(a, b))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>Gets the currently used display unit of length of the document</summary>
        public required UnitKind DisplayUnitOfLength { get; init; }

        /// <summary>Gets the currently used display unit of length of the document, settable as a Binding source</summary>
        public string DisplayUnitOfLengthString => this.DisplayUnitOfLength.GetShortHand();

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises the <see cref="PropertyChanged" /> event.</summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>This method is called by the Set accessor of each property.</summary>
        /// <returns><see langword="true" /> if the <see cref="PropertyChanged" /> event has been raised, <see langword="false" /> otherwise.</returns>
        /// <remarks>
        /// The CallerMemberName attribute that is applied to the optional <paramref name="propertyName" /> parameter ensures that you do not need to specify the property name for the <paramref name="propertyName" /> parameter. For more information, see <see href="https://learn.microsoft.com/en-us/dotnet/framework/wpf/data/how-to-implement-property-change-notification" />.
        /// </remarks>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false without notifying when the value is equal. Callers use this result to
            // skip their dependent notifications.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
    }
}
