/*
 * Lists the occupied tonometer measurements for one list Id and lets the user move a measurement
 * between the right and left eye with the mouse. Hovering over the empty side previews the value
 * there and marks this list as holder. Leaving removes the preview unless that side was chosen.
 * Clicking makes that side the original one, clears the other side and records this list as owner.
 * Each handler finds its measurement through the Tag of the Border that raised the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Kinet;
using Jalmebex.DomainExt;
using System.Collections.ObjectModel;
using Jalmebex.Util;

namespace Jalmebex.View
{
    /// <summary>
    /// Interaction logic for DeviceMeasurementList.xaml
    /// </summary>
    public partial class DeviceMeasurementList : UserControl
    {       
        private ObservableCollection<TonometerMeasurementExt> measurements;

        /// <summary>
        /// Null until Init is called; Find depends on it too.
        /// </summary>
        public ObservableCollection<TonometerMeasurementExt> Measurements
        {
            get { return this.measurements; }
        }

        public long Id { get; set; }

        public DeviceMeasurementList(long id)
        {
            InitializeComponent();

            this.Id = id;                 
        }        

        /// <summary>
        /// Keeps only measurements with IsOccupied true; visibility changes only when at least one
        /// remains.
        /// </summary>
        public void Init(IEnumerable<TonometerMeasurementExt> measurements)
        {
            this.measurements = new ObservableCollection<TonometerMeasurementExt>(measurements.Where(m => m.IsOccupied == true));
            this.EyeListBox.ItemsSource = this.measurements;

            if (this.measurements.Count() > 0)
            {
                this.EyeListBox.Visibility = Visibility.Visible;                
            }
        }

        private void OnRightEyeMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TonometerMeasurementExt self = Find(sender);
            Option<float> rightValue = self.RightEyeValue;

            // Example: a reading stored only on the left shows the same value on the right while
            // the mouse is over it.
            if (rightValue.IsEmpty)
            {
                self.RightEyeValue = Option<float>.Some(self.LeftEyeValue.Value);
            }

            // Holder is the list under the mouse; owner, set on click, is the list that keeps the
            // measurement.
            self.HolderHandlerId = Id;
        }

        private void OnRightEyeMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TonometerMeasurementExt self = Find(sender);

            // RightEyeOriginal false means the value belongs to the left eye, so the right-side
            // preview is removed.
            if (!self.RightEyeOriginal)
            {
                self.RightEyeValue = Option<float>.Empty;
                self.HolderHandlerId = self.OwnerHandlerId;
            }

            self.HolderHandlerId = self.OwnerHandlerId;
        }

        private void OnRightEyeMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TonometerMeasurementExt self = Find(sender);

            // When the value moves sides, the left copy is cleared, so after the click only the
            // right eye holds it.
            if (!self.RightEyeOriginal)
            {   
                self.LeftEyeValue = Option<float>.Empty;
                self.RightEyeOriginal = true;
            }

            self.OwnerHandlerId = Id;
            self.HolderHandlerId = Id;
        }

        private void OnLeftEyeMouseMove(object sender, MouseEventArgs e)
        {
            TonometerMeasurementExt self = Find(sender);
            Option<float> leftValue = self.LeftEyeValue;

            if (leftValue.IsEmpty)
            {
                self.LeftEyeValue = Option<float>.Some(self.RightEyeValue.Value);
            }

            self.HolderHandlerId = Id;
        }

        private void OnLeftEyeMouseLeave(object sender, MouseEventArgs e)
        {
            TonometerMeasurementExt self = Find(sender);

            // RightEyeOriginal true means the left value was only a preview copied from the right
            // eye.
            if (self.RightEyeOriginal)
            {
                self.LeftEyeValue = Option<float>.Empty;                
            }

            self.HolderHandlerId = self.OwnerHandlerId;
        }

        private void OnLeftEyeMouseDown(object sender, MouseButtonEventArgs e)
        {
            TonometerMeasurementExt self = Find(sender);

            if (self.RightEyeOriginal)
            {
                self.RightEyeValue = Option<float>.Empty;                
                self.RightEyeOriginal = false;
            }

            self.OwnerHandlerId = Id;
            self.HolderHandlerId = Id;
        }

        private TonometerMeasurementExt Find(object sender)
        {   
            // Each Border's Tag must hold the measurement Id as a long; First throws when no
            // measurement matches.
            long id = (long)(sender as Border).Tag;
            return this.measurements.First(m => m.Id == id);
        } 
    }
}
