/*
 * Draws Count short vertical lines onto LineCanvas once the control has loaded, spaced 3 units
 * apart and stroked with the LevelLineColor resource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Linq;
using Jalmebex.Util;

namespace Jalmebex.View.Controls
{
    public partial class LevelBar : UserControl
    {
        #region dependency properties

        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        public static readonly DependencyProperty CountProperty =
            DependencyProperty.Register("Count", typeof(int), typeof(LevelBar), new PropertyMetadata(0));
        #endregion

        public LevelBar()
        {
            InitializeComponent();
            // Built on Loaded so that a Count set from markup is already applied; LineCanvas is
            // not cleared here, so every Loaded event adds Count more lines.
            Loaded += (s, e) => CreateLines();
        }

        private void CreateLines()
        {
            Enumerable.Range(0, Count).Select(i => NewLine(i)).ToList().ForEach((line) => { LineCanvas.Children.Add(line); });
        }

        private Line NewLine(int index)
        {
            // Index 4, for example, gives a line at x = 12 running from y 0 to 8.
            return new Line { Y1 = 0, Y2 = 8, X1 = index * 3, X2 = index * 3, StrokeThickness = 2, Stroke = (Brush)FindResource("LevelLineColor") };
        }
    }
}
