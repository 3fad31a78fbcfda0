/*
 * A WPF user control whose hyperlink handler opens the link's absolute URI with Process.Start and
 * marks the navigation event handled.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Migration.Views
{
    public sealed partial class HyperlinkPanel : UserControl
    {
        public HyperlinkPanel()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
