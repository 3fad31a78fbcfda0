// Stand-in for the MahApps.Metro library, which no registry reachable here serves. It holds only
// what ProjectConverter calls: MetroWindow, a plain WPF window, and DialogManager.ShowMessageAsync,
// which shows the message in WPF's MessageBox with the buttons that the style asks for and returns
// the answer that was picked. The button texts of MetroDialogSettings are kept but not shown, as
// MessageBox has fixed buttons.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative,
        AffirmativeAndNegativeAndSingleAuxiliary
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative,
        FirstAuxiliary
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; }

        public string NegativeButtonText { get; set; }

        public string FirstAuxiliaryButtonText { get; set; }
    }

    public static class DialogManager
    {
        /// <summary>
        /// Affirmative shows OK, AffirmativeAndNegative Yes and No, and the auxiliary style adds
        /// Cancel as its auxiliary button. A window that is null shows the box without an owner.
        /// </summary>
        public static Task<MessageDialogResult> ShowMessageAsync(MetroWindow window, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            MessageBoxButton buttons = style == MessageDialogStyle.Affirmative ? MessageBoxButton.OK
                : style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.YesNo : MessageBoxButton.YesNoCancel;
            MessageBoxResult answer = window == null
                ? MessageBox.Show(message, title, buttons)
                : MessageBox.Show(window, message, title, buttons);
            MessageDialogResult result = answer == MessageBoxResult.OK || answer == MessageBoxResult.Yes ? MessageDialogResult.Affirmative
                : answer == MessageBoxResult.Cancel ? MessageDialogResult.FirstAuxiliary : MessageDialogResult.Negative;
            return Task.FromResult(result);
        }
    }
}
