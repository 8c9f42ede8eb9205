/*
 * Carries the element to show in the mask and the callbacks passed with it. The args are bound to
 * the ShowMaskEvent identifier, so handlers of that event receive them.
 */
using System.Windows;

namespace Jalmebex.Event
{
    public class ShowMaskEventArgs : JalmebexEventArgs
    {
        /// <summary>
        /// Setters are internal, so code outside this assembly can only read these values.
        /// </summary>
        public UIElement Content { get; internal set; }
        public System.Action[] Actions { get; internal set; }

        /// <summary>
        /// Passing no actions gives an empty array.
        /// </summary>
        public ShowMaskEventArgs(UIElement content, params System.Action[] actions)
            : base(MaskEventControl.ShowMaskEvent)
        {
            Content = content;
            Actions = actions;
        }
    }
}
