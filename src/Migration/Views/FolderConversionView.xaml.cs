/*
 * A WPF user control that takes a project folder path, detects its platform and rewrites designer
 * files in a "{name}_Converter" folder under the user's Personal folder that contain the "<!--
 * Changing -->" marker. ConvertFolderAsync sorts the designer files into a convert list and a
 * revert list by platform and sets the shared file total. It then passes each file to
 * UpdateDesignerFile, which opens the file read/write through ReadCode, edits the text around each
 * marker and writes it back through SaveTextFile on the same stream. addCurrentFile reports
 * per-file progress from the shared counters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Migration.Views
{
    public sealed partial class FolderConversionView : UserControl
    {
        /// <summary>
        /// Total number of files in the current run, used as the divisor in addCurrentFile; it
        /// stays 0 until a run sets it.
        /// </summary>
        int i_FilesCount;
        /// <summary>
        /// Backing field for IsConverting.
        /// </summary>
        bool b_IgnoreChanges = false;
        /// <summary>
        /// Marker text searched for in each designer file; every occurrence is replaced in the text
        /// that is written back.
        /// </summary>
        string str_Changing = "<!-- Changing -->";
        /// <summary>
        /// Files handled so far in the current run; it is incremented before the percentage is
        /// computed.
        /// </summary>
        int n_FilesUpdated = 0;


        public FolderConversionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// While true, the input panel and the convert button are collapsed; false shows them
        /// again.
        /// </summary>
        public bool IsConverting
        {
            get
            {
                return b_IgnoreChanges;
            }
            set
            {
                b_IgnoreChanges = value;
                // The field is assigned first, so GetStatusText, which reads IsConverting, sees
                // the new value.
                statusLabel.Content = GetStatusText();
                inputPanel.Visibility = (value == true) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                convertButton.Visibility = (value == true) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }

        public string GetStatusText()
        {
            return (IsConverting == true) ? "Changing To WPF" : "Changing To WindowForms";
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            pathTextBox.Focus();
        }

        /// <summary>
        /// Passes the text box contents unchanged; ConvertFolderAsync returns at once for an empty
        /// path.
        /// </summary>
        async void btn_Convert_Click(object sender, RoutedEventArgs e)
        {
            await ConvertFolderAsync(this.pathTextBox.Text);
        }

        /// <summary>
        /// A null or empty path does nothing. An unsupported folder or a missing converter folder
        /// shows a dialog and stops, and an empty project name also stops.
        /// </summary>
        internal async Task ConvertFolderAsync(string i_ProjectPath)
        {
            if (!string.IsNullOrEmpty(i_ProjectPath))
            {
                ProjectFileHelper.PlatformType enum_Path = ProjectFileHelper.DetectPlatform(i_ProjectPath);

                if (enum_Path == ProjectFileHelper.PlatformType.None)
                {
                    await ProjectFileHelper.PromptMessageAsync("Selected folder isn't supported projects.", "Not found projects", MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                    return;
                }

                // Only Item1 of the returned tuple is used, as the project name.
                var list_Result = await ProjectFileHelper.GetParentFolderInfoAsync(this);

                string str_ProjectName = list_Result.Item1;
                if (string.IsNullOrEmpty(str_ProjectName))
                    return;

                // For example, the name "Shop" gives "Shop_Converter", looked up directly under
                // the Personal folder.
                string project = string.Format("{0}_Converter", str_ProjectName);
                var myDocument = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                var str_ExistingPath = System.IO.Path.Combine(myDocument, project);

                if (!Directory.Exists(str_ExistingPath))
                {
                    await ProjectFileHelper.PromptMessageAsync("Folder " + str_ExistingPath + " isn't found.", "Not found projects", MahApps.Metro.Controls.Dialogs.MessageDialogStyle.Affirmative, null);
                    return;
                }

                // *Designer.cs is the broader pattern: it also matches names such as
                // Form1.Designer.cs and Resources.Designer.cs.
                string[] designers_cs_WPF = Directory.GetFiles(str_ExistingPath, "*Designer.cs", SearchOption.AllDirectories);
                string[] designers_vb_WPF = Directory.GetFiles(str_ExistingPath, "*Designer.vb", SearchOption.AllDirectories);

                string[] designers_cs_WinForms = Directory.GetFiles(str_ExistingPath, "*.Designer.cs", SearchOption.AllDirectories);
                string[] designers_vb_WinForms = Directory.GetFiles(str_ExistingPath, "*.designer.vb", SearchOption.AllDirectories);

                string[] resx_cs = Directory.GetFiles(str_ExistingPath, "Resources.Designer.cs", SearchOption.AllDirectories);
                string[] resx_vb = Directory.GetFiles(str_ExistingPath, "Resources.Designer.vb", SearchOption.AllDirectories);
                string[] settings = Directory.GetFiles(str_ExistingPath, "Settings.Designer.cs", SearchOption.AllDirectories);

                List<string> list_ConvertFiles = new List<string>();
                // None has already returned, so any platform other than WinForms takes the VB
                // designer list.
                if (enum_Path == ProjectFileHelper.PlatformType.WinForms)
                {
                    list_ConvertFiles.AddRange(designers_cs_WinForms);
                }
                else
                {
                    list_ConvertFiles.AddRange(designers_vb_WinForms);
                }

                List<string> list_RevertFiles = new List<string>();
                if (enum_Path == ProjectFileHelper.PlatformType.WinForms)
                {
                    list_RevertFiles.AddRange(designers_cs_WPF);
                }
                else
                {
                    list_RevertFiles.AddRange(designers_vb_WPF);
                }

                List<string> list_Resources = new List<string>();
                list_Resources.AddRange(resx_cs);

                List<string> list_Settings = new List<string>();
                list_Settings.AddRange(settings);

                List<string> list_ResourceVb = new List<string>();
                list_ResourceVb.AddRange(resx_vb);

                // Set before the loops so addCurrentFile divides by the full total. For example, 3
                // convert files plus 1 revert file gives 4. Each run counts its files from 0.
                i_FilesCount = list_RevertFiles.Count + list_ConvertFiles.Count;
                n_FilesUpdated = 0;

                // Convert files (true) are all processed before revert files (false), one at a
                // time on the calling thread.
                foreach (var rFile in list_ConvertFiles)
                    this.UpdateDesignerFile(rFile, i_ProjectPath, true);

                foreach (var rFile in list_RevertFiles)
                    this.UpdateDesignerFile(rFile, i_ProjectPath, false);
                


                this.statusLabel.Content = "Updating Process Completed.";

                // The button stays disabled until text input re-enables it, which also resets the
                // status and the progress bar.
                convertButton.IsEnabled = false;
            }
        }

        void UpdateDesignerFile(string i_FileDesignerPath, string i_ProjectPath, bool b_Convert)
        {
            // The file is counted before it is read, so files without a marker still advance the
            // progress bar.
            addCurrentFile(i_FileDesignerPath);

            int n_ChangingIndex;
            string designer_content;

            // The returned stream stays open so that the edited text can be written back through
            // it.
            var streamReader = ReadCode(i_FileDesignerPath, out designer_content);
            string str_Result = designer_content;

            n_ChangingIndex = designer_content.IndexOf(str_Changing);
            // Without a marker, the stream is closed without writing and the file is left
            // unchanged.
            if (n_ChangingIndex < 0)
            {
                streamReader.Close();
                return;
            }
            

#region update code

            // IndexOf returns -1 once no marker remains, which ends the loop. A marker at index 0
            // skips the loop, and the unchanged text is written back.
            while (n_ChangingIndex > 0)
            {
                if (b_Convert)
                {
                    // Removes the nearest single quote at or before the marker. For "x' <!--
                    // Changing -->", the scan checks indexes 3, 2 and 1, removes the quote at 1
                    // and leaves "x <!-- Changing -->". Index 0 is never checked.
                    for (int i = n_ChangingIndex; i > 0; --i)
                    {
                        if (designer_content[i] == '\'')
                        {
                            designer_content = designer_content.Remove(i, 1);
                            break;
                        }
                    }
                }
                else
                {
                    // Finds the nearest '/' at or before the marker and removes it together with
                    // the character before it. For "a//<!--", the slash at 2 is found and
                    // Remove(1, 2) leaves "a<!--"; because i > 0, i - 1 is never negative.
                    for (int i = n_ChangingIndex; i > 0; --i)
                    {
                        if (designer_content[i] == '/')
                        {
                            designer_content = designer_content.Remove(i - 1, 2);
                            break;
                        }
                    }
                }

                // Rebuilt from the edited text on every pass, so after the loop it holds all
                // removals, with every marker replaced by the path wrapped in "#variable".
                str_Result = designer_content.Replace(str_Changing, "    #variable" + i_ProjectPath + "#    ");
                // The removal shifted the current marker left by 0 to 2 characters, so searching
                // from the old index + 1 moves on to the next marker.
                n_ChangingIndex = designer_content.IndexOf(str_Changing, n_ChangingIndex + 1);
            }

#endregion

            // Writes through the stream that ReadCode opened, then closes it.
            SaveTextFile(str_Result, streamReader);
            streamReader.Close();
        }

        void addCurrentFile(string i_FilePath)
        {
            this.statusLabel.Content = "Modify code: " + i_FilePath;
            ++n_FilesUpdated;
            // Integer truncation: the 1st of 3 files gives 33, and the 2nd of 4 gives 50. It is
            // only called from the loops, so i_FilesCount is at least 1 here.
            int precentage = (int)(((double)n_FilesUpdated / (double)i_FilesCount) * 100);
            this.progressBar.Value = precentage;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Rewrites the whole file from the start. SetLength truncates a file whose new text is
        /// shorter. A leading byte-order mark, decoded as U+FEFF, is encoded back.
        /// </summary>
        void SaveTextFile(string i_Text, FileStream i_File)
        {
            byte[] c_DataBase = Encoding.UTF8.GetBytes(i_Text);

            i_File.Seek(0, SeekOrigin.Begin);
            i_File.SetLength(c_DataBase.Length);
            i_File.Write(c_DataBase, 0, c_DataBase.Length);
        }

        /// <summary>
        /// Reads the whole file into one buffer, looping because Read may return fewer bytes than
        /// requested, and stops early if Read returns 0. The returned stream is still open, and the
        /// caller must close it.
        /// </summary>
        FileStream ReadCode(string i_TextPath, out string o_Cs_content)
        {
            int _TextLength;

            var Sr01 = File.Open(i_TextPath, FileMode.Open, FileAccess.ReadWrite);
            _TextLength = (int)Sr01.Length;

            int _TotalRead = 0, ReadByte;
            byte[] Results = new byte[_TextLength];

            while (_TextLength > 0)
            {
                ReadByte = Sr01.Read(Results, _TotalRead, _TextLength);
                if (ReadByte == 0) break;

                _TotalRead += ReadByte;
                _TextLength -= ReadByte;
            }
            
            o_Cs_content = Encoding.UTF8.GetString(Results);
            return Sr01;
        }

        void txt_ProjectFolder_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button is enabled only when FormatProductKeyInput returns true for the current
            // input.
            this.convertButton.IsEnabled = ProjectFileHelper.FormatProductKeyInput(pathTextBox, e);
        }

        /// <summary>
        /// Runs only when the button becomes enabled; disabling it leaves the completion text and
        /// the progress bar as they are.
        /// </summary>
        void btn_Convert_IsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
           bool x = (bool) e.NewValue;
           if (x) 
           {
               statusLabel.Content = GetStatusText();
               this.progressBar.Value = 0;
           }
        }
    }
}
