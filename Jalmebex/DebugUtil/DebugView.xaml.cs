using System.Windows.Controls;

namespace Jalmebex.DebugUtil
{
    /// <summary>
    /// Debuging tool.
    /// </summary>
    public partial class DebugView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DebugView"/> class.
        /// </summary>
        public DebugView()
        {
            // The view declares no content, so this only builds an empty control.
            InitializeComponent();
        }
    }
}
