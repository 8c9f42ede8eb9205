/*
 * User control with no code-behind beyond loading its markup.
 */
using DalvaTix;
using System.Windows.Controls;

namespace Jalmebex.View.Controls
{
    public partial class OriginalEye : UserControl
    {
        public OriginalEye()
        {
            InitializeComponent();
        }
    }
}
