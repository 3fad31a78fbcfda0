/*
 * A user control with name and folder text boxes and two converter controls, winFormsConverter and
 * wpfConverter. StartConversion asks both converters for a name and folder pair and fills the
 * boxes from the first non-empty result, with WinForms checked first. Edits to either box push the
 * current values to both converters through txf_Solution_TextChanged, which does nothing while
 * IsUpdating is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Migration.Views
{
    public sealed partial class PlatformSelectionView : UserControl
    {
        /// <summary>
        /// Set while StartConversion fills the text boxes, so the TextChanged events those
        /// assignments raise do not rebind the converters midway.
        /// </summary>
        private bool IsUpdating = false;
        /// <summary>
        /// Last seen name text, kept so nameTextBox_TextChanged can tell when the name switches
        /// between blank and non-blank.
        /// </summary>
        private string str_COMPANY = null;

        public PlatformSelectionView()
        {
            InitializeComponent();
        }

        public async void StartConversion()
        {
            if (!ProjectFileHelper.IsRunningAsAdmin())
                throw new Exception("It is only Windows can extract ProjectConverter to Visual Studio files.");

            // Set before the awaits, so edits made while the converters respond are not pushed to
            // them.
            this.IsUpdating = true;
            Tuple<string, string> winFormsResult = await this.winFormsConverter.DataBind(ProjectFileHelper.PlatformType.WinForms, this.nameTextBox.Text, this.folderTextBox.Text);
            Tuple<string, string> wpfResult = await this.wpfConverter.DataBind(ProjectFileHelper.PlatformType.WPF, this.nameTextBox.Text, this.folderTextBox.Text);
            
            bool fillingTextChanged = false;
            if (!string.IsNullOrEmpty(winFormsResult.Item1)) //判斷WinForms
            {
                this.nameTextBox.Text = winFormsResult.Item1;
                this.folderTextBox.Text = winFormsResult.Item2;
                fillingTextChanged = true;
            }
            else if (!string.IsNullOrEmpty(wpfResult.Item1))
            {
                this.nameTextBox.Text = wpfResult.Item1;
                this.folderTextBox.Text = wpfResult.Item2;
                fillingTextChanged = true;
            }

            this.IsUpdating = false;
            if (fillingTextChanged)
            {
                // The flag is already cleared, so this single call rebinds both converters once,
                // marked as changed, in place of the suppressed events.
                txf_Solution_TextChanged(true);
            }
        }

        void txf_Solution_TextChanged(bool i_Changed)
        {
            if (IsUpdating)
                return;

            this.winFormsConverter.DataBind(this.nameTextBox.Text, this.folderTextBox.Text, i_Changed);
            this.wpfConverter.DataBind(this.nameTextBox.Text, this.folderTextBox.Text, i_Changed);
        }

        void nameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // True only when the name switches between blank and non-blank: "" to "A" gives true,
            // while "A" to "AB" gives false.
            bool b_Changed = (string.IsNullOrWhiteSpace(str_COMPANY) && !string.IsNullOrWhiteSpace(nameTextBox.Text))
                || (!string.IsNullOrWhiteSpace(str_COMPANY) && string.IsNullOrWhiteSpace(nameTextBox.Text));
            txf_Solution_TextChanged(b_Changed);
            str_COMPANY = nameTextBox.Text;
        }

        void folderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Folder edits always rebind with the changed flag false.
            txf_Solution_TextChanged(false);
        }
    }
}
