/*
 * Holds a job's horizontal and vertical tolerances and notifies listeners through
 * INotifyPropertyChanged when either changes. Each setter goes through SetField, which compares
 * the old and new values. It then stores the new one and raises PropertyChanged with the property
 * name supplied by CallerMemberName.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Brimeto.FieldLink.Data.Interface;

namespace Brimeto.FieldLink.Data
{
    public class JobSetting : ISetting, INotifyPropertyChanged
    {
        private double horizontalTolerance = 0;

        #region Properties

        private double verticalTolerance = 0;
        public double HorizontalTolerance
        {
            get { return horizontalTolerance; }
            set { SetField(ref horizontalTolerance, value); }
        }

        public double VerticalTolerance
        {
            get { return verticalTolerance; }
            set { SetField(ref verticalTolerance, value); }
        }
        #endregion

        /// <summary>
        /// Property store and changed event.
        /// </summary>
        /// <typeparam name="T">type of the property</typeparam>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values return early with no event. For example, setting VerticalTolerance to 0
            // on a new instance leaves it unchanged and returns false.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            // The field is assigned before the event is raised so that handlers reading the
            // property see the new value.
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
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
