/*
 * Builds the panel from its markup and sets the Version text to "LINK v. " followed by the full
 * version.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalmebex.Util;

namespace Jalmebex.View
{
    public partial class StatusPanel : UserControl
    {
        public StatusPanel()
        {
            InitializeComponent();
            Version.Text = String.Format("LINK v. {0}", LinkVersion.VersionFull);
        }
    }
}
