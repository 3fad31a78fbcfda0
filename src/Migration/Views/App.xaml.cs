/*
 * Declares the WPF application class with only an empty constructor.
 */
using System.Windows;

namespace Migration.Views
{
    public sealed partial class App : Application
    {
        public App()
        {
        }
    }
}
