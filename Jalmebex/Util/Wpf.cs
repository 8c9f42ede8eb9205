/*
 * Finds WPF elements of a given type, or with a given name, by walking the logical or the visual
 * tree, and returns each result wrapped with Opt.make. FindAncestor and FindTemplatedParent climb
 * upward through LogicalTreeHelper parents. FindChildByName searches the logical tree by name, and
 * FindVisualChild descends the visual tree depth first. The methods keep no state, so they can be
 * called in any order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Kinet;

namespace Jalmebex.Util
{
    public class Wpf
    {
        /// <summary>
        /// The climb starts at the parent, so child itself is never returned; if the root is passed
        /// without meeting a T, parent ends as null and Opt.make receives null.
        /// </summary>
        public static Option<T> FindAncestor<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = LogicalTreeHelper.GetParent(child);

            while (parent != null && !typeof(T).IsInstanceOfType(parent))
            {
                parent = LogicalTreeHelper.GetParent(parent);
            }
            return Opt.make<T>(parent as T);
        }

        /// <summary>
        /// Tests child's own TemplatedParent first, then the TemplatedParent of each logical
        /// ancestor in turn, and returns the first one that is a T.
        /// </summary>
        public static Option<T> FindTemplatedParent<T>(FrameworkElement child) where T : DependencyObject
        {
            if (typeof(T).IsInstanceOfType(child.TemplatedParent))
            {
                return Opt.make<T>(child.TemplatedParent as T);
            }

            // Every logical ancestor on the way up must be a FrameworkElement, because this direct
            // cast throws for any other DependencyObject.
            FrameworkElement parent = (FrameworkElement)LogicalTreeHelper.GetParent(child);

            while (parent != null && !typeof(T).IsInstanceOfType(parent.TemplatedParent))
            {
                parent = (FrameworkElement)LogicalTreeHelper.GetParent(parent);
            }
            return Opt.make<T>(parent != null ? parent.TemplatedParent as T : null);
        }

        public static Option<T> FindChildByName<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            var child = LogicalTreeHelper.FindLogicalNode(parent, name);
            return Opt.make<T>(child as T);
        }

        /// <summary>
        /// Pre-order, depth-first search: parent itself is tested first, then each visual child in
        /// index order, and each child's whole subtree is searched before its next sibling. A match
        /// needs both type T and an exact, case-sensitive Name.
        /// </summary>
        public static Option<T> FindVisualChild<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null)
            {
                return Opt.make<T>(default(T));
            }

            if (typeof(T).IsInstanceOfType(parent))
            {
                var castedParent = (T)parent;
                if (castedParent.Name.Equals(name))
                {
                    return Opt.make<T>(parent as T);
                }
            }

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject childVisual = VisualTreeHelper.GetChild(parent, i);

                if (typeof(T).IsInstanceOfType(childVisual))
                {
                    var child = (T)childVisual;
                    if (child.Name.Equals(name))
                    {
                        return Opt.make<T>(childVisual as T);
                    }
                }
                // The recursive call tests childVisual itself again before moving down into its
                // children.
                var result = FindVisualChild<T>(childVisual, name);
                if (result.IsNotEmpty)
                    return result;
            }
            return Opt.make<T>(default(T));
        }
    }
}
