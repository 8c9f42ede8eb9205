/*
 * Marker control whose DownLine and UpLine are both shifted by the X and Y dependency properties
 * through a TranslateTransform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalmebex.View.Controls
{
    public partial class RightEye : UserControl
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(RightEye), new PropertyMetadata(0.0));
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(RightEye), new PropertyMetadata(0.0));

        public double X
        {
            get
            {
                return (double)GetValue(XProperty);
            }
            set
            {
                SetValue(XProperty, value);
            }
        }

        public double Y
        {
            get
            {
                return (double)GetValue(YProperty);
            }
            set
            {
                SetValue(YProperty, value);
            }
        }

        public RightEye()
        {
            InitializeComponent();

            // Instances created from markup receive X and Y only after construction, so the offset
            // is applied on Loaded.
            this.Loaded += (s, e) =>
            {
                TranslateLines();
            };
        }

        public RightEye(double x, double y)
        {
            InitializeComponent();

            X = x;
            Y = y;

            // The offset is taken once here; later changes to X or Y do not move the lines, since
            // no change callback runs TranslateLines again.
            TranslateLines();
        }

        private void TranslateLines()
        {
            this.DownLine.RenderTransform = new TranslateTransform(this.X, this.Y);
            this.UpLine.RenderTransform = new TranslateTransform(this.X, this.Y);
        }

    }

}
