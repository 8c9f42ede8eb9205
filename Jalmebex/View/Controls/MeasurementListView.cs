/*
 * ListView over Owner.Measurements that keeps selection and edit mode as IsSelected and
 * IsInEditMode flags on the MeasurementExt items themselves. It reacts to three state codes,
 * records the control under each left click, and selects ranges of items in sorted order, either
 * from a shift-click anchor or while dragging with the mouse captured and the list scrolling.
 * Several paths clear flags and then raise MEASUREMENT_OPEN_IN_VIEW through a shared
 * StateEventControl. Owner must be set before most members run, because they read
 * Owner.Measurements directly.
 */
using Jalmebex.DomainExt;
using Jalmebex.Event;
using ZenneLix;
using Jalmebex.Util;
using Kinet;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Jalmebex.View.Controls
{
    using System.Collections.Generic;

    public class MeasurementListView : ListView
    {
        /// <summary>
        /// Static, so every list instance raises its state events through the same control.
        /// </summary>
        private static StateEventControl eventControl = new StateEventControl();
        private StateHandler<StateEventArgs> stateHandler;

        public MeasurementListView()
            : base()
        {
            stateHandler = new StateHandler<StateEventArgs>(this);
            stateHandler.Add(StateCode.MeasurementsUnselected, OnMeasurementClearSelection);
            stateHandler.Add(StateCode.Change_to_viewmode, OnMeasurementCloseEditMode);
            stateHandler.Add(StateCode.LanguageChanged, OnMeasurementListRegenerate);

            // Reacts to the three state codes registered above, while the view is in use.
            stateHandler.ListenWeakly();

            // Starts as the same empty value used when a click hits nothing.
            this.LatestMouseClickControl = Opt.make<Control>(null);
            // Uses AddHandler so that ScrollChanged events bubbling up from the template's
            // ScrollViewer reach the drag-selection logic.
            this.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ScrollChangedEventHandler));
        }

        /// <summary>
        /// OnMouseLeave raises MEASUREMENT_OPEN_IN_VIEW only when this is false, then sets it back
        /// to true.
        /// </summary>
        private Boolean selectionReady = true;

        public Boolean IsSelectionReady
        {
            get { return selectionReady; }
            set { selectionReady = value; }
        }

        private MeasurementExt previousSelectedItem;

        public MeasurementExt PreviousSelectedItem
        {
            get { return previousSelectedItem; }
            set { previousSelectedItem = value; }
        }

        /// <summary>
        /// True only when selection is ready, at most one item is selected, and the left mouse
        /// button is up. Two selected items give false.
        /// </summary>
        public Boolean FocusingAllowed
        {
            get {
                if (IsSelectionReady && Owner.Measurements.Count(m => m.IsSelected == true) <= 1)
                    return Mouse.LeftButton == MouseButtonState.Released; 
                else
                    return false;
            }
        }

        /// <summary>
        /// Return ends selection like the MeasurementsUnselected handler does, but it also focuses
        /// the list and keeps LatestMouseClickControl.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Focus();
                ClearSelection();
                IsSelectionReady = true;
                eventControl.RaiseStateEvent(StateCode.MEASUREMENT_OPEN_IN_VIEW);
            }
        }

        private void OnMeasurementClearSelection(StateEventArgs args)
        {
            LatestMouseClickControl = Opt.make<System.Windows.Controls.Control>(null);
            ClearSelection();
            IsSelectionReady = true;
            eventControl.RaiseStateEvent(StateCode.MEASUREMENT_OPEN_IN_VIEW);
        }

        /// <summary>
        /// ClearEditModeOnly also calls UnselectAll, so the ListView's own selection is reset, but
        /// the items' IsSelected flags are kept.
        /// </summary>
        private void OnMeasurementCloseEditMode(StateEventArgs args)
        {
            ClearEditModeOnly();
        }

        private Boolean langChanged = false;
        /// <summary>
        /// Only sets a flag; the list is rebuilt the next time ListGotFocus runs.
        /// </summary>
        private void OnMeasurementListRegenerate(StateEventArgs args)
        {
            langChanged = true;
        }

        /// <summary>
        /// Each container gets a reference back to this list.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MeasurementListViewItem(this);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (!IsSelectionReady)
                eventControl.RaiseStateEvent(StateCode.MEASUREMENT_OPEN_IN_VIEW);

            IsSelectionReady = true;
            
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Overridden with an empty body, so the base class's selection-change handling does not
        /// run.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clears both item flags. ClearSelectionOnly and ClearEditModeOnly each clear one of them.
        /// </summary>
        public void ClearSelection()
        {
            UnselectAll();

            Owner.Measurements.Where(m => m.IsSelected == true)
                .ToList().ForEach(delegate(MeasurementExt item)
            {
                item.IsSelected = false;
            });

            Owner.Measurements.Where(m => m.IsInEditMode == true)
                .ToList().ForEach(delegate(MeasurementExt item)
            {
                item.IsInEditMode = false;
            });
        }

        public void ClearSelectionOnly()
        {
            UnselectAll();

            Owner.Measurements.Where(m => m.IsSelected == true)
                .ToList().ForEach(delegate(MeasurementExt item)
            {
                item.IsSelected = false;
            });
        }

        public void ClearEditModeOnly()
        {
            UnselectAll();

            // Unlike the other clearing methods, this one leaves the items untouched when
            // Measurements is null.
            if (Owner.Measurements != null)
            {
                Owner.Measurements.Where(m => m.IsInEditMode == true)
                    .ToList().ForEach(delegate(MeasurementExt item)
                {
                    item.IsInEditMode = false;
                });
            }            
        }

        /// <summary>
        /// Keeps edit mode only on a selected item, and only when it is the single selected item.
        /// With two selected items in edit mode, both are cleared and the event is raised. With one
        /// selected item in edit mode, nothing changes and no event fires. With nothing selected,
        /// the shift anchor is dropped.
        /// </summary>
        public void ClearUnselectedEditModes()
        {
            int selectionCount = Owner.Measurements.Count(m => m.IsSelected == true);
            Boolean raiseEvent = false;

            if (selectionCount == 0)
                previousSelectedItem = null;

            Owner.Measurements.Where(m => m.IsInEditMode == true)
                .ToList().ForEach(delegate(MeasurementExt item)
            {
                if (!item.IsSelected || selectionCount != 1)
                {
                    item.IsInEditMode = false;
                    raiseEvent = true;
                }
            });

            if (raiseEvent)
                eventControl.RaiseStateEvent(StateCode.MEASUREMENT_OPEN_IN_VIEW);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Hit-tests at the click point and stores Wpf.FindTemplatedParent of the element that
            // was hit.
            HitTestResult hit = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            if (hit != null && hit.VisualHit is FrameworkElement)
            {
                this.LatestMouseClickControl = Wpf.FindTemplatedParent<System.Windows.Controls.Control>(hit.VisualHit as FrameworkElement);
            }
            else
                this.LatestMouseClickControl = Opt.make<System.Windows.Controls.Control>(null);
        }

        /// <summary>
        /// Shift-clicks extend from a fixed anchor: the anchor is set only when it is null. A plain
        /// click makes the new item the anchor. SelectRange only adds to the selection and never
        /// clears earlier items.
        /// </summary>
        public void UpdateItemSelection(MeasurementExt newSelection)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (newSelection != null && PreviousSelectedItem != null
                    && PreviousSelectedItem != newSelection)
                {
                    SelectRange(PreviousSelectedItem, newSelection);
                }

                if (previousSelectedItem == null)
                    previousSelectedItem = newSelection;
            }
            else
                PreviousSelectedItem = newSelection;
        }

        /// <summary>
        /// Replaces the whole selection, including edit modes, with the range from the button-down
        /// item to the current drag item.
        /// </summary>
        public void UpdateDragSelection(MeasurementExt lastDragItem)
        {
            if (LeftMouseButtonDownItem != null && lastDragItem != LeftMouseButtonDownItem)
            {                
                ClearSelection();
                SelectRange(LeftMouseButtonDownItem, lastDragItem);
            }
        }

        /// <summary>
        /// Clearing the button-down item ends drag selection, because UpdateDragSelection requires
        /// it.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            LeftMouseButtonDownItem = null;
        }

        /// <summary>
        /// Runs only while dragging with mouse capture and only when the list moved vertically. It
        /// picks the item at the bottom edge of the viewport.
        /// </summary>
        private void ScrollChangedEventHandler(Object sender, ScrollChangedEventArgs e)
        {
            if (IsMouseCaptured
                && e.VerticalChange != 0)
            {
                // Assumes every item has the same height. For example, an extent of 2000 with 40
                // items gives 50; offset 300 plus viewport 400 gives 700 / 50 = 14, clamped to at
                // most 39.
                double itemHeight = e.ExtentHeight / Items.Count;
                MeasurementExt item;
                int index;

                index =
                    Math.Min(
                        (int)((e.VerticalOffset + e.ViewportHeight) / itemHeight),
                        Items.Count - 1
                    );

                item = Items[index] as MeasurementExt;

                UpdateDragSelection(item);
            }
        }

        /// <summary>
        /// Orders the items by MeasurementExt's own comparison, not by list position, and sets
        /// IsSelected on every item between the two, inclusive. Sorted indices 5 and 2 select four
        /// items.
        /// </summary>
        private void SelectRange(MeasurementExt item1, MeasurementExt item2)
        {
            List<MeasurementExt> sortedList = Owner.Measurements.ToList();
            sortedList.Sort();

            int index1 = sortedList.IndexOf(item1);
            int index2 = sortedList.IndexOf(item2);

            for (int index = Math.Min(index1, index2); index <= Math.Max(index1, index2); index++)
            {
                // Sets the flag on the Owner.Measurements element found by IndexOf for the sorted
                // entry.
                Owner.Measurements[Owner.Measurements.IndexOf(sortedList[index])].IsSelected = true;
            }
        }

        /// <summary>
        /// Rebuilds the list at most once per language change, then resets the flag.
        /// </summary>
        public void ListGotFocus()
        {
            if (langChanged)
            {
                langChanged = false;
                Owner.RefreshList();
            }
        }

        /// <summary>
        /// The anchor for drag selection; null means no drag is in progress.
        /// </summary>
        public MeasurementExt LeftMouseButtonDownItem
        {
            get;
            set;
        }

        public Option<Control> LatestMouseClickControl
        {
            get;
            set;
        }

        public MeasurementList Owner
        {
            get;
            set;
        }
    }
}
