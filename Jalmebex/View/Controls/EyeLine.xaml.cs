/*
 * Draws one eye's measurement positions as a polyline, colored with the RightEyeColor or
 * LeftEyeColor resource and optionally dashed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Jalmebex.DomainExt;

namespace Jalmebex.View.Controls
{
    /// <summary>
    /// Interaction logic for EyeLine.xaml
    /// </summary>
    public partial class EyeLine : UserControl
    {        
        public EyeLine()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The positions are turned into points once, at construction, so later changes to the
        /// sequence do not move the line.
        /// </summary>
        public EyeLine(IEnumerable<Position> positions, double thickness, bool right, bool dashed) : this()
        {           
            this.Line.Points = new PointCollection(positions.Select(p => new Point(p.X, p.Y)));
            this.Line.Stroke = right ? this.FindResource("RightEyeColor") as Brush : this.FindResource("LeftEyeColor") as Brush;
            this.Line.StrokeThickness = thickness;

            // A 2.5, 2.5 dash array gives equal dashes and gaps, both in multiples of the stroke
            // thickness, and round caps soften the dash ends.
            if (dashed)
            {                
                DoubleCollection dashes = new DoubleCollection();
                dashes.Add(2.5);
                dashes.Add(2.5);
                this.Line.StrokeDashArray = dashes;
                this.Line.StrokeDashCap = PenLineCap.Round;
            }            
        }     
    }
}
