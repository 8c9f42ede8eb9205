/*
 * A list row that turns mouse presses, drags and releases into selection and edit-mode changes on
 * its owning MeasurementListView. A press records the row as LeftMouseButtonDownItem and, outside
 * edit mode, selects it and clears IsSelectionReady; entering other rows with the button held
 * extends a drag selection; the release picks shift selection, edit mode on the pressed row or the
 * end of the drag. One static StateEventControl shared by all rows raises the view-mode events.
 */
using Jalmebex.DomainExt;
using Jalmebex.Event;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Jalmebex.View.Controls
{
    public class MeasurementListViewItem : ListViewItem
    {
        private static List<System.Type> InputTypes = new List<System.Type> { typeof(TextBox), typeof(ComboBox), typeof(Button), typeof(System.Windows.Controls.Primitives.ToggleButton) };
        static private StateEventControl eventControl = new StateEventControl();

        private MeasurementListView list;
        public MeasurementListViewItem(MeasurementListView list)
        {
            this.list = list;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            MeasurementExt item = MeasurementExt;

            list.LeftMouseButtonDownItem = MeasurementExt;
            // In edit mode a press on a text box, combo box, button or toggle inside the row is
            // left to that control; a press elsewhere in the row clears the selection and leaves
            // the pressed-row record empty.
            if (item.IsInEditMode)
            {
                if (!IsInputControl(e))
                {
                    list.LeftMouseButtonDownItem = null;
                    list.IsSelectionReady = true;
                    list.ClearSelectionOnly();
                    eventControl.RaiseStateEvent(StateCode.Change_to_viewmode);
                }
            }
            else
            {
                list.ClearSelectionOnly();
                item.IsSelected = true;
                list.IsSelectionReady = false;
                eventControl.RaiseStateEvent(StateCode.Change_to_viewmode);
            }
        }

        public MeasurementExt MeasurementExt
        {
            get
            {
                return Content as MeasurementExt;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (!list.IsSelectionReady && e.LeftButton == MouseButtonState.Pressed)
            {
                list.UpdateDragSelection(Content as MeasurementExt);
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            MeasurementExt item = MeasurementExt;
            if (!list.IsSelectionReady)
            {
                eventControl.RaiseStateEvent(StateCode.Change_to_viewmode);
            }
            list.IsSelectionReady = true;
            if (Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift))
            {
                list.ClearSelection();
                list.UpdateItemSelection(item);
            }
            else if (list.LeftMouseButtonDownItem == item)
            {
                if (!item.IsInEditMode)
                {
                    list.ClearSelection();
                    item.IsInEditMode = true;
                    item.IsSelected = true;
                    list.ScrollIntoView(item);
                }
                list.UpdateItemSelection(item);
            }
            else
            {
                list.UpdateDragSelection(item);
            }
            list.ClearUnselectedEditModes();
            list.LeftMouseButtonDownItem = null;
        }

        /// <summary>
        /// Climbs the visual tree from the clicked element. Types match exactly, so subclasses of
        /// the listed controls do not count; reaching the root counts as input, and reaching this
        /// row's type gives false. Example: a click on a border inside a TextBox climbs to the
        /// TextBox and gives true.
        /// </summary>
        private bool IsInputControl(MouseButtonEventArgs e)
        {
            bool isInput = false;
            DependencyObject source = (DependencyObject)e.OriginalSource;
            isInput = InputTypes.Contains(source.GetType());
            while (!isInput)
            {
                source = VisualTreeHelper.GetParent(source);
                if (source == null || InputTypes.Contains(source.GetType()))
                {
                    isInput = true;
                }
                else if (source.GetType() == GetType())
                {
                    isInput = false;
                    break;
                }
            }
            return isInput;
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            list.ListGotFocus();
            base.OnGotFocus(e);
        }
    }
}
