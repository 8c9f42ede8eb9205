/*
 * Prints a measurement report through a WPF PrintDialog, one print job per page. Print wraps the
 * work so that any exception is written as a stack trace to the console and reported as false.
 * PrintReport first calls the handler's InitPrinting, then for each page builds a centred panel
 * from the handler's header, topic and list for that page, lays it out and sends it to the dialog.
 * The CCT setting is read again for every page and passed to the topic.
 */
using Jalmebex.Properties;
using Jalmebex.View;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Windows = System.Windows;

namespace Jalmebex.Print
{
    public class MeasurementReport
    {
        public bool Print(PrintDialog dialog, Jalmebex.View.ReportHandler handler)
        {
            try
            {
                PrintReport(dialog, handler);
                return true;
            }

            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                return false;
            }
        }

        private void PrintReport(PrintDialog dialog, ReportHandler handler)
        {
            handler.InitPrinting();
            // Pages are numbered from 1 up to NumberOfPages, so a count of zero prints nothing but
            // still returns true.
            Enumerable.Range(1, handler.NumberOfPages).ToList().ForEach(i =>
            {
                // A single page is named "Measurements"; with three pages the second is named
                // "Measurements_page_2".
                string name = "Measurements" + (handler.NumberOfPages > 1 ? "_page_" + i : "");
                StackPanel page = CreatePage(handler, i);
                // The panel is never shown in a window, so layout is run by hand: it is measured
                // against the printable area, then arranged at its desired size from the origin
                // before printing.
                page.Measure(new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight));
                page.Arrange(new Rect(new System.Windows.Point(0, 0), page.DesiredSize));
                dialog.PrintVisual(page, name);
            });
        }

        private StackPanel CreatePage(ReportHandler handler, int pageNumber)
        {
            StackPanel page = CreatePanel();
            bool cct = Settings.Default.CCTValues;
            page.Children.Add(handler.PageHeader(pageNumber));
            page.Children.Add(handler.ReportTopic(pageNumber, cct));
            page.Children.Add(handler.ReportList(pageNumber));
            return page;
        }

        private StackPanel CreatePanel()
        {
            return new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(30),
            };
        }
    }
}
