/*
 * Main window whose start-conversion click handler hands the work to the platform selection view's
 * StartConversion.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace Migration.Views
{
    public sealed partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnStartConversionClick(object sender, RoutedEventArgs e)
        {
            platformSelectionView.StartConversion();
        }
    }
}
