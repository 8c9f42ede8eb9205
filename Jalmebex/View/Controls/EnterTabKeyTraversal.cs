using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalmebex.Event;

namespace Jalmebex.View.Controls
{
    /// <summary>
    /// EnterTabKeyTraversal add focus navigation in differenet scope in XAML.
    /// </summary>
    public class EnterTabKeyTraversal
    {
        /// <summary>
        /// IsEnabled attached property
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(EnterTabKeyTraversal),
            new UIPropertyMetadata(false, IsEnabledChanged));

        //Selected ComboBox
        private static ComboBox selectedBox;

        /// <summary>
        /// Get the IsEnabled value.
        /// </summary>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledProperty);
        }

        /// <summary>
        /// Set the IsEnabled value.
        /// </summary>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// OnPreviewKeyDown handler.
        /// </summary>
        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var ue = e.OriginalSource as FrameworkElement;

            // Handled is set up front so Tab, Shift+Tab and Enter never reach WPF's own
            // navigation; only other keys are passed on by resetting it below.
            e.Handled = true;
            //Navigate focus according to key
            if (Keyboard.Modifiers == (ModifierKeys.Shift) && e.Key == Key.Tab)
            {
                // Shift is checked first and must be the only modifier; Ctrl+Shift+Tab falls
                // through to the plain Tab branch.
                HandleShiftTab(ue, e);
            }
            else if (e.Key == Key.Tab)
            {
                HandleTab(ue, e);
            }
            else if (e.Key == Key.Return)
            {
                HandleEnter(ue, e);
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// HandleShiftTab
        /// </summary>
        private static void HandleShiftTab( FrameworkElement ue, KeyEventArgs e)
        {
           // The event args are not used; direction alone decides the move.
           FocusedElementHandling(ue, FocusNavigationDirection.Previous);
        }

        /// <summary>
        /// OpenBox
        /// </summary>
        private static void OpenBox(UIElement focusElem)
        {
            // The box is kept in a static field so a later key press on one of its items can find
            // the owning ComboBox.
            selectedBox = focusElem as ComboBox;
            selectedBox.IsDropDownOpen = true;
        }

        /// <summary>
        /// CloseBox
        /// </summary>
        private static void CloseBox(ComboBoxItem item, FocusNavigationDirection dir)
        {
            //If selectedBox is null, do nothing.
            if (selectedBox == null)
            {
                return;
            }

            //Set SelectedIndex
            selectedBox.SelectedIndex = FindIndex(item);
            // The drop-down is closed before moving focus so focus leaves the box itself, not the
            // popup item.
            selectedBox.IsDropDownOpen = false;

            //Move focus to next element.
            FocusedElementHandling(selectedBox, dir);
        }

        /// <summary>
        /// FindIndex
        /// </summary>
        private static int FindIndex(ComboBoxItem item)
        {
            // Items are matched by reference against the item itself, as declared in markup, or
            // its Content, as generated for bound data. First throws if no item matches, so every
            // ComboBoxItem reaching here must belong to the stored box.
            return (Enumerable.Range(0, selectedBox.Items.Count).First(i => selectedBox.Items[i] == item || selectedBox.Items[i] == (item).Content));
        }

        /// <summary>
        /// HandleTab
        /// </summary>
        private static void HandleTab(FrameworkElement ue, KeyEventArgs e)
        {
            FocusedElementHandling(ue, FocusNavigationDirection.Next);
        }

        /// <summary>
        /// HandleEnter
        /// </summary>
        private static void HandleEnter(FrameworkElement ue, KeyEventArgs e)
        {
            //If select ComboBox, Close and move focus to next element.
            if (ue.GetType() == typeof(ComboBoxItem))
            {
                // Enter on an open list item confirms it and always moves forward, whatever Shift
                // state.
                CloseBox(ue as ComboBoxItem, FocusNavigationDirection.Next);
            }
            else if (e.Key == Key.Return)
            {
                // Enter raises the user-switch event only for non-list elements, after focus has
                // moved.
                ue.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                StateEventControl control = new StateEventControl();
                control.RaiseStateEvent(StateCode.UserSwitched);
            }
        }

        /// <summary>
        /// Get focus direction.
        /// (SHIFT : FocusNavigationDirection.Previous), (TAB : FocusNavigationDirection.Next)
        /// </summary>
        private static FocusNavigationDirection GetFocusDirection()
        {
            //Check SHIFT key is pressed.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                return FocusNavigationDirection.Previous;
            }
            else
            {
                return FocusNavigationDirection.Next;
            }
        }

        /// <summary>
        /// FocusedElementHandling
        /// </summary>
        private static void FocusedElementHandling(FrameworkElement ue, FocusNavigationDirection dir)
        {
            //If select ComboBox, Close and move focus to next element.
            if (ue is ComboBoxItem)
            {
                // The passed direction is ignored here; Shift state is read again, so Tab on an
                // item with Shift still held goes back.
                var direction = GetFocusDirection();
                CloseBox(ue as ComboBoxItem, direction);
            }
            else
            {
                //get TraversalRequest
                ue.MoveFocus(new TraversalRequest(dir));
            }

            //Get Focused element.
            UIElement focusElem = Keyboard.FocusedElement as UIElement;

            //If ComboBox focused, Open ComboBox.
            if (focusElem.GetType() == typeof(ComboBox))
            {
                // Opening the box returns early so the text cursor step is skipped.
                OpenBox(focusElem);
                return;
            }

            //If TextBox focused, Set cursor location
            if (focusElem.GetType() == typeof(TextBox))
            {
                // Exact type match: subclasses of TextBox or ComboBox get no special handling. The
                // caret is put at the end, e.g. "abc" gives SelectionStart 3. If nothing holds
                // focus, focusElem is null and GetType throws.
                TextBox textBox = focusElem as TextBox;
                textBox.SelectionStart = textBox.Text == null ? 0 : textBox.Text.Length;    
            }
        }

        /// <summary>
        /// OnUnloaded handler.
        /// </summary>
        private static void OnUnloaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            //Unregister handler againts unloaded event.
            element.Unloaded -= OnUnloaded;

            // Recycled element issue.
            //It is a known issue with recycled elements (such as ListViewItems or TreeViewItems) that 
            //the element may be unloaded temporarily during operations on its parent even though the element may not be permanently gone.
            element.PreviewKeyDown -= OnPreviewKeyDown;
            // Loaded again, e.g. back on its tab, the element gets its handlers back.
            element.Loaded += OnLoaded;
        }

        /// <summary>
        /// OnLoaded handler, after an unload.
        /// </summary>
        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            element.Loaded -= OnLoaded;
            if (GetIsEnabled(element))
            {
                element.Unloaded += OnUnloaded;
                element.PreviewKeyDown += OnPreviewKeyDown;
            }
        }

        /// <summary>
        /// IsEnabledChanged handler.
        /// </summary>
        private static void IsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // Unloaded is hooked so the key handler is dropped when the element leaves the
                // tree.
                element.Unloaded += OnUnloaded;
                element.PreviewKeyDown += OnPreviewKeyDown;
            }
            else
            {
                // Recycled element issue.
                //It is a known issue with recycled elements (such as ListViewItems or TreeViewItems) that 
                //the element may be unloaded temporarily during operations on its parent even though the element may not be permanently gone.
                element.PreviewKeyDown -= OnPreviewKeyDown;
            }
        }
    }
}
