/*
 * Small control whose IsDeleted call switches the background circle between the normal and the
 * cancel remove-button brush, both looked up as resources; FindResource throws if either key is
 * missing.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Jalmebex.View.Controls
{
    public partial class RemoveButton : UserControl
    {
        public RemoveButton()
        {
            InitializeComponent();
        }

        public void IsDeleted(bool value)
        {
            if (value)
            {
                this.ButtonBackgroundCircle.Fill = (Brush)this.FindResource("ListRemoveButtonCancelColor");
            }
            else
            {
                this.ButtonBackgroundCircle.Fill = (Brush)this.FindResource("ListRemoveButtonColor");
            }
        }



    }
}
