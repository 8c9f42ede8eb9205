/*
 * Delegate that returns display text for a given companion object.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalmebex.View.Controls
{
    public delegate string FuncGetText(object companion);
}
