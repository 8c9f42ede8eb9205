/*
 * Splits printable measurements into report pages by the rendered height of their text and builds
 * one laid-out MeasurementList per page. InitPrinting records the print time and builds the pages
 * from all or only the selected printable rows according to PrintAll; the page accessors take
 * 1-based page numbers and read those pages, so InitPrinting has to run first. SelectedCount and
 * AllCount reach the same page split through CountPages without building lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalmebex.Domain;
using Jalmebex.DomainExt;
using Jalmebex.View.Report;

namespace Jalmebex.View
{
    public class ReportHandler
    {
        public PersonExt Person { get; set; }
        private MeasurementList list;
        private DateTime now;
        public bool PrintAll { get; set; }
        private List<MeasurementList> Pages{ get; set; }

        public ReportHandler(MeasurementList list)
        {
            this.list = list;
            PrintAll = true;
            Pages = new List<MeasurementList>();
        }

        public void InitPrinting()
        {
            // Fixed here so every page topic created later shows the same print time.
            now = DateTime.Now;
            CreatePages();
        }

        static Size MaxSize = new Size(1050, 650);
        static int MaxTextHeight = 260;

        public void CreatePages()
        {
            Pages = new List<MeasurementList>();
            // PrintAll chooses all printable rows or only the selected ones; both keep the list's
            // order.
            List<Measurement> selected = PrintAll ? list.AllPrintable.Select(m=>m.Measurement).ToList() : list.SelectedPrintable.Select(m => m.Measurement).ToList();

            CreatePage(selected);
        }

        /// <summary>
        /// Each page takes at least one measurement, so the recursion always ends.
        /// </summary>
        public void CreatePage(List<Measurement> measurements)
        {
            // An empty input still adds one page built from no measurements, while CountPages
            // gives 0 for it.
            List<Measurement> selected = MaxElements(measurements);
            Pages.Add(CreateList(selected));
            if (selected.Count < measurements.Count)
            {
                // SkipWhile drops the leading rows found in selected, which form the page's
                // prefix, and the rest go to the next page.
                CreatePage(measurements.SkipWhile(t => selected.Contains(t)).ToList());
            }
        }

        public int SelectedCount
        {
            get
            {
                return CountPages(0, list.SelectedPrintable.Select(m => m.Measurement).ToList());
            }
        }

        public int AllCount
        {
            get
            {
                return CountPages(0, list.AllPrintable.Select(m => m.Measurement).ToList());
            }
        }

        public int CountPages(int acc, List<Measurement> measurements)
        {
            List<Measurement> selected = MaxElements(measurements);

            // Only an empty list gives no rows, and it adds no page to those counted.
            if (selected.Count() == 0)
            {
                return acc;
            }
            else if (selected.Count() == measurements.Count())
            {
                return ++acc;
            }
            else
            {
                return CountPages(++acc,measurements.SkipWhile(t => selected.Contains(t)).ToList());
            }
        }

        /// <summary>
        /// Counts the longest prefix whose running height stays within the limit. Heights 100, 100
        /// and 100 against 260 give running sums 100, 200 and 300, so 2 are kept. A first item
        /// taller than the limit is kept alone.
        /// </summary>
        public List<Measurement> MaxElements(IEnumerable<Measurement> measurements)
        {
            int selectedCount = measurements.Aggregate(new List<double>(), 
                (acc, m) =>
                {
                    acc.Add(acc.LastOrDefault() + MaxHeight(m));
                    return acc;
                }).TakeWhile(c=>c <= MaxTextHeight).Count();

            return measurements.Take(Math.Max(1, selectedCount)).ToList();
        }

        /// <summary>
        /// One TextBlock reused for every measurement; each GetHeight call overwrites its text, so
        /// calls must not overlap.
        /// </summary>
        public TextBlock HeightBlock = new TextBlock { Width = 165, TextWrapping = TextWrapping.Wrap, FontSize = 12, FontFamily = new FontFamily("Arial") };

        /// <summary>
        /// A row is as tall as the tallest of its measurer and two eye-description texts.
        /// </summary>
        public double MaxHeight(Measurement m)
        {
            List<double> heights = new List<double>{
                GetHeight(m.Measurer),
                GetHeight(m.LeftEyeDescription),
                GetHeight(m.RightEyeDescription),
            };
            return heights.Max();
        }

        /// <summary>
        /// Measure, Arrange and UpdateLayout run layout on the off-screen block so ActualHeight
        /// reflects the wrapped text, with room up to 165 by 650.
        /// </summary>
        private double GetHeight(string value)
        {
            HeightBlock.Text = value;
            HeightBlock.Measure(new Size(165, 650));
            HeightBlock.Arrange(new Rect(new Point(0, 0), HeightBlock.DesiredSize));
            HeightBlock.UpdateLayout();
            return HeightBlock.ActualHeight;
        }

        /// <summary>
        /// Builds a page list from the given measurements and lays it out at the page size, so it
        /// is sized before it is printed or returned.
        /// </summary>
        public MeasurementList CreateList(List<Measurement> list)
        {
            MeasurementList printList = new MeasurementList(false);
            printList.InitPrintable(list);
            printList.Measure(MaxSize);
            printList.Arrange(new Rect(new Point(0, 0), printList.DesiredSize));
            printList.UpdateLayout();
            return printList;
        }

        public int NumberOfPages
        {
            get { return Pages.Count(); }
        }

        /// <summary>
        /// The topic shows the person, the earliest and latest timestamps among this page's rows
        /// and the print time from InitPrinting.
        /// </summary>
        public UIElement ReportTopic(int pageNumber, bool cctValues)
        {
            ReportTopic reportTopic = new ReportTopic();
            MeasurementList pageList = Pages[pageNumber - 1];
            reportTopic.Init(Person,
                        pageList.AllPrintable.Min(m=>m.Timestamp),
                        pageList.AllPrintable.Max(m=>m.Timestamp),
                        now,
                        cctValues);
            return reportTopic;
        }

        public MeasurementList ReportList(int pageNumber)
        {
            return Pages[pageNumber - 1];
        }

        public UIElement PageHeader(int pageNumber)
        {
            ReportHeader pageHeader = new ReportHeader();
            // Page header with this page's number out of NumberOfPages.
            pageHeader.SetPageNumbers(pageNumber, NumberOfPages);
            return pageHeader;
        }
    }
}
