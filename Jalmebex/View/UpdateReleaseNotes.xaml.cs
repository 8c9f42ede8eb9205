/*
 * Window that shows release notes text supplied by the caller under a localized title. Its button
 * closes the window.
 */
using System.Windows;
using Jalmebex.Util;

namespace Jalmebex.View
{
    public partial class UpdateReleaseNotes : Window
    {
        Localizer localizer = new Localizer();

        public UpdateReleaseNotes(string text)
        {
            this.InitializeComponent();
            this.Title = localizer["updateReleaseNotes"];
            ReleaseNotesText.Text = text;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
