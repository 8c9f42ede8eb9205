/*
 * Turns the eye pressure values of one Measurement into positioned UI elements for a plot.
 * RightEye and LeftEye build a single marker control at x = PlotAreaScale × pressure. They use the
 * minimum pressure, or the maximum when the minimum is empty, and can clamp it to 5–50 first.
 * RightEyeRange and LeftEyeRange draw a two-point EyeLine from the minimum to the maximum pressure
 * at the given y. They fall back to the unclamped single marker when a bound is missing or both
 * bounds are equal. Results come back as Option values wrapping Eye or EyeRange holders.
 */
using System.Windows;
using Jalmebex.Domain;
using Jalmebex.View;
using Jalmebex.View.Controls;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Kinet;

namespace Jalmebex.DomainExt
{
    using System.Collections.Generic;

    public class ShapeHelper
    {
        /// <summary>
        /// Bounds used for clamping in RightEye and LeftEye when limitToMinmax is set; both are
        /// inclusive, so a pressure of 3 is drawn at 5 and one of 60 at 50.
        /// </summary>
        private const float minDrawValue = 5.0f;
        private const float maxDrawValue = 50.0f;

        /// <summary>
        /// The measurement every method reads; it is set once in the constructor and is not checked
        /// for null.
        /// </summary>
        private Measurement m;

        public ShapeHelper(Measurement m)
        {
            this.m = m;
        }

        public Option<Eye> RightEye(double y, bool limitToMinmax)
        {
            if (!m.RightEyePressureMin.IsEmpty || !m.RightEyePressureMax.IsEmpty)
            {
                // Min takes priority; Max is read only when Min is empty, and the check above
                // guarantees Max then holds a value.
                var value = m.RightEyePressureMin.ValueOr(() => m.RightEyePressureMax.Value).Value;

                if (limitToMinmax)
                {
                    if (value <= minDrawValue)
                    {
                        value = minDrawValue;
                    }
                    if (value >= maxDrawValue)
                    {
                        value = maxDrawValue;
                    }
                }

                // The marker's center and the control's own offset use the same x, so x follows
                // the clamped value when limitToMinmax is set.
                var x = MeasurementStatics.PlotAreaScale * value;
                var center = new Position(x, y);
                var element = new RightEye(x, y);
                return Option<Eye>.Some(new Eye(element, center));
            }
            return Option<Eye>.Empty;
        }

        public Option<Eye> LeftEye(double y, bool limitToMinmax)
        {
            if (!m.LeftEyePressureMin.IsEmpty || !m.LeftEyePressureMax.IsEmpty)
            {
                var value = m.LeftEyePressureMin.ValueOr(() => m.LeftEyePressureMax.Value).Value;

                if (limitToMinmax)
                {
                    if (value <= minDrawValue)
                    {
                        value = minDrawValue;
                    }
                    if (value >= maxDrawValue)
                    {
                        value = maxDrawValue;
                    }
                }

                var x = MeasurementStatics.PlotAreaScale * value;
                var center = new Position(x, y);
                var element = new LeftEye(x, y);
                return Option<Eye>.Some(new Eye(element, center));
            }
            return Option<Eye>.Empty;
        }

        public Option<EyeRange> RightEyeRange(double y)
        {
            // A missing bound or a zero-width range (e.g. min 18, max 18) has no line to draw, so
            // the plain unclamped marker is returned, with Start and End set to the same Position
            // instance.
            if (m.RightEyePressureMin.IsEmpty || m.RightEyePressureMax.IsEmpty || m.RightEyePressureMin.Value == m.RightEyePressureMax.Value)
            {
                return RightEye(y, false).Fold(e => Option<EyeRange>.Some(new EyeRange(e.Element, e.Position, e.Position)), () => Option<EyeRange>.Empty);
            }

            var points = new List<Position>();
            var x1 = MeasurementStatics.PlotAreaScale * m.RightEyePressureMin.Value;
            var x2 = MeasurementStatics.PlotAreaScale * m.RightEyePressureMax.Value;

            var center = new Position(x1.Value, y);
            var endpos = new Position(x2.Value, y);

            points.Add(center);
            points.Add(endpos);
            // The right and left range methods differ only in this first flag and in which marker
            // control they fall back to.
            var element = new EyeLine(points, 2.0, true,false);

            return Option<EyeRange>.Some(new EyeRange(element, center, endpos));
        }

        public Option<EyeRange> LeftEyeRange(double y)
        {
            if (m.LeftEyePressureMin.IsEmpty || m.LeftEyePressureMax.IsEmpty || m.LeftEyePressureMin.Value == m.LeftEyePressureMax.Value)
            {
                return LeftEye(y, false).Fold(e => Option<EyeRange>.Some(new EyeRange(e.Element, e.Position, e.Position)), () => Option<EyeRange>.Empty);
            }

            var points = new List<Position>();
            var x1 = MeasurementStatics.PlotAreaScale * m.LeftEyePressureMin.Value;
            var x2 = MeasurementStatics.PlotAreaScale * m.LeftEyePressureMax.Value;

            var center = new Position(x1.Value, y);
            var endpos = new Position(x2.Value, y);

            points.Add(center);
            points.Add(endpos);
            var element = new EyeLine(points, 2.0, false,false);

            return Option<EyeRange>.Some(new EyeRange(element, center, endpos));
        }

    }

    /// <summary>
    /// Plain mutable coordinate holder; X comes from PlotAreaScale × pressure and Y from the
    /// caller.
    /// </summary>
    public class Position
    {
        public double X;
        public double Y;

        public Position(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Pairs a single marker element with its center point, as built by RightEye and LeftEye.
    /// </summary>
    public class Eye
    {
        public UIElement Element;
        public Position Position;

        public Eye(UIElement element, Position pos)
        {
            Element = element;
            Position = pos;
        }
    }

    /// <summary>
    /// Holds a range line or, in the fallback case, a single marker; in that case Start and End
    /// refer to one shared Position.
    /// </summary>
    public class EyeRange
    {
        public UIElement Element;
        public Position Start;
        public Position End;

        public EyeRange(UIElement element, Position start, Position end)
        {
            Element = element;
            Start = start;
            End = end;
        }
    }
}
