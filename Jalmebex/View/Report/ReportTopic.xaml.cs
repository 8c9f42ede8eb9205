/*
 * Report header section. Init fills it with the person's data, the measurement date range and the
 * print date, both dates formatted through localized format strings, and the cornea thickness of
 * each eye.
 */
using System;
using System.Windows;
using Jalmebex.DomainExt;
using Jalmebex.Util;

namespace Jalmebex.View.Report
{
    public partial class ReportTopic
    {
        /// <summary>
        /// Static, so all instances share one localizer.
        /// </summary>
        public static Localizer localizer = new Localizer();

        public ReportTopic()
        {
            InitializeComponent();
        }

        public void Init(PersonExt person, DateTime start, DateTime end, DateTime current, bool cctValues)
        {
            NameIdBlock.Text = person.PersonData;
            DateRange.Text = String.Format(localizer.CultureInfo, localizer["measurementDateRange"], start, end);
            PrintedDate.Text = String.Format(localizer.CultureInfo, localizer["printedDate"], current);
            RightEye.Text = person.RightCorneaThickness.ToString();
            LeftEye.Text = person.LeftCorneaThickness.ToString();
            // This is the only place the CCT grid is made visible. When cctValues is false, the
            // grid keeps the visibility set in markup.
            if (cctValues)
            {
                cctGrid.Visibility = Visibility.Visible;
            }
        }
    }
}
