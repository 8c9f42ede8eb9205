/*
 * Builds a transparent canvas that plots eye-pressure readings beside the rows of a measurement
 * list view. The multi-binding supplies a show flag, the measurements and the list view. Drawing
 * waits for the canvas's first width change and then places each reading at the vertical centre of
 * its row container. The drawing routine is also stored on every measurement so that each one can
 * redraw the whole canvas later. Readings are drawn as points, or as ranges for JalmebexOne and
 * JalmebexHome without a pro licence, and each series of positions is joined by an eye line.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Data;
using Jalmebex.DomainExt;
using Jalmebex.View.Controls;
using Jalmebex.Domain;
using ZenneLix;

namespace Jalmebex.View.Converter
{
    public class ItemsToCanvasConverter : IMultiValueConverter
    {
        /// <summary>
        /// The width is fixed; the height is set later from the row heights.
        /// </summary>
        private const int CanvasWidth = 200;
        private const double EyeLineThickness = 0.8;

        public object Convert(object[] values, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            try
            {
                // values[0] is the show flag. When it is false, or when any cast or lookup throws,
                // an empty canvas is returned instead of an error.
                if ((bool)values[0])
                {
                    return CreateCanvas(values);
                }
                return new Canvas();
            }
            catch (Exception)
            {
                return new Canvas();
            }
        }

        private Canvas CreateCanvas(object[] values)
        {
            var canvas = new Canvas();
            // values[1] is cast to a ReadOnlyCollection at once, but its elements are cast to
            // MeasurementExt lazily, each time the sequence is enumerated.
            var measurements = ((ReadOnlyCollection<object>)values[1]).Select(o => (MeasurementExt)o);
            var view = (MeasurementListView)values[2];
            canvas.Background = Brushes.Transparent;
            canvas.Width = CanvasWidth;

            // The handler is declared before it is assigned so the lambda can refer to itself and
            // unsubscribe. It handles only the first size change; if that change does not alter
            // the width, nothing is drawn.
            Action<object, SizeChangedEventArgs> CanvasReady = null;
            CanvasReady = (s, e) =>
            {
                if (e.WidthChanged)
                {
                    // Drawing after a size change reads row heights once layout has run, not while
                    // the binding is evaluated.
                    CreateCanvasUpdater(canvas, view, measurements).Invoke();
                }

                canvas.SizeChanged -= new SizeChangedEventHandler(CanvasReady.Invoke);
            };
            canvas.SizeChanged += new SizeChangedEventHandler(CanvasReady.Invoke);
            return canvas;
        }

        private Action CreateCanvasUpdater(Canvas canvas, MeasurementListView view, IEnumerable<MeasurementExt> measurements)
        {
            // The query is lazy, so each enumeration looks the containers up again, and a row
            // without a generated container yields null.
            var items = GetListViewItems(view, measurements);
            // The canvas is as tall as all rows, so each row's centre lines up with its list row. A
            // missing container adds no height.
            canvas.Height = items.Sum(i => i == null ? 0 : i.ActualHeight);

            Action updateCanvas = () =>
            {
                // Each run starts from an empty canvas, so repeated redraws from measurements do
                // not stack shapes.
                canvas.Children.Clear();

                // Without a pro licence, JalmebexOne and JalmebexHome go through the range drawing. With
                // one, they are drawn as points with the other accurate devices.
                if (!Session.Instance.Model.IsProLicense)
                {
                    DrawJalmebexOne(canvas, items);
                    DrawAccurateJalmebexDevice(new List<DeviceType> {
                        DeviceType.COMBINED, DeviceType.JalmebexPro, DeviceType.HOME2, DeviceType.H2, DeviceType.HOME2CLOUD
                    }, canvas, items);
                }
                else
                {
                    DrawAccurateJalmebexDevice(new List<DeviceType> {
                        DeviceType.JalmebexOne, DeviceType.COMBINED, DeviceType.JalmebexPro, DeviceType.HOME2,
                        DeviceType.H2, DeviceType.HOME2CLOUD, DeviceType.JalmebexHome
                    }, canvas, items);
                }

                DrawJalmebexNone(canvas, items);
            };

            foreach (var measurement in measurements)
            {
                // Every measurement gets the same routine, so an update on any one of them redraws
                // all rows.
                measurement.UpdateCanvas = updateCanvas;
            }

            return updateCanvas;
        }

        /// <summary>
        /// Walks the rows in order with a running height sum, where a row's centre is the sum plus
        /// half its height. With rows 20 and 30 high, the centres are 10 and 35. Only devices in
        /// the list are drawn, but every present row advances the sum.
        /// </summary>
        private void DrawAccurateJalmebexDevice(List<DeviceType> devices, Canvas canvas,
                                             IEnumerable<ListViewItem> items)
        {
            var leftEyes = new List<Position>();
            var rightEyes = new List<Position>();

            double sum = 0;
            items.ToList().ForEach(item =>
            {
                // A missing container is skipped without advancing the sum, which matches the
                // canvas height computed from the same rows.
                if (item == null) return;
                var m = item.Content as MeasurementExt;

                var height = item.ActualHeight;
                var center = sum + height / 2;
                sum += height;

                if (devices.Contains(m.Device))
                {
                    var shape = m.Shape;
                    // Readings whose text holds neither > nor < are drawn with the flag false.
                    // Readings with either sign are drawn with the flag true, but only when a
                    // pressure or minimum value exists.
                    if (!m.LeftEyePressureText.Contains(">") && !m.LeftEyePressureText.Contains("<"))
                    {
                        shape.LeftEye(center, false).ForEach(e =>
                        {
                            canvas.Children.Add(e.Element);
                            leftEyes.Add(e.Position);
                        });
                    }
                    else if (m.Measurement.LeftEyePressure.IsNotEmpty || m.Measurement.LeftEyePressureMin.IsNotEmpty)
                    {
                        shape.LeftEye(center, true).ForEach(e =>
                        {
                            canvas.Children.Add(e.Element);
                            leftEyes.Add(e.Position);
                        });
                    }

                    if (!m.RightEyePressureText.Contains(">") && !m.RightEyePressureText.Contains("<"))
                    {
                        shape.RightEye(center, false).ForEach(e =>
                        {
                            canvas.Children.Add(e.Element);
                            rightEyes.Add(e.Position);
                        });
                    }
                    else if (m.Measurement.RightEyePressure.IsNotEmpty || m.Measurement.RightEyePressureMin.IsNotEmpty)
                    {
                        shape.RightEye(center, true).ForEach(e =>
                        {
                            canvas.Children.Add(e.Element);
                            rightEyes.Add(e.Position);
                        });
                    }
                }
            });

            // Each eye gets one line through its positions in row order, and this line is added
            // even when no position was collected.
            canvas.Children.Add(new EyeLine(leftEyes, EyeLineThickness, false, true));
            canvas.Children.Add(new EyeLine(rightEyes, EyeLineThickness, true, false));
        }

        /// <summary>
        /// Draws ranges for JalmebexOne and JalmebexHome only. Starts and ends are collected apart, so
        /// each eye gets two lines, one through its lower bounds and one through its upper bounds.
        /// Readings with &gt; or &lt; are left out.
        /// </summary>
        private void DrawJalmebexOne(Canvas canvas, IEnumerable<ListViewItem> items)
        {
            var leftEyeStarts = new List<Position>();
            var rightEyeStarts = new List<Position>();
            var leftEyeEnds = new List<Position>();
            var rightEyeEnds = new List<Position>();

            double sum = 0;
            items.ToList().ForEach(item =>
            {
                if (item == null) return;
                var m = item.Content as MeasurementExt;
                var height = item.ActualHeight;
                var center = sum + height / 2;
                sum += height;

                var shape = m.Shape;
                // Other device types still advance the sum but add nothing.
                switch (m.Device)
                {
                    case DeviceType.JalmebexOne:
                    case DeviceType.JalmebexHome:
                        if (!m.LeftEyePressureText.Contains(">") && !m.LeftEyePressureText.Contains("<"))
                        {
                            shape.LeftEyeRange(center).ForEach(e =>
                            {
                                canvas.Children.Add(e.Element);
                                leftEyeStarts.Add(e.Start);
                                leftEyeEnds.Add(e.End);
                            });
                        }
                        if (!m.RightEyePressureText.Contains(">") && !m.RightEyePressureText.Contains("<"))
                        {
                            shape.RightEyeRange(center).ForEach(e =>
                            {
                                canvas.Children.Add(e.Element);
                                rightEyeStarts.Add(e.Start);
                                rightEyeEnds.Add(e.End);
                            });
                        }
                        break;
                }
            });

            canvas.Children.Add(new EyeLine(leftEyeStarts, EyeLineThickness, false, true));
            canvas.Children.Add(new EyeLine(rightEyeStarts, EyeLineThickness, true, false));
            canvas.Children.Add(new EyeLine(leftEyeEnds, EyeLineThickness, false, true));
            canvas.Children.Add(new EyeLine(rightEyeEnds, EyeLineThickness, true, false));
        }

        private void DrawJalmebexNone(Canvas canvas, IEnumerable<ListViewItem> items)
        {
        }

        private IEnumerable<ListViewItem> GetListViewItems(ListView view, IEnumerable<MeasurementExt> measurements)
        {
            // Maps each measurement to its index in the view, then to its row container; an index
            // with no ListViewItem container gives null.
            return measurements.Select(m => view.Items.IndexOf(m))
                               .Select(i => view.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem);
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
                                    object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only.
            throw new NotSupportedException();
        }
    }
}
