using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Brimeto.FieldLink.Data.Interface;

namespace Brimeto.FieldLink.Data
{
    /// <summary>
    /// Job metadata
    /// </summary>
    public class JobMetadata : IMetadata, INotifyPropertyChanged
    {
        private int arcsCount = 0;
        private int linesCount = 0;
        private string modifiedBy = null;
        private DateTime? modifiedDate = null;
        private int pointsCount = 0;
        private int stakedPointsCount = 0;

        /// <summary>
        /// Number of arcs in the selected design
        /// </summary>
        public int ArcsCount
        {
            get { return arcsCount; }
            // PropertyChanged is raised only when the value differs, so assigning the same count
            // again raises nothing.
            set { SetField(ref arcsCount, value); } 
        }

        /// <summary>
        /// Created by
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Created date
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Number of lines in the selected design
        /// </summary>
        public int LinesCount
        {
            get { return linesCount; } 
            set { SetField(ref linesCount, value); }
        }

        /// <summary>
        /// Modified by
        /// </summary>
        public string ModifiedBy
        {
            get { return modifiedBy; }
            set { SetField(ref modifiedBy, value); }
        }

        /// <summary>
        /// Modified date
        /// </summary>
        public DateTime? ModifiedDate
        {
            get { return modifiedDate; }
            set { SetField(ref modifiedDate, value); }
        }

        /// <summary>
        /// Number of points in the selected design
        /// </summary>
        public int PointsCount
        {
            get { return pointsCount; } 
            set { SetField(ref pointsCount, value); }
        }

        public int StakedPointsCount
        {
            get { return stakedPointsCount; }
            set { SetField(ref stakedPointsCount, value); }
        }

        /// <summary>
        /// CreatedBy, CreatedDate, SupportIndex and Version are plain auto-properties and never
        /// raise PropertyChanged.
        /// </summary>
        public string SupportIndex { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Property store and changed event.
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Compares with the default comparer, so strings use ordinal value equality and null
            // equals null. It returns false when nothing changed.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            // The field is written before the event, so handlers read the new value.
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires event when property changed
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call reads the delegate once, so with no subscribers nothing is
            // raised or thrown.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
