/*
 * Prints the measurement report. The user picks a printer in a PrintDialog, its tickets are set
 * from an A4ReportConfig, and the configured dialog is passed to MeasurementReport.Print. A
 * cancelled dialog, or any exception while showing or configuring it, leaves no printer, and the
 * print call then returns false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Printing;

using Kinet;
using Jalmebex.View;
using Jalmebex.Util;
using ZenneLix;

namespace Jalmebex.Print
{
    public class Printer
    {
        private readonly MeasurementReport report = new MeasurementReport();

        public Printer()
        {

        }

        /// <summary>
        /// The first lambda handles a configured dialog; the second handles the empty case and
        /// reports false.
        /// </summary>
        public bool PrintMeasurementReport(ReportHandler handler)
        {
            return
            GetPrinter(new A4ReportConfig()).Fold(
                p => report.Print(p, handler), () => false);
        }

        private Option<PrintDialog> GetPrinter(PrintConfig config)
        {
            try
            {
                var printer = new PrintDialog();
                var result = printer.ShowDialog();
                // ShowDialog returns a nullable bool, and both null and false count as cancelled.
                if (result == null || result == false)
                {
                    return Option<PrintDialog>.Empty;
                }
                return Option<PrintDialog>.Some(ConfigurePrinter(printer, config));
            }
            catch (Exception)
            {
                return Option<PrintDialog>.Empty;
            }
        }
        
        private PrintDialog ConfigurePrinter(PrintDialog printer, PrintConfig config)
        {
            var ticket = printer.PrintQueue.DefaultPrintTicket;

            // An Unknown name means a custom size built from PageSize; otherwise the named size is
            // set only when the ticket's differs.
            if (config.SizeName.Equals(PageMediaSizeName.Unknown))
            {
                ticket.PageMediaSize = new PageMediaSize(config.PageSize.Width, config.PageSize.Height);
            }
            else if(ticket.PageMediaSize.PageMediaSizeName != config.SizeName)
            {
                ticket.PageMediaSize = new PageMediaSize(config.SizeName);
            }

            // The copy count is only ever raised, so a larger count already on the queue's default
            // ticket is kept; with PrintCount 1 it is left alone.
            if (ticket.CopyCount < config.PrintCount)
            {
                ticket.CopyCount = config.PrintCount;
            }

            ticket.PageOrientation = config.Orientation;

            // Configure
            printer.PrintQueue.DefaultPrintTicket = ticket;
            // The same ticket goes to the queue default, the dialog and the user ticket, so
            // whichever one the print path reads carries these settings.
            printer.PrintTicket = ticket;
            printer.PrintQueue.UserPrintTicket = ticket;

            return printer;
        }
    }
}
