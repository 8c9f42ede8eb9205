/*
 * Page header for reports that shows a localized page counter only when there is more than one
 * page.
 */
using System.Windows;
using System.Windows.Controls;
using Jalmebex.Util;

namespace Jalmebex.View.Report
{
    /// <summary>
    /// Interaction logic for ReportHeader.xaml
    /// </summary>
    public partial class ReportHeader : UserControl
    {        
        public static Localizer localizer = new Localizer();

        public ReportHeader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Example: page 2 of 5 fills the reportPage format with 2 and 5; for a single page the
        /// block is left as it is.
        /// </summary>
        public void SetPageNumbers(int pageNumber, int numberOfPages)
        {
            if (numberOfPages > 1)
            {
                this.PagesBlock.Visibility = Visibility.Visible;
                this.PagesBlock.Text = string.Format(localizer["reportPage"], pageNumber, numberOfPages);
            }
        }
    }
}
