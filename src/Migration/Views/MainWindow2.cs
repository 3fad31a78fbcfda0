/*
 * A WPF user control that keeps a list of change records in an XML history file beside the
 * executable and converts C#, Visual Basic, project and config files in place using those records.
 * Form handlers add, renumber and delete records through an XmlDataProvider bound to the file,
 * with _maxOneShotId holding the highest known id between calls. OnClickConvertToProjects walks
 * the collected projects and calls ProcessSingleFile for each file. ProcessSingleFile loads the
 * matching records, applies whole-text replacements, then rewrites the file line by line, with one
 * rule set per file kind. For parameter-change records, RunProjectConversion and
 * ConvertFixedArgumentCall pick the first converter whose phrase and argument count match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using System.Xml.Linq;
using MahApps.Metro.Controls.Dialogs;
using ProjectConverter.Model;
using Path = System.IO.Path;
using UserControl = System.Windows.Controls.UserControl;

namespace Migration.Views
{
    public sealed partial class MainWindow2 : UserControl
    {
        /// <summary>
        /// Highest record id known to the form. SetLastProjectDetails reads it from the last record
        /// element of the history file. ResetContentTextBoxes raises it by one to propose the next
        /// id, and deleting the highest record lowers it. TextBoxChangeIndex_TextChanged uses it as
        /// the upper bound for a target id.
        /// </summary>
        private int _maxOneShotId;
        /// <summary>
        /// Full path of the history XML file, fixed at construction from the executable folder and
        /// a resource file name. The data provider, SetLastProjectDetails and ProcessSingleFile all
        /// read this same file. Changing ProjectsRootPath later does not move it.
        /// </summary>
        private readonly string _packPath;
        /// <summary>
        /// The system temp folder. Conversion reports are written here, and
        /// OnCancelBatchOperationsClick opens it in the shell.
        /// </summary>
        private readonly string _tempPath;
        /// <summary>
        /// View model set as DataContext. It holds the projects shown in conversionListView, the
        /// root folder to scan and the folder of the current version's DLLs.
        /// </summary>
        private readonly ProjectListViewModel _projectVersionDetails;
        /// <summary>
        /// Number of projects in the current run. It is set once before the loop and is the divisor
        /// for the progress bar.
        /// </summary>
        private int _totalCountOfActualChanges;
        /// <summary>
        /// One-based position of the project being converted. It is held as a double so the
        /// progress percentage is computed without integer truncation. For example, with 4 projects
        /// the third one shows (3 - 1) * 100 / 4 = 50.
        /// </summary>
        private double _indexOfActualChange;
        /// <summary>
        /// Bound provider for the history file. Save and delete edit its Document directly.
        /// ReArrangeIndexes rewrites the file on disk and then calls Refresh so bound lists reload.
        /// </summary>
        private XmlDataProvider _xmlDataProvider;
        /// <summary>
        /// Last per-file progress text built by CurrentFileProcessDetails. WritingFiles appends the
        /// current line count to it, so it must be set before a file's line loop starts.
        /// </summary>
        private string _part2Message;
        /// <summary>
        /// True while the old-name box holds input that ProjectFileHelper.FormatProductKeyInput
        /// accepts. It is one of the three conditions that auto-check applyAllCheckBox.
        /// </summary>
        private bool _containsPart2;
        /// <summary>
        /// Same flag for the new-name box. The whole-text rename in ProcessSingleFile runs only
        /// when applyAllCheckBox ends up checked.
        /// </summary>
        private bool _containsPart3;

        public MainWindow2()
        {
            InitializeComponent();

            // Starts with the details pane at zero width and the list pane filling the row.
            // ButtonRevertClickOnClick later swaps these two widths.
            detailsPaneColumn.Width = new GridLength(0);
            listPaneColumn.Width = new GridLength(1, GridUnitType.Star);
            // A max width of zero on both splitter columns keeps the user from dragging the
            // collapsed pane open.
            firstSplitColumn.MaxWidth = secondSplitColumn.MaxWidth = 0;

            if (_projectVersionDetails == null)
            {
                _projectVersionDetails = new ProjectListViewModel
                {
                    DevelopeVisibility = Visibility.Collapsed
                };

                // The view model is the binding root for the whole control. The list view is also
                // fed its Projects collection directly.
                DataContext = _projectVersionDetails;
                conversionListView.ItemsSource = _projectVersionDetails.Projects;

                var executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);

                // With no directory there is nowhere to look for projects or the history file, so
                // construction stops with a resource message.
                if (string.IsNullOrEmpty(executingPath))
                    throw new Exception(ResourceStrings.GetString(584766848));

                _projectVersionDetails.ProjectsRootPath = new Uri(executingPath).LocalPath;

                _tempPath = Path.GetTempPath();

                // The history file name is combined with the projects root, which at this point is
                // still the executable folder.
                _packPath = Path.Combine(_projectVersionDetails.ProjectsRootPath, ResourceStrings.GetString(584766828));

                // The provider is a XAML resource looked up by a resource-string key. Pointing its
                // Source at the history file makes every control bound to it show the stored
                // records.
                _xmlDataProvider = (XmlDataProvider) Resources[ResourceStrings.GetString(584766789)];
                _xmlDataProvider.Source = new Uri(_packPath);

                // The combo boxes list every value of the two enums. Their Text is what
                // ButtonClickSaveProject stores. ProcessSingleFile parses the type back with
                // Enum.TryParse and compares the platform, case-insensitively, with the project's
                // platform.
                itemTypeComboBox.ItemsSource = Enum.GetValues(typeof (ProjectItemType)).Cast<ProjectItemType>();
                platformComboBox.ItemsSource = Enum.GetValues(typeof (ProjectFileHelper.PlatformType))
                    .Cast<ProjectFileHelper.PlatformType>();

                // Must run after _packPath is set, because it checks that file to enable the form
                // buttons and read the last id.
                SetLastProjectDetails();

                // The DLL folder defaults to the install path registered under
                // PluginHost.DefaultKey. OnButtonClickCurrentVersionDllBrowse can change it later.
                _projectVersionDetails.DllsPathCurrentVersion = ProjectFileHelper.GetInstallPath(PluginHost.DefaultKey);
            }
        }

        /// <summary>
        /// Called by ProcessSingleFile for config lines under one version code, after the current
        /// line has already been added to the output. When the line opens a matching section, it
        /// reads further lines from the same reader the caller loops over. It appends each line
        /// read to projectContent, adds the forward and rewritten forms of the key line to
        /// configEntries, and builds packUpper as the rewritten section. It returns the last line
        /// it read, so the caller continues after the consumed block.
        /// </summary>
        private string LoadVideoScripts(ProjectAnalysis project, string destinationPath, StreamReader projectReader,
            Dictionary<string, KeyValuePair<string, string>> configEntries, out string packUpper,
            ref string projectContent, ref bool isPartOne)
        {
            // packUpper is an out parameter and must be set on every path. Lines that do not open
            // a section return with it empty.
            packUpper = string.Empty;

            // A section starts only on a line that holds the first marker and not the second. Any
            // other line is returned unchanged.
            if (destinationPath.Contains(ResourceStrings.GetString(584766794)) &&
                !destinationPath.Contains(ResourceStrings.GetString(584766724)))
            {
                // The opening line is expected to contain this marker. An index of -1 would make
                // the Remove call below throw, and the caller logs that as an error for the line.
                var indexOfInput = destinationPath.IndexOf(ResourceStrings.GetString(584766705),
                    StringComparison.InvariantCultureIgnoreCase);

                // The rebuilt section begins with the text in front of the marker, keeping the
                // original indentation and opening, followed by a fixed resource string.
                packUpper = destinationPath.Remove(indexOfInput) + ResourceStrings.GetString(584766679) +
                            Environment.NewLine;

                // The reader is shared with the caller's loop, so each ReadLine here consumes a
                // line the caller will never see. At end of file ReadLine returns null, and the
                // Contains call below then throws.
                destinationPath = projectReader.ReadLine();

                projectContent += destinationPath + Environment.NewLine;

                // An optional intermediate line with this marker is kept in the section as read,
                // and the reader moves one more line.
                if (destinationPath.Contains(ResourceStrings.GetString(584766638)))
                {
                    packUpper += destinationPath + Environment.NewLine;
                    destinationPath = projectReader.ReadLine();
                    projectContent += destinationPath + Environment.NewLine;
                }

                // Only a line holding this marker opens a block to capture. Otherwise the section
                // is just the opener plus the lines already read.
                if (destinationPath.Contains(ResourceStrings.GetString(584766598)))
                {
                    try
                    {
                        // The same key line is registered twice under different resource keys.
                        // First it goes in as it stands; then it goes in with the input marker
                        // replaced. This gives ApplyReplacements both forms after the file is
                        // closed.
                        ProjectFileHelper.UpdateConfig(project, configEntries, destinationPath,
                            ResourceStrings.GetString(584766581));

                        var reverseSearchReplacement = destinationPath.Replace(ResourceStrings.GetString(584766705),
                            ResourceStrings.GetString(584766551));

                        ProjectFileHelper.UpdateConfig(project, configEntries, reverseSearchReplacement,
                            ResourceStrings.GetString(584766508));

                        packUpper += reverseSearchReplacement + Environment.NewLine;

                        while (true)
                        {
                            destinationPath = projectReader.ReadLine();
                            projectContent += destinationPath + Environment.NewLine;

                            if (destinationPath.Contains(ResourceStrings.GetString(584766465)))
                            {
                                break;
                            }

                            packUpper += destinationPath + Environment.NewLine;
                        }
                    }
                    catch (Exception exe)
                    {
                        throw new Exception(ResourceStrings.GetString(584766482) + exe.Message);
                    }
                }

                packUpper += destinationPath + Environment.NewLine;
                // The lines read above are already in projectContent one by one. The rebuilt
                // section is appended after them here.
                projectContent += packUpper;
                // Sets the caller's lineChanged flag, so the file is written back even if no other
                // line changed.
                isPartOne = true;
            }

            // Returns the input line when no section started, and otherwise the last line
            // consumed. The caller stores it back into its loop variable, and it becomes
            // previousLine.
            return destinationPath;
        }

        /// <summary>
        /// Tries the converters in a fixed order and keeps the first non-empty result, so when two
        /// of them accept the same phrase and argument count, the earlier one wins. It returns an
        /// empty string when none applies. ProcessSingleFile then tries ConvertFixedArgumentCall.
        /// wordSplitter may be null when the caller found no argument span. A converter reads its
        /// Length only after its phrase has matched, and the resulting exception is logged per
        /// line.
        /// </summary>
        private string RunProjectConversion(string searchForPhrase, ProjectFileHelper.FileKind fileKind,
            string currentLineInProject, ProjectItemRecord changedItem, string endOfMethod, string[] wordSplitter,
            string normalizedLine, string indentation)
        {
            // The result starts empty, so the first test passes and every step has the same shape,
            // which makes steps easy to reorder.
            var foundWord = string.Empty;

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertPlatformCall(searchForPhrase, fileKind, currentLineInProject, changedItem,
                    endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertTypedCall(searchForPhrase, wordSplitter, currentLineInProject, changedItem,
                    endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertCallWithArguments(searchForPhrase, wordSplitter, currentLineInProject,
                    changedItem, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertCallWithInsertedArgument(searchForPhrase, wordSplitter, currentLineInProject,
                    changedItem, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertAssignmentWithDefault(searchForPhrase, wordSplitter, normalizedLine, fileKind,
                    changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertAssignment(searchForPhrase, wordSplitter, normalizedLine, fileKind,
                    changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertAssignmentAlternate(searchForPhrase, wordSplitter, normalizedLine, fileKind,
                    changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertAssignmentWithOptionalArguments(searchForPhrase, wordSplitter, normalizedLine,
                    fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertAssignmentWithOptionalArgumentsAlternate(searchForPhrase, wordSplitter,
                    normalizedLine, fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertAssignmentWithTrailingArgument(searchForPhrase, wordSplitter, normalizedLine,
                    fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            // This converter takes neither the record nor the raw line. Its output is built only
            // from the regex target, the arguments and fixed text.
            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertToHandlerBlock(searchForPhrase, wordSplitter, normalizedLine, fileKind,
                    indentation);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertWrappedCallUpToFourArguments(searchForPhrase, wordSplitter, normalizedLine,
                    fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertWrappedCallUpToTwoArguments(searchForPhrase, wordSplitter, normalizedLine,
                    fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertWrappedCallUpToFourArgumentsAlternate(searchForPhrase, wordSplitter,
                    normalizedLine, fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertWrappedCallSingleArgument(searchForPhrase, wordSplitter, normalizedLine,
                    fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertWrappedCallSingleArgumentAlternate(searchForPhrase, wordSplitter,
                    normalizedLine, fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertWrappedCallUpToTwoArgumentsAlternate(searchForPhrase, wordSplitter,
                    normalizedLine, fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            if (string.IsNullOrEmpty(foundWord))
                foundWord = ConvertWrappedCallUpToThreeArguments(searchForPhrase, wordSplitter, normalizedLine,
                    fileKind, changedItem, indentation, currentLineInProject, endOfMethod);

            // An empty result tells the caller to try the fixed-argument variants next.
            return foundWord;
        }

        /// <summary>
        /// Matches one phrase, ignoring case, and builds a call from four parts: the code before
        /// the record's path on the raw line, the record's replacement text, a language-specific
        /// target string and the line end. For example, with the path "Old.Call(" on the line "
        /// var x = Old.Call(a);", the first part is "var x =".
        /// </summary>
        private string ConvertPlatformCall(string searchForPhrase, ProjectFileHelper.FileKind fileKind,
            string currentLine, ProjectItemRecord record, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584767454),
                StringComparison.InvariantCultureIgnoreCase))
            {
                var target = ResourceStrings.GetString(584767406);

                // Visual Basic files get a different target string from C# files. Every other file
                // kind keeps the first one.
                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    target = ResourceStrings.GetString(584767367);

                // The record path must occur on the raw line. If IndexOf returns -1, Substring
                // throws and the caller records a line error instead of a conversion.
                result = string.Format(ResourceStrings.GetString(584767388),
                    currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                    record.GetDescription(), target, lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Accepts one or two arguments. The type name is the first argument up to its first dot.
        /// For arguments "Foo.Bar" and " x", the two-argument template gets "Foo", "Foo.Bar" and "
        /// x". Arguments are split on commas without trimming, so leading spaces stay.
        /// </summary>
        private string ConvertTypedCall(string searchForPhrase, string[] arguments, string currentLine,
            ProjectItemRecord record, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584767337),
                    StringComparison.InvariantCultureIgnoreCase) &&
                (arguments.Length == 1 || arguments.Length == 2))
            {
                // The first argument is used twice: its cut-down form as the type name and its
                // full text as the value.
                var typeName = arguments[0];
                var dotIndex = typeName.IndexOf('.');

                // Without a dot the whole first argument serves as the type name.
                if (dotIndex > -1)
                    typeName = typeName.Substring(0, dotIndex);

                if (arguments.Length == 1)
                {
                    result = string.Format(ResourceStrings.GetString(584767301),
                        currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                        record.GetDescription(), typeName, arguments[0], lineEnd);
                }

                // The two Length tests exclude each other, so at most one template is used. For
                // any other count the result stays empty and the chain moves on.
                if (arguments.Length == 2)
                {
                    result = string.Format(ResourceStrings.GetString(584767325),
                        currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                        record.GetDescription(), typeName, arguments[0], arguments[1], lineEnd);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same two templates as ConvertTypedCall, with two or three plain arguments
        /// instead of a derived type name. A matching phrase with any other argument count returns
        /// empty.
        /// </summary>
        private string ConvertCallWithArguments(string searchForPhrase, string[] arguments, string currentLine,
            ProjectItemRecord record, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584767280),
                StringComparison.InvariantCultureIgnoreCase))
            {
                // The template for two arguments here is the one ConvertTypedCall uses for a
                // single argument. Its type-name slot receives the first argument.
                if (arguments.Length == 2)
                {
                    result = string.Format(ResourceStrings.GetString(584767301),
                        currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                        record.GetDescription(), arguments[0], arguments[1], lineEnd);
                }

                if (arguments.Length == 3)
                {
                    result = string.Format(ResourceStrings.GetString(584767325),
                        currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                        record.GetDescription(), arguments[0], arguments[1], arguments[2], lineEnd);
                }
            }

            return result;
        }

        /// <summary>
        /// Needs exactly four arguments and places a fixed resource value between the second and
        /// third.
        /// </summary>
        private string ConvertCallWithInsertedArgument(string searchForPhrase, string[] arguments,
            string currentLine, ProjectItemRecord record, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584767247),
                    StringComparison.InvariantCultureIgnoreCase) &&
                arguments.Length == 4)
            {
                // This template is shared with the seven-argument case of
                // ConvertFixedArgumentCall.
                result = string.Format(ResourceStrings.GetString(584767201),
                    currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                    record.GetDescription(), arguments[0], arguments[1], ResourceStrings.GetString(584767182),
                    arguments[2], arguments[3], lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Shared by the assignment and wrapped-call converters. It runs a resource regex over the
        /// stripped line and returns a named group of the first match, the group name also being a
        /// resource string. A missing group gives an empty string.
        /// </summary>
        private static string GetFirstMatchTarget(string normalizedLine, int patternId, int errorId)
        {
            var matches = Regex.Matches(normalizedLine, ResourceStrings.GetString(patternId));

            // The phrase has already matched, so a line without the expected target is an error,
            // not a reason to try the next converter. The caller logs the message for that line.
            if (matches.Count == 0)
                throw new Exception(ResourceStrings.GetString(errorId));

            return matches[0].Groups[ResourceStrings.GetString(584767076)].ToString();
        }

        /// <summary>
        /// The assignment converters match their phrase case-sensitively, unlike the first four
        /// converters. This one needs exactly two arguments and produces two statements: the
        /// converted call with a third fixed value, then a fixed follow-up statement at the same
        /// indentation.
        /// </summary>
        private string ConvertAssignmentWithDefault(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584767149), StringComparison.InvariantCulture) &&
                arguments.Length == 2)
            {
                // The target is the name the line assigns to. It is taken from the stripped line,
                // where a resource fragment has been removed.
                var target = GetFirstMatchTarget(normalizedLine, 584767163, 584767083);
                string[] values;

                if (fileKind == ProjectFileHelper.FileKind.CSharp)
                {
                    values = new[] {target, arguments[0], ResourceStrings.GetString(584767018)};
                }
                else
                {
                    // For Visual Basic the record's replacement text is overwritten. Records are
                    // rebuilt for each file, but within a file every later line sees this new
                    // text.
                    record.SetDescription(ResourceStrings.GetString(584767039));
                    values = new[] {target, arguments[0], ResourceStrings.GetString(584767005)};
                }

                // The prefix is cut at the target followed directly by the path on the raw line.
                // The target comes from the stripped line, so both must touch on the raw line as
                // well, or IndexOf gives -1 and Substring throws.
                result = string.Format(ResourceStrings.GetString(584767974), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), values[0], values[1], values[2], lineEnd, Environment.NewLine,
                    indentation, ResourceStrings.GetString(584767957), lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Two-argument assignment with two values and the two-statement template it shares with
        /// ConvertAssignmentAlternate.
        /// </summary>
        private string ConvertAssignment(string searchForPhrase, string[] arguments, string normalizedLine,
            ProjectFileHelper.FileKind fileKind, ProjectItemRecord record, string indentation, string currentLine,
            string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584767908), StringComparison.InvariantCulture) &&
                arguments.Length == 2)
            {
                var target = GetFirstMatchTarget(normalizedLine, 584767933, 584767897);
                var values = new[] {target, arguments[0]};

                // Visual Basic files take the same replacement text as
                // ConvertAssignmentWithDefault. C# keeps the stored text.
                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584767039));

                result = string.Format(ResourceStrings.GetString(584767835), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), values[0], values[1], lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584767957), lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Same shape and template as ConvertAssignment. Only the phrase, regex, Visual Basic text
        /// and follow-up statement differ.
        /// </summary>
        private string ConvertAssignmentAlternate(string searchForPhrase, string[] arguments, string normalizedLine,
            ProjectFileHelper.FileKind fileKind, ProjectItemRecord record, string indentation, string currentLine,
            string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584767744), StringComparison.InvariantCulture) &&
                arguments.Length == 2)
            {
                var target = GetFirstMatchTarget(normalizedLine, 584767763, 584767729);
                var values = new[] {target, arguments[0]};

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584767669));

                result = string.Format(ResourceStrings.GetString(584767835), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), values[0], values[1], lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584767627), lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Accepts two or five arguments. With two, it uses the three-value template. With five, it
        /// adds the second to fourth arguments after a fixed value and uses a wider template. Both
        /// forms end with the same follow-up statement.
        /// </summary>
        private string ConvertAssignmentWithOptionalArguments(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            // A phrase match with three or four arguments returns empty and lets the later
            // converters try.
            if (searchForPhrase.Equals(ResourceStrings.GetString(584767642), StringComparison.InvariantCulture) &&
                (arguments.Length == 2 || arguments.Length == 5))
            {
                var target = GetFirstMatchTarget(normalizedLine, 584767604, 584767573);

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584767496));

                // Both branches keep the first argument and the fixed resource value as the second
                // and third values.
                if (arguments.Length == 2)
                {
                    var values = new[] {target, arguments[0], ResourceStrings.GetString(584768489)};

                    result = string.Format(ResourceStrings.GetString(584767974), indentation,
                        currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                        record.GetDescription(), values[0], values[1], values[2], lineEnd, Environment.NewLine,
                        indentation, ResourceStrings.GetString(584768460), lineEnd);
                }

                // Five arguments map to values 3 to 5 as arguments[1], arguments[2] and
                // arguments[3].
                if (arguments.Length == 5)
                {
                    var values = new[]
                    {
                        target, arguments[0], ResourceStrings.GetString(584768489), arguments[1], arguments[2],
                        arguments[3]
                    };

                    result = string.Format(ResourceStrings.GetString(584768479), indentation,
                        currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                        record.GetDescription(), values[0], values[1], values[2], values[3], values[4], values[5],
                        lineEnd, Environment.NewLine, indentation, ResourceStrings.GetString(584768460), lineEnd);
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of ConvertAssignmentWithOptionalArguments with its own phrase, regex and Visual
        /// Basic text. Its follow-up statement is the one ConvertAssignmentWithDefault emits.
        /// </summary>
        private string ConvertAssignmentWithOptionalArgumentsAlternate(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584768412), StringComparison.InvariantCulture) &&
                (arguments.Length == 2 || arguments.Length == 5))
            {
                var target = GetFirstMatchTarget(normalizedLine, 584768366, 584768335);

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584768258));

                if (arguments.Length == 2)
                {
                    var values = new[] {target, arguments[0], ResourceStrings.GetString(584768489)};

                    result = string.Format(ResourceStrings.GetString(584767974), indentation,
                        currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                        record.GetDescription(), values[0], values[1], values[2], lineEnd, Environment.NewLine,
                        indentation, ResourceStrings.GetString(584767957), lineEnd);
                }

                if (arguments.Length == 5)
                {
                    var values = new[]
                    {
                        target, arguments[0], ResourceStrings.GetString(584768489), arguments[1], arguments[2],
                        arguments[3]
                    };

                    result = string.Format(ResourceStrings.GetString(584768227),
                        currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                        record.GetDescription(), values[0], values[1], values[2], values[3], values[4], values[5],
                        lineEnd, Environment.NewLine, indentation, ResourceStrings.GetString(584767957), lineEnd);
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts any count above two. The output uses the target, the first argument and a fixed
        /// value, and then emits its own follow-up statement.
        /// </summary>
        private string ConvertAssignmentWithTrailingArgument(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            // A line with two or fewer arguments falls through to the next converter.
            if (searchForPhrase.Equals(ResourceStrings.GetString(584768164), StringComparison.InvariantCulture) &&
                arguments.Length > 2)
            {
                var target = GetFirstMatchTarget(normalizedLine, 584768178, 584768159);
                var values = new[] {target, arguments[0], ResourceStrings.GetString(584768094)};

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584768032));

                result = string.Format(ResourceStrings.GetString(584767974), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), values[0], values[1], values[2], lineEnd, Environment.NewLine,
                    indentation, ResourceStrings.GetString(584768013), lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Needs exactly three arguments and builds a multi-line block: five fixed lines, each at
        /// the current indentation, followed by lines built from the target and the arguments. C#
        /// and Visual Basic use separate fixed text but the same outer template.
        /// </summary>
        private string ConvertToHandlerBlock(string searchForPhrase, string[] arguments, string normalizedLine,
            ProjectFileHelper.FileKind fileKind, string indentation)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584768028), StringComparison.InvariantCulture) &&
                arguments.Length == 3)
            {
                var target = GetFirstMatchTarget(normalizedLine, 584769022, 584768943);

                // The last argument ends with the line-end string that ProcessSingleFile uses for
                // the file's language, so the built statement closes like other lines of that
                // language.
                if (fileKind == ProjectFileHelper.FileKind.CSharp)
                {
                    result = string.Format(ResourceStrings.GetString(584768882),
                        indentation, ResourceStrings.GetString(584768749), Environment.NewLine,
                        indentation, ResourceStrings.GetString(584768720), Environment.NewLine,
                        indentation, ResourceStrings.GetString(584768653), Environment.NewLine,
                        indentation, ResourceStrings.GetString(584768624), Environment.NewLine,
                        indentation, ResourceStrings.GetString(584768551),
                        target, ResourceStrings.GetString(584769524),
                        target, ResourceStrings.GetString(584769478),
                        target + ResourceStrings.GetString(584769497),
                        target, ResourceStrings.GetString(584769440),
                        arguments[0], ResourceStrings.GetString(584769428),
                        arguments[1] + ResourceStrings.GetString(584769497),
                        arguments[2] + ResourceStrings.GetString(584769350),
                        Environment.NewLine, indentation, target, ResourceStrings.GetString(584769353));
                }
                else
                {
                    // The Visual Basic branch passes its arguments in the same positions, so the
                    // outer template serves both languages.
                    result = string.Format(ResourceStrings.GetString(584768882),
                        indentation, ResourceStrings.GetString(584769314), Environment.NewLine,
                        indentation, ResourceStrings.GetString(584769311), Environment.NewLine,
                        indentation, ResourceStrings.GetString(584769224), Environment.NewLine,
                        indentation, ResourceStrings.GetString(584769215), Environment.NewLine,
                        indentation, ResourceStrings.GetString(584769122),
                        target, ResourceStrings.GetString(584769075),
                        target, ResourceStrings.GetString(584769037),
                        target + ResourceStrings.GetString(584769497),
                        target, ResourceStrings.GetString(584769440),
                        arguments[0], ResourceStrings.GetString(584761828),
                        arguments[1] + ResourceStrings.GetString(584769497),
                        arguments[2] + ResourceStrings.GetString(584761814),
                        Environment.NewLine, indentation, target, ResourceStrings.GetString(584761822));
                }
            }

            return result;
        }

        /// <summary>
        /// One of seven wrapped-call converters that share one template and differ only in phrase,
        /// regex, Visual Basic text, accepted argument counts and two fixed statements. Each emits
        /// three statements: the converted call with the re-joined arguments, a fixed statement,
        /// and a final statement that mentions the target.
        /// </summary>
        private string ConvertWrappedCallUpToFourArguments(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            // This variant accepts one to four arguments. Any other count returns empty.
            if (searchForPhrase.Equals(ResourceStrings.GetString(584761776), StringComparison.InvariantCulture) &&
                (arguments.Length == 1 || arguments.Length == 2 || arguments.Length == 3 || arguments.Length == 4))
            {
                var target = GetFirstMatchTarget(normalizedLine, 584761728, 584761703);

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584761688));

                // Arguments were split on commas by the caller and are re-joined here with the
                // separator string that ConvertToHandlerBlock also uses.
                var joinedArguments = string.Join(ResourceStrings.GetString(584769497), arguments);

                // Every line after the first starts on a new line at the original indentation, and
                // each statement closes with the language's line end.
                result = string.Format(ResourceStrings.GetString(584761663), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), joinedArguments, lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584761578), lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584761541), target, lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Wrapped-call variant for one or two arguments.
        /// </summary>
        private string ConvertWrappedCallUpToTwoArguments(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584761552), StringComparison.InvariantCulture) &&
                (arguments.Length == 1 || arguments.Length == 2))
            {
                var target = GetFirstMatchTarget(normalizedLine, 584761504, 584761479);

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584761464));

                var joinedArguments = string.Join(ResourceStrings.GetString(584769497), arguments);

                result = string.Format(ResourceStrings.GetString(584761663), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), joinedArguments, lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584761438), lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584761384), target, lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Wrapped-call variant for one to four arguments, with its own phrase and fixed
        /// statements.
        /// </summary>
        private string ConvertWrappedCallUpToFourArgumentsAlternate(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584761350), StringComparison.InvariantCulture) &&
                (arguments.Length == 1 || arguments.Length == 2 || arguments.Length == 3 || arguments.Length == 4))
            {
                var target = GetFirstMatchTarget(normalizedLine, 584761366, 584762357);

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584762286));

                var joinedArguments = string.Join(ResourceStrings.GetString(584769497), arguments);

                result = string.Format(ResourceStrings.GetString(584761663), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), joinedArguments, lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584762253), lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584762268), target, lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Wrapped-call variant for exactly one argument, so the join returns that argument
        /// unchanged.
        /// </summary>
        private string ConvertWrappedCallSingleArgument(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584762219), StringComparison.InvariantCulture) &&
                arguments.Length == 1)
            {
                var target = GetFirstMatchTarget(normalizedLine, 584762234, 584762200);

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584762140));

                var joinedArguments = string.Join(ResourceStrings.GetString(584769497), arguments);

                result = string.Format(ResourceStrings.GetString(584761663), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), joinedArguments, lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584762109), lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584762063), target, lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Wrapped-call variant for one to three arguments. It is the last converter
        /// RunProjectConversion tries.
        /// </summary>
        private string ConvertWrappedCallUpToThreeArguments(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584762021), StringComparison.InvariantCulture) &&
                (arguments.Length == 1 || arguments.Length == 2 || arguments.Length == 3))
            {
                var target = GetFirstMatchTarget(normalizedLine, 584762032, 584762002);

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584761938));

                var joinedArguments = string.Join(ResourceStrings.GetString(584769497), arguments);

                result = string.Format(ResourceStrings.GetString(584761663), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), joinedArguments, lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584761916), lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584761871), target, lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Wrapped-call variant for one or two arguments, tried before the three-argument variant.
        /// </summary>
        private string ConvertWrappedCallUpToTwoArgumentsAlternate(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584761882), StringComparison.InvariantCulture) &&
                (arguments.Length == 1 || arguments.Length == 2))
            {
                var target = GetFirstMatchTarget(normalizedLine, 584762869, 584762827);

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584762767));

                var joinedArguments = string.Join(ResourceStrings.GetString(584769497), arguments);

                result = string.Format(ResourceStrings.GetString(584761663), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), joinedArguments, lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584762735), lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584762744), target, lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Wrapped-call variant for exactly one argument, tried after the first single-argument
        /// variant.
        /// </summary>
        private string ConvertWrappedCallSingleArgumentAlternate(string searchForPhrase, string[] arguments,
            string normalizedLine, ProjectFileHelper.FileKind fileKind, ProjectItemRecord record,
            string indentation, string currentLine, string lineEnd)
        {
            var result = string.Empty;

            if (searchForPhrase.Equals(ResourceStrings.GetString(584762705), StringComparison.InvariantCulture) &&
                arguments.Length == 1)
            {
                var target = GetFirstMatchTarget(normalizedLine, 584762659, 584762624);

                if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                    record.SetDescription(ResourceStrings.GetString(584762567));

                var joinedArguments = string.Join(ResourceStrings.GetString(584769497), arguments);

                result = string.Format(ResourceStrings.GetString(584761663), indentation,
                    currentLine.Substring(0, currentLine.IndexOf(target + record.GetPath())).Trim(),
                    record.GetDescription(), joinedArguments, lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584762535), lineEnd, Environment.NewLine, indentation,
                    ResourceStrings.GetString(584762545), target, lineEnd);
            }

            return result;
        }

        /// <summary>
        /// Tried after RunProjectConversion returns empty. Four suffixes each give one expected
        /// phrase, compared without case. Under a matching phrase, four arguments always use the
        /// generic two-value template. Each suffix also has one longer argument count with its own
        /// template: 11 for the first suffix, 7 for the second, 6 for the third and 9 for the
        /// fourth. Returns empty when no phrase or count fits.
        /// </summary>
        private string ConvertFixedArgumentCall(string searchForPhrase, string[] arguments, string currentLine,
            ProjectItemRecord record, string lineEnd)
        {
            var result = string.Empty;
            var suffix = string.Empty;

            // The loop does not stop on a match. Each pass compares its own phrase, and only the
            // passes whose phrase matches can set the result.
            for (var variant = 0; variant < 4; variant++)
            {
                switch (variant)
                {
                    case 0:
                        suffix = ResourceStrings.GetString(584762511);
                        break;
                    case 1:
                        suffix = ResourceStrings.GetString(584762515);
                        break;
                    case 2:
                        suffix = ResourceStrings.GetString(584762471);
                        break;
                    case 3:
                        suffix = ResourceStrings.GetString(584762475);
                        break;
                }

                // The same format string gives all four phrases, with only the suffix changed.
                var expectedPhrase = string.Format(ResourceStrings.GetString(584762495), suffix);

                if (!searchForPhrase.Equals(expectedPhrase, StringComparison.InvariantCultureIgnoreCase))
                    continue;

                // Four arguments are valid under every suffix and pass only the first two on.
                if (arguments.Length == 4)
                {
                    result = string.Format(ResourceStrings.GetString(584767301),
                        currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                        record.GetDescription(), arguments[0], arguments[1], lineEnd);
                }

                // The suffix is compared again to pick the wider template. For example, under the
                // first suffix with 11 arguments, arguments 0 to 8 go into the call.
                if (suffix == ResourceStrings.GetString(584762511) && arguments.Length == 11)
                {
                    result = string.Format(ResourceStrings.GetString(584762445),
                        currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                        record.GetDescription(), arguments[0], arguments[1], arguments[2], arguments[3],
                        arguments[4], arguments[5], arguments[6], arguments[7], arguments[8], lineEnd);
                }

                if (suffix == ResourceStrings.GetString(584762475) && arguments.Length == 9)
                {
                    result = string.Format(ResourceStrings.GetString(584762368),
                        currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                        record.GetDescription(), arguments[0], arguments[1], arguments[2], arguments[3],
                        arguments[4], arguments[5], arguments[6], lineEnd);
                }

                if (suffix == ResourceStrings.GetString(584762515) && arguments.Length == 7)
                {
                    result = string.Format(ResourceStrings.GetString(584767201),
                        currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                        record.GetDescription(), arguments[0], arguments[1], arguments[2], arguments[3],
                        arguments[4], lineEnd);
                }

                if (suffix == ResourceStrings.GetString(584762471) && arguments.Length == 6)
                {
                    result = string.Format(ResourceStrings.GetString(584763379),
                        currentLine.Substring(0, currentLine.IndexOf(record.GetPath())).Trim(),
                        record.GetDescription(), arguments[0], arguments[1], arguments[2], arguments[3], lineEnd);
                }
            }

            return result;
        }

        /// <summary>
        /// Config-section reader for the second version code. It works like LoadVideoScripts but
        /// opens on a single marker, replaces a different marker and registers under different
        /// keys. It also records the section's opening in bindingEntries before reading on. It
        /// returns the last line it consumed from the shared reader.
        /// </summary>
        private string LoadBindingScripts(ProjectAnalysis project, string destinationPath, StreamReader projectReader,
            Dictionary<string, KeyValuePair<string, string>> configEntries,
            Dictionary<string, KeyValuePair<string, string>> bindingEntries, out string packUpper,
            ref string projectContent, ref bool isPartOne)
        {
            packUpper = string.Empty;

            // A line without this marker is returned unchanged with an empty packUpper.
            if (destinationPath.Contains(ResourceStrings.GetString(584763357)))
            {
                var indexOfInput = destinationPath.IndexOf(ResourceStrings.GetString(584763267),
                    StringComparison.InvariantCultureIgnoreCase);

                packUpper = destinationPath.Remove(indexOfInput) + ResourceStrings.GetString(584763237) +
                            Environment.NewLine;

                // The opening built so far goes into bindingEntries before any further line is
                // read, so it is recorded even if no block follows.
                ProjectFileHelper.UpdateBinding(project, bindingEntries, packUpper,
                    ResourceStrings.GetString(584763201));

                destinationPath = projectReader.ReadLine();
                projectContent += destinationPath + Environment.NewLine;

                if (destinationPath.Contains(ResourceStrings.GetString(584766638)))
                {
                    packUpper += destinationPath + Environment.NewLine;
                    destinationPath = projectReader.ReadLine();
                    projectContent += destinationPath + Environment.NewLine;
                }

                // As in LoadVideoScripts, a block is copied only when the next line holds the
                // block marker. Lines up to the end marker go into packUpper.
                if (destinationPath.Contains(ResourceStrings.GetString(584763170)))
                {
                    try
                    {
                        // The raw key line and its rewritten form are stored under two resource
                        // keys. ApplyReplacements receives them after the stream is closed.
                        ProjectFileHelper.UpdateConfig(project, configEntries, destinationPath,
                            ResourceStrings.GetString(584766508));

                        var reverseSearchReplacement = destinationPath.Replace(ResourceStrings.GetString(584763267),
                            ResourceStrings.GetString(584763157));

                        ProjectFileHelper.UpdateConfig(project, configEntries, reverseSearchReplacement,
                            ResourceStrings.GetString(584763201));

                        packUpper += reverseSearchReplacement + Environment.NewLine;

                        while (true)
                        {
                            destinationPath = projectReader.ReadLine();
                            projectContent += destinationPath + Environment.NewLine;

                            if (destinationPath.Contains(ResourceStrings.GetString(584766465)))
                            {
                                break;
                            }

                            packUpper += destinationPath + Environment.NewLine;
                        }
                    }
                    catch (Exception exe)
                    {
                        throw new Exception(ResourceStrings.GetString(584763127) + exe.Message);
                    }
                }

                packUpper += destinationPath + Environment.NewLine;
                projectContent += packUpper;
                isPartOne = true;
            }

            // The returned line replaces the caller's loop variable, so the caller goes on after
            // the last consumed line.
            return destinationPath;
        }

        /// <summary>
        /// Project-file rule for one version code. It returns the rewritten line, or an empty
        /// string when nothing applies; the caller then keeps the original. changeDescription uses
        /// the shared before/after template with a label per case.
        /// </summary>
        private string ReplaceReferenceLine(string currentLine, out string changeDescription)
        {
            var result = string.Empty;
            changeDescription = string.Empty;

            // Empty lines never change, so empty lines keep their place in the output.
            if (currentLine.Length > 0)
            {
                // The first marker is swapped for a new string. The second case is checked only
                // when this one is absent.
                if (currentLine.Contains(ResourceStrings.GetString(584763015)))
                {
                    result = currentLine.Replace(ResourceStrings.GetString(584763015),
                        ResourceStrings.GetString(584763039));

                    changeDescription = string.Format(ResourceStrings.GetString(584762998),
                        ResourceStrings.GetString(584762965), currentLine.Trim(), result.Trim(), Environment.NewLine);
                }
                else if (currentLine.Contains(ResourceStrings.GetString(584762901)))
                {
                    // A line with the second marker has a set of resource fragments removed, one
                    // after another. Each Replace removes every occurrence of its fragment.
                    result = currentLine.Replace(ResourceStrings.GetString(584763879), string.Empty);
                    result = result.Replace(ResourceStrings.GetString(584763902), string.Empty);
                    result = result.Replace(ResourceStrings.GetString(584763862), string.Empty);
                    result = result.Replace(ResourceStrings.GetString(584763822), string.Empty);
                    result = result.Replace(ResourceStrings.GetString(584763783), string.Empty);
                    result = result.Replace(ResourceStrings.GetString(584763804), string.Empty);
                    result = result.Replace(ResourceStrings.GetString(584763862), string.Empty);
                    result = result.Replace(ResourceStrings.GetString(584763822), string.Empty);

                    changeDescription = string.Format(ResourceStrings.GetString(584762998),
                        ResourceStrings.GetString(584763754), currentLine.Trim(), result.Trim(), Environment.NewLine);
                }
            }

            return result;
        }

        /// <summary>
        /// Project-file rule for the other version code. It replaces an old version fragment with a
        /// new one on lines that hold a required marker. Lines that already contain the new
        /// fragment are excluded, so a second run leaves converted lines alone.
        /// </summary>
        private string ReplaceVersionLine(string currentLine, out string changeDescription)
        {
            var result = string.Empty;
            changeDescription = string.Empty;

            // All three tests must hold. Otherwise the caller gets an empty result and writes the
            // line as it was.
            if (currentLine.Length > 0 && currentLine.Contains(ResourceStrings.GetString(584763737)) &&
                currentLine.Contains(ResourceStrings.GetString(584763711)) &&
                !currentLine.Contains(ResourceStrings.GetString(584763651)))
            {
                var index = currentLine.IndexOf(ResourceStrings.GetString(584763711),
                    StringComparison.InvariantCulture);

                // An old fragment at index 0 is not replaced, because only positions after the
                // start count.
                if (index > 0)
                {
                    // Every occurrence on the line is replaced, not only the first one found.
                    result = currentLine.Replace(ResourceStrings.GetString(584763711),
                        ResourceStrings.GetString(584763651));

                    changeDescription = string.Format(ResourceStrings.GetString(584762998),
                        ResourceStrings.GetString(584763667), currentLine.Trim(), result.Trim(), Environment.NewLine);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the id of the last record element in document order. ReArrangeIndexes sorts by id
        /// and new records are appended, so this is normally the highest id. With no history file,
        /// the form buttons that need one are disabled and _maxOneShotId keeps its value.
        /// </summary>
        private void SetLastProjectDetails()
        {
            XDocument xml;
            XElement lastChange;
            string strChangeId;
            // Every button that reads or writes the history file depends on this check.
            var isChangesAvailable = File.Exists(_packPath);
            if (!isChangesAvailable)
            {
                saveFileButton.IsEnabled =
                    deleteEntryButton.IsEnabled =
                        newEntryButton.IsEnabled =
                            generateReportButton.IsEnabled = false;
            }
            else
            {
                xml = XDocument.Load(_packPath);

                // Last throws when the root has no record elements, so an existing file is
                // expected to hold at least one record.
                lastChange = xml.Root.Elements(ResourceStrings.GetString(584763564)).Last();

                strChangeId = lastChange.Element(ResourceStrings.GetString(584765475)).Value;

                // A non-numeric id makes TryParse set _maxOneShotId to 0.
                int.TryParse(strChangeId, out _maxOneShotId);
            }
        }

        /// <summary>
        /// Works on the provider's in-memory document, not the file on disk.
        /// </summary>
        private XmlNode GetRootNode()
        {
            var xDoc = _xmlDataProvider.Document;
            var xRoot = xDoc.SelectSingleNode(ResourceStrings.GetString(584763582));

            return xRoot;
        }

        /// <summary>
        /// Finds the record whose id equals the id text box by building an XPath from two resource
        /// pieces around the box text. The box is expected to hold a plain number. SelectSingleNode
        /// returns null when no record matches.
        /// </summary>
        private XmlNode GetNodeForCurrentItem()
        {
            var xRoot = GetRootNode();
            var currentNodeIndex = ResourceStrings.GetString(584763541) +
                                   entryIdTextBox.Text +
                                   ResourceStrings.GetString(584763501);

            var currentNode = xRoot.SelectSingleNode(currentNodeIndex);

            return currentNode;
        }

        /// <summary>
        /// Returns the id stored in the record's first child, or -1 when no record has the box's
        /// id. The first child is the id element, because ButtonClickSaveProject appends it first.
        /// </summary>
        private int GetCurrentItemIndexBasedOnIndexTextBox()
        {
            var currentNode = GetNodeForCurrentItem();

            if (currentNode != null)
            {
                // Convert.ToInt32 throws on non-numeric text, so a record with a broken id ends
                // the handler with an exception.
                return Convert.ToInt32(currentNode.FirstChild.InnerText);
            }
            return -1;
        }

        /// <summary>
        /// Appends a new record when the id in the box is not in the document yet. Children go in a
        /// fixed order: id, version, platform, type, before, after, additional. If the id exists,
        /// nothing is built; the last id is re-read and the document is saved as it stands. The
        /// file is saved in both cases.
        /// </summary>
        private void ButtonClickSaveProject(object sender, RoutedEventArgs e)
        {
            // The save target is the local file behind the provider's Source URI, which is the
            // history file.
            var xMlOriginalSource = _xmlDataProvider.Source.LocalPath;
            var xDoc = _xmlDataProvider.Document;

            var xRoot = xDoc.SelectSingleNode(ResourceStrings.GetString(584763582));
            var currentNodeIndex = ResourceStrings.GetString(584763541) +
                                   entryIdTextBox.Text +
                                   ResourceStrings.GetString(584763501);

            var currentNode = xRoot.SelectSingleNode(currentNodeIndex);

            // The new record is appended at the end. SetLastProjectDetails reads the last element,
            // and ResetContentTextBoxes already proposed max + 1 as its id.
            if (currentNode == null)
            {
                XmlNode xNewChangesItem = xDoc.CreateElement(ResourceStrings.GetString(584763564));
                XmlNode xId = xDoc.CreateElement(ResourceStrings.GetString(584765475));
                XmlNode xVersion = xDoc.CreateElement(ResourceStrings.GetString(584763509));
                XmlNode xPlatform = xDoc.CreateElement(ResourceStrings.GetString(584763515));
                XmlNode xType = xDoc.CreateElement(ResourceStrings.GetString(584763464));
                XmlNode xBefore = xDoc.CreateElement(ResourceStrings.GetString(584763485));
                XmlNode xAfter = xDoc.CreateElement(ResourceStrings.GetString(584763426));
                XmlNode xAdditional = xDoc.CreateElement(ResourceStrings.GetString(584763443));

                xId.InnerText = entryIdTextBox.Text;
                xVersion.InnerText = versionTextBox.Text;
                xPlatform.InnerText = platformComboBox.Text;
                xType.InnerText = itemTypeComboBox.Text;
                xBefore.InnerText = oldValueTextBox.Text;
                xAfter.InnerText = newValueTextBox.Text;
                xAdditional.InnerText = detailTextBox.Text;

                // The id must stay the first child. GetCurrentItemIndexBasedOnIndexTextBox,
                // DeleteCurrentHistoricalItem and UpdateProjectConverterItem all read FirstChild
                // as the id.
                xNewChangesItem.AppendChild(xId);
                xNewChangesItem.AppendChild(xVersion);
                xNewChangesItem.AppendChild(xPlatform);
                xNewChangesItem.AppendChild(xType);
                xNewChangesItem.AppendChild(xBefore);
                xNewChangesItem.AppendChild(xAfter);
                xNewChangesItem.AppendChild(xAdditional);

                xRoot.AppendChild(xNewChangesItem);
            }
            else
            {
                // _maxOneShotId is not advanced on this branch or when a new record is appended.
                // The value proposed by ResetContentTextBoxes already accounts for the new id.
                SetLastProjectDetails();
            }

            _xmlDataProvider.Document.Save(xMlOriginalSource);
        }

        /// <summary>
        /// Asks for confirmation, then deletes the record whose id is in the box. If no record has
        /// that id, a message is shown and nothing changes.
        /// </summary>
        private async void ButtonRevertClick(object sender, RoutedEventArgs e)
        {
            var confirmationResult = await ProjectFileHelper.PromptMessageAsync(
                ResourceStrings.GetString(584765482),
                ResourceStrings.GetString(584765467),
                MessageDialogStyle.AffirmativeAndNegative, null);

            // Any answer other than Affirmative, including a closed dialog, cancels the delete.
            if (confirmationResult != MessageDialogResult.Affirmative) return;

            // The "index" here is the record's id value, which DeleteCurrentHistoricalItem uses to
            // shift the higher ids.
            var currentItemIndex = GetCurrentItemIndexBasedOnIndexTextBox();

            if (currentItemIndex != -1)
            {
                DeleteCurrentHistoricalItem(currentItemIndex);
            }
            else
            {
                await ProjectFileHelper.PromptMessageAsync(ResourceStrings.GetString(584766461),
                    ResourceStrings.GetString(584766418), MessageDialogStyle.Affirmative, null);
            }
        }

        /// <summary>
        /// Removes the record with the box's id and saves. Unless it was the highest id, every
        /// higher id is lowered by one so the ids stay contiguous, and the file is then resorted
        /// and re-read. For example, with ids 1 to 5, deleting 3 turns 4 into 3 and 5 into 4, and
        /// the new highest id is 4.
        /// </summary>
        private void DeleteCurrentHistoricalItem(int currentIndex)
        {
            var currentNode = GetNodeForCurrentItem();

            if (currentNode == null) return;

            // The id is read before the node is detached, so it can be compared with _maxOneShotId
            // afterwards.
            var currentValue = Convert.ToInt32(currentNode.FirstChild.InnerText);

            var xRoot = GetRootNode();
            xRoot.RemoveChild(currentNode);

            var localFilePath = _xmlDataProvider.Source.LocalPath;
            // The removal is saved first, so the fresh document loaded below no longer contains
            // the deleted record.
            _xmlDataProvider.Document.Save(localFilePath);

            // Removing the highest id leaves no ids to shift, and the next lower id is the highest.
            if (currentValue == _maxOneShotId)
            {
                _maxOneShotId = currentValue - 1;
                return;
            }

            // The id shift is done on a separate document loaded from disk. The provider's
            // document does not see it until ReArrangeIndexes calls Refresh.
            var xDocument = new XmlDocument();
            xDocument.Load(localFilePath);

            foreach (XmlNode node in xDocument.GetElementsByTagName(ResourceStrings.GetString(584763564)))
            {
                if (node.FirstChild == null) continue;

                currentValue = Convert.ToInt32(node.FirstChild.InnerText);

                // Only ids above the deleted one move down. Lower ids and nodes without children
                // are left as they are.
                if (currentValue > currentIndex)
                {
                    node.FirstChild.InnerText = (currentValue - 1).ToString();
                }
            }

            xDocument.Save(localFilePath);
            // Rewrites the file sorted by id, then re-reads the last id. This order lets
            // SetLastProjectDetails see the highest id as the last element.
            ReArrangeIndexes();
            SetLastProjectDetails();
        }

        private void OnNewEntryClick(object sender, RoutedEventArgs e)
        {
            ClearContentTextBoxes();
        }

        /// <summary>
        /// Starts an empty form: no type or platform selected and blank texts, with a freshly
        /// proposed id.
        /// </summary>
        private void ClearContentTextBoxes()
        {
            ResetContentTextBoxes(-1, -1, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Fills the form for a new record. The list selection is cleared first, so the form no
        /// longer refers to an existing record. Each call raises _maxOneShotId by one and shows the
        /// result as the new id.
        /// </summary>
        private void ResetContentTextBoxes(int typeIndex, int platformIndex, string forwardBlock,
            string reverseBlock, string additionalComments)
        {
            entriesListView.SelectedIndex = -1;
            // The counter is advanced here rather than on save, so the shown id is one past the
            // highest id known so far.
            _maxOneShotId++;
            entryIdTextBox.Text = _maxOneShotId.ToString();
            // New records default to the current key. ProcessSingleFile keeps only records whose
            // version equals PluginHost.DefaultKey.
            versionTextBox.Text = PluginHost.DefaultKey;
            platformComboBox.SelectedIndex = platformIndex;
            itemTypeComboBox.SelectedIndex = typeIndex;
            oldValueTextBox.Text = forwardBlock;
            newValueTextBox.Text = reverseBlock;
            detailTextBox.Text = additionalComments;
        }

        /// <summary>
        /// Starts a new record that copies the current one. It keeps the selected type and platform
        /// and passes each of the three texts through the same resource format before showing them
        /// under a new id.
        /// </summary>
        private void ButtonResetClick(object sender, RoutedEventArgs e)
        {
            var typeIndex = itemTypeComboBox.SelectedIndex;
            var platformIndex = platformComboBox.SelectedIndex;

            var forwardChangeBlock = string.Format(ResourceStrings.GetString(584763401),
                oldValueTextBox.Text);

            var reverseChangeBlock = string.Format(ResourceStrings.GetString(584763401), newValueTextBox.Text);

            var additionalComments = string.Format(ResourceStrings.GetString(584763401),
                detailTextBox.Text);

            ResetContentTextBoxes(typeIndex, platformIndex, forwardChangeBlock,
                reverseChangeBlock, additionalComments);
        }

        /// <summary>
        /// Moves the current record to the id typed in the target box. The sentinel resource string
        /// in that box means no move is pending. After the move, the box is set back to the
        /// sentinel.
        /// </summary>
        private void OnButtonClickUpdateClick(object sender, RoutedEventArgs e)
        {
            var txtMessage = targetIndexTextBox.Text;

            // Both boxes are converted with Convert.ToInt32, so anything other than the sentinel
            // must be a number here.
            var isValidIndex = !txtMessage.Equals(ResourceStrings.GetString(584764388));

            if (isValidIndex)
            {
                UpdateProjectConverterItem(Convert.ToInt32(entryIdTextBox.Text),
                    Convert.ToInt32(targetIndexTextBox.Text));

                AuxiliaryControlsReset();
            }
        }

        /// <summary>
        /// Checks the target id while it is typed and resets the box to the sentinel when the
        /// target is above _maxOneShotId, below 1, or equal to the current id. For example, with a
        /// highest id of 5 and current id 3, the targets 0, 3 and 6 are reset and 2 is kept.
        /// </summary>
        private void TextBoxChangeIndex_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank text in either box is ignored, so clearing a box does not trigger a reset.
            // Non-blank text must be an integer, or Convert.ToInt32 throws.
            if (string.IsNullOrWhiteSpace(entryIdTextBox.Text) ||
                string.IsNullOrWhiteSpace(targetIndexTextBox.Text)) return;

            var newIndex = Convert.ToInt32(entryIdTextBox.Text);
            var modifiedIndex = Convert.ToInt32(targetIndexTextBox.Text);

            var isInvalidIndexChange = modifiedIndex > _maxOneShotId || modifiedIndex < 1 ||
                                       modifiedIndex == newIndex;

            if (isInvalidIndexChange)
            {
                AuxiliaryControlsReset();
            }
        }

        /// <summary>
        /// Writing the sentinel also raises this box's TextChanged event, which
        /// OnButtonClickUpdateClick relies on to see that no move is pending.
        /// </summary>
        private void AuxiliaryControlsReset()
        {
            targetIndexTextBox.Text = ResourceStrings.GetString(584764388);
        }

        /// <summary>
        /// Rewrites the history file with all record elements sorted by numeric id under a new root
        /// element. It then refreshes the provider so bound views reload from disk. Only the record
        /// elements are carried into the new root.
        /// </summary>
        private void ReArrangeIndexes()
        {
            var xMlOriginalSource = _xmlDataProvider.Source.LocalPath;
            var xDoc = XDocument.Load(xMlOriginalSource);

            // Descendants finds records at any depth. The OrderBy is lazy and runs when the
            // records are added to the new root below.
            var xElements =
                xDoc.Descendants(ResourceStrings.GetString(584763564)).OrderBy(
                    e => Convert.ToInt32(e.Element(ResourceStrings.GetString(584765475)).Value));

            // The new root is named by a resource string, so the root name is rewritten on every
            // rearrange.
            var xDocument = new XDocument(new XElement(ResourceStrings.GetString(584764399)));

            if (xDocument.Root != null)
            {
                xDocument.Root.Add(xElements);
                xDocument.Save(xMlOriginalSource);
            }

            // Refresh reloads the file just written, replacing any in-memory edits to the
            // provider's document.
            _xmlDataProvider.Refresh();
        }

        /// <summary>
        /// Moves one record from originalItemIndex to targetItemIndex and shifts the records in
        /// between by one. Moving 4 to 2 turns 4 into 2, 2 into 3 and 3 into 4. Moving 2 to 4 turns
        /// 2 into 4, 3 into 2 and 4 into 3. Other ids stay as they are, so the ids stay unique.
        /// </summary>
        private void UpdateProjectConverterItem(int originalItemIndex, int targetItemIndex)
        {
            int currentIndex;

            var xMlOriginalSource = _xmlDataProvider.Source.LocalPath;
            var xDoc = new XmlDocument();
            xDoc.Load(xMlOriginalSource);

            // The move is done on a fresh document read from disk, then saved and resorted by
            // ReArrangeIndexes.
            foreach (XmlNode node in xDoc.GetElementsByTagName(ResourceStrings.GetString(584763564)))
            {
                if (node.FirstChild == null) continue;

                currentIndex = Convert.ToInt32(node.FirstChild.InnerText);

                // The moved record is handled first, so the shift rules below never touch it.
                if (currentIndex == originalItemIndex)
                {
                    node.FirstChild.InnerText = targetItemIndex.ToString();
                }
                else if (targetItemIndex < originalItemIndex && currentIndex >= targetItemIndex &&
                         currentIndex < originalItemIndex)
                {
                    // Moving to a lower id: records from the target up to just below the original
                    // move up by one.
                    node.FirstChild.InnerText = (currentIndex + 1).ToString();
                }
                else if (currentIndex <= targetItemIndex && currentIndex > originalItemIndex)
                {
                    // Moving to a higher id: records above the original up to the target move down
                    // by one. When moving lower, no id can meet this test.
                    node.FirstChild.InnerText = (currentIndex - 1).ToString();
                }
            }

            xDoc.Save(xMlOriginalSource);
            ReArrangeIndexes();
        }

        /// <summary>
        /// Lets the user pick the folder scanned for projects. Cancel leaves the path as it was.
        /// The history file path stays fixed.
        /// </summary>
        private void OnButtonClickBrowse(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog {ShowNewFolderButton = false})
            {
                var result = fbd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Setting the view model property lets bound controls show the new folder.
                    // CollectProjectFiles reads it on the next conversion.
                    _projectVersionDetails.ProjectsRootPath = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Same folder picker for the current version's DLL folder stored on the view model.
        /// </summary>
        private void OnButtonClickCurrentVersionDllBrowse(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog {ShowNewFolderButton = false})
            {
                var result = fbd.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    _projectVersionDetails.DllsPathCurrentVersion = fbd.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Runs a batch conversion. Files are collected per project with five resource patterns,
        /// and each project whose version hash equals PluginHost.DefaultKeyHash is converted. Every
        /// project's details and errors go into one report in the temp folder. The user may then
        /// open the report. Projects with another version hash are marked Skipped, with the reason
        /// in their errors.
        /// </summary>
        private async void OnClickConvertToProjects(object sender, RoutedEventArgs e)
        {
            // The view model supplies the root folder. The result maps each project analysis to
            // its list of file paths.
            var projectFiles = ProjectFileHelper.CollectProjectFiles(_projectVersionDetails, new List<string>
            {
                ResourceStrings.GetString(584766369),
                ResourceStrings.GetString(584766376),
                ResourceStrings.GetString(584766387),
                ResourceStrings.GetString(584766342),
                ResourceStrings.GetString(584766357)
            });

            // With nothing to convert, the handler returns before touching the UI, so the
            // checkboxes stay enabled.
            if (projectFiles.Count == 0)
            {
                return;
            }

            // The report name includes the current time in a resource format, so each run writes a
            // new file.
            var reportFileName = string.Format(ResourceStrings.GetString(584766366),
                DateTime.Now.ToString(ResourceStrings.GetString(584766335)));
            var reportPath = Path.Combine(_tempPath, reportFileName);
            var projectReport = string.Empty;
            var reportEntries = new List<string>();
            // A line of 120 asterisks frames each project's section of the report.
            var separator = string.Concat(new string('*', 120), Environment.NewLine);

            // The counters are set before the loop, so the first SetCurrentFileDetails call shows
            // 0%.
            _totalCountOfActualChanges = projectFiles.Count;
            _indexOfActualChange = 0;

            // Locks the backup and keep-original checkboxes for the whole run, because
            // ProcessSingleFile reads them for every file. ReadyForSearch unlocks them.
            DisableIfRunning();

            foreach (var projectFile in projectFiles)
            {
                _indexOfActualChange++;

                var project = projectFile.Key;
                var files = projectFile.Value;

                // Details and errors from a previous run are cleared, so the report holds only
                // this run's entries.
                project.ClearDetails();
                project.ClearErrors();

                projectReport = string.Format(ResourceStrings.GetString(584766295), separator, project.ToString(),
                    Environment.NewLine, DateTime.Now.ToString(ResourceStrings.GetString(584766265)),
                    Environment.NewLine);

                // A missing assembly version is only reported. The project is still converted if
                // its version hash matches.
                if (string.IsNullOrEmpty(project.GetAssemblyVersion()))
                {
                    project.AddErrorMessage(string.Format(ResourceStrings.GetString(584766239),
                        project.GetVersionCode()));
                }

                SetCurrentFileDetails(project);

                // Only projects on the current key hash are converted. An empty project version
                // gets one reason text, and any other version gets a text naming it.
                if (!project.Version.Equals(PluginHost.DefaultKeyHash))
                {
                    project.SetLoadStatus(ProjectAnalysis.AnalysisStatus.Skipped);

                    var skipMessage = string.Format(ResourceStrings.GetString(584766157), PluginHost.DefaultKeyHash);

                    if (string.IsNullOrEmpty(project.Version))
                        skipMessage += ResourceStrings.GetString(584766126);
                    else
                        skipMessage += string.Format(ResourceStrings.GetString(584766073), project.Version);

                    project.AddErrorMessage(skipMessage);
                }
                else
                {
                    try
                    {
                        var fileCount = files.Count;

                        // fileIndex is passed zero-based to the progress text.
                        for (var fileIndex = 0; fileIndex < fileCount; fileIndex++)
                        {
                            var filePath = files[fileIndex];
                            // The progress text is set before the file is processed, so
                            // WritingFiles can append line counts during the file.
                            CurrentFileProcessDetails(filePath, fileIndex, fileCount);
                            ProcessSingleFile(project, filePath);
                        }

                        // Analyze and the Successful status come only after every file. An
                        // exception from any file skips the remaining files and marks the project
                        // Failed. ProcessSingleFile handles line-level errors itself, so only
                        // errors outside its line loop reach here.
                        project.Analyze();
                        project.SetLoadStatus(ProjectAnalysis.AnalysisStatus.Successful);
                    }
                    catch (Exception ex)
                    {
                        project.SetLoadStatus(ProjectAnalysis.AnalysisStatus.Failed);
                        project.AddErrorMessage(ex.Message);
                    }
                }

                // Completes the project's section: the header built above, the details block, the
                // errors block, the end time and the separator.
                projectReport = string.Format(ResourceStrings.GetString(584765986),
                    projectReport,
                    string.Format(ResourceStrings.GetString(584765960), Environment.NewLine,
                        project.GetDetailsText(), Environment.NewLine),
                    Environment.NewLine,
                    string.Format(ResourceStrings.GetString(584766944), Environment.NewLine,
                        project.GetErrorsText(), Environment.NewLine),
                    DateTime.Now.ToString(ResourceStrings.GetString(584766265)),
                    Environment.NewLine,
                    separator);

                reportEntries.Add(projectReport);
            }

            // Write problems are kept, not thrown, so the UI reset below still runs.
            var writeFailed = false;
            var writeError = string.Empty;

            try
            {
                // The report is written once, after all projects, one entry per project.
                using (var writer = new StreamWriter(reportPath))
                {
                    foreach (var entry in reportEntries)
                    {
                        writer.WriteLine(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                writeFailed = true;
                writeError = ex.Message;
            }

            // The failure message is shown before the list is refreshed. The offer to open the
            // report comes only after a successful write.
            if (!string.IsNullOrEmpty(writeError))
            {
                await ProjectFileHelper.PromptMessageAsync(writeError, ResourceStrings.GetString(584766969),
                    MessageDialogStyle.Affirmative, null);
            }

            // Project statuses changed in place, so the list is refreshed to show them.
            conversionListView.Items.Refresh();
            ResetContent();

            if (!writeFailed)
            {
                var openReport = await ProjectFileHelper.PromptMessageAsync(ResourceStrings.GetString(584766925),
                    ResourceStrings.GetString(584766895), MessageDialogStyle.AffirmativeAndNegative, null);

                if (openReport == MessageDialogResult.Affirmative)
                {
                    // Process.Start with a file path opens the report in the program associated
                    // with its type.
                    Process.Start(reportPath);
                }
            }

            // Sets the status to idle, zeroes the progress bar and unlocks the checkboxes that
            // DisableIfRunning locked.
            ReadyForSearch();
        }

        /// <summary>
        /// Swaps the pane widths: the list pane collapses and the details pane takes the free
        /// space.
        /// </summary>
        private void ButtonRevertClickOnClick(object sender, RoutedEventArgs e)
        {
            listPaneColumn.Width = new GridLength(0);
            detailsPaneColumn.Width = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Opens the temp folder where reports are written.
        /// </summary>
        private void OnCancelBatchOperationsClick(object sender, RoutedEventArgs e)
        {
            Process.Start(_tempPath);
        }

        /// <summary>
        /// Only these two checkboxes are locked during a run. ReadyForSearch re-enables the same
        /// two.
        /// </summary>
        private void DisableIfRunning()
        {
            keepBackupCheckBox.IsEnabled = keepOriginalCheckBox.IsEnabled = false;
        }

        /// <summary>
        /// Shows which project is being converted and sets the bar from the project's position. The
        /// division is safe because the run returns early when there are no projects.
        /// </summary>
        private void SetCurrentFileDetails(ProjectAnalysis project)
        {
            statusLabel.Content = string.Format(ResourceStrings.GetString(584764408), project.Name,
                project.LanguageName);
            progressLabel.Content = string.Empty;

            // For example, the second of five projects shows (2 - 1) * 100 / 5 = 20 while it is
            // processed.
            progressBar.Value = (_indexOfActualChange - 1)*100/_totalCountOfActualChanges;
            ProjectFileHelper.InvokeWhenIdle(progressBar);
        }

        /// <summary>
        /// Builds the per-file progress text from the zero-based index, the file count and the file
        /// name. The text is stored, so WritingFiles can add line counts to it.
        /// </summary>
        private void CurrentFileProcessDetails(string fileName, int currentFileIndex, int totalFileCount)
        {
            _part2Message = string.Format(ResourceStrings.GetString(584764325), currentFileIndex, totalFileCount,
                Path.GetFileName(fileName));
            progressLabel.Content = _part2Message;
            ProjectFileHelper.InvokeWhenIdle(progressLabel);
        }

        /// <summary>
        /// Called every 1000 lines of a file to show how many lines have been read so far.
        /// </summary>
        private void WritingFiles(int inLineCount)
        {
            progressLabel.Content = string.Format(ResourceStrings.GetString(584764351), _part2Message, inLineCount);
            ProjectFileHelper.InvokeWhenIdle(progressLabel);
        }

        /// <summary>
        /// Marks the run as finished with a full bar before the report prompts are shown.
        /// </summary>
        private void ResetContent()
        {
            statusLabel.Content = ResourceStrings.GetString(584764298);
            progressLabel.Content = string.Empty;
            progressBar.Value = 100;
            ProjectFileHelper.InvokeWhenIdle(progressBar);
        }

        /// <summary>
        /// Returns the control to its idle state after a run, whether or not the report was
        /// written.
        /// </summary>
        private void ReadyForSearch()
        {
            statusLabel.Content = ResourceStrings.GetString(584764318);
            progressLabel.Content = string.Empty;
            progressBar.Value = 0;
            keepBackupCheckBox.IsEnabled = keepOriginalCheckBox.IsEnabled = true;
            ProjectFileHelper.InvokeWhenIdle(progressBar);
        }

        /// <summary>
        /// Re-checks the old-name input and updates the rename checkbox.
        /// </summary>
        private void TextBoxPart2OriginalText_TextChanged(object sender, TextChangedEventArgs e)
        {
            _containsPart2 = ProjectFileHelper.FormatProductKeyInput(oldNameTextBox, e);
            ProcessStringsEqualityNotification();
        }

        /// <summary>
        /// Same check for the new-name input.
        /// </summary>
        private void TextBoxPart3OriginalText_TextChanged(object sender, TextChangedEventArgs e)
        {
            _containsPart3 = ProjectFileHelper.FormatProductKeyInput(newNameTextBox, e);
            ProcessStringsEqualityNotification();
        }

        /// <summary>
        /// The checkbox is recomputed on every edit, so it is cleared as soon as either name
        /// becomes invalid or the two names become equal, even after the user checked it. Equality
        /// here is case-sensitive.
        /// </summary>
        private void ProcessStringsEqualityNotification()
        {
            applyAllCheckBox.IsChecked =
                _containsPart2 &&
                _containsPart3 &&
                !oldNameTextBox.Text.Equals(newNameTextBox.Text);
        }

        /// <summary>
        /// One-shot records are applied to the whole text before the line pass, so that pass takes
        /// every other record.
        /// </summary>
        private static bool IsLineConversionRecord(ProjectItemRecord record)
        {
            return record.GetItemType() != ProjectItemType.OneShotChanges;
        }

        /// <summary>
        /// Converts one file in place. It may back up the file first. For C# and Visual Basic files
        /// it applies one-shot records and the optional rename to the whole text. Config files
        /// already carrying the target version's marker are skipped. It then rewrites the text line
        /// by line per file kind and, for config files, applies the collected replacements. The
        /// file is re-encoded when any stage changed it; otherwise the backup is deleted.
        /// </summary>
        private void ProcessSingleFile(ProjectAnalysis project, string filePath)
        {
            // The file kind picks the branch of the line switch. Kinds with no case there produce
            // no output and leave lineChanged false, so such files are not rewritten.
            var fileKind = ProjectFileHelper.GetFileKind(filePath);
            // Filled during the line pass by UpdateAllConfigs, UpdateAllBindings and the
            // Load*Scripts helpers. ApplyReplacements reads them after the stream is closed.
            var configEntries = new Dictionary<string, KeyValuePair<string, string>>();
            var bindingEntries = new Dictionary<string, KeyValuePair<string, string>>();
            var backupPath = string.Empty;
            var lineChanged = false;
            var oneShotApplied = false;
            var renameApplied = false;

            // With keep-original set, the file is copied before any change. If the backup name is
            // taken, a counter is appended: first the resource suffix, then the suffix plus 1, 2
            // and so on.
            if (keepOriginalCheckBox.IsChecked.Value)
            {
                var backupIndex = 0;
                backupPath = filePath + ResourceStrings.GetString(584764279);

                while (File.Exists(backupPath))
                {
                    backupIndex++;
                    backupPath = string.Concat(filePath, ResourceStrings.GetString(584764279), backupIndex);
                }

                try
                {
                    // If the copy fails, the error is recorded and the file is left untouched, so
                    // no file is converted without its requested backup.
                    File.Copy(filePath, backupPath);
                }
                catch (Exception ex)
                {
                    project.AddFormattedError(Path.GetFileName(filePath), 0,
                        string.Format(ResourceStrings.GetString(584764280), ex.Message));
                    return;
                }
            }

            string content;

            // Opens the file and returns its whole text. The same stream serves the whole-text
            // write and the line pass, and is closed before ApplyReplacements and
            // RewriteFileEncoding reopen the file by path.
            using (var fileStream = ProjectFileHelper.OpenAndReadText(filePath, out content))
            {
                // Records are rebuilt for each file, so description changes made by the converters
                // last only within this file. Non-code files get an empty list.
                var records = new List<ProjectItemRecord>();

                if (fileKind == ProjectFileHelper.FileKind.CSharp || fileKind == ProjectFileHelper.FileKind.VisualBasic)
                {
                    // The history is read fresh from disk for every C# or Visual Basic file, so
                    // records saved between runs are picked up.
                    var history = XDocument.Load(_packPath);

                    if (history.Root != null)
                    {
                        // Records are kept in file order, which is also the order the line pass
                        // applies them.
                        foreach (var element in history.Root.Elements(ResourceStrings.GetString(584763564)))
                        {
                            var record = new ProjectItemRecord();
                            int recordIndex;

                            // A missing or non-numeric id leaves 0 and fails the check below. The
                            // exception is outside the line loop, so it marks the whole project
                            // Failed. The check runs before the version filter, so a bad id in any
                            // record stops every code file.
                            int.TryParse(element.Element(ResourceStrings.GetString(584765475)).Value, out recordIndex);

                            if (recordIndex > 0)
                                record.SetIndex(recordIndex);
                            else
                                throw new Exception(ResourceStrings.GetString(584764222));

                            record.Version = element.Element(ResourceStrings.GetString(584763509)).Value;

                            // Only records for the current key are applied. Records for other
                            // versions are skipped without error.
                            if (!record.Version.Equals(PluginHost.DefaultKey)) continue;

                            // An empty platform means the record applies to every platform.
                            // Otherwise it must equal the project's platform, ignoring case.
                            var platform = element.Element(ResourceStrings.GetString(584763515)).Value;

                            if (!string.IsNullOrEmpty(platform) &&
                                !platform.ToLower().Equals(project.Platform.ToString().ToLower()))
                                continue;

                            ProjectItemType itemType;
                            // An unparsable type leaves the enum's default value. The line pass
                            // throws for types it has no case for, and that is logged per line.
                            Enum.TryParse(element.Element(ResourceStrings.GetString(584763464)).Value, out itemType);

                            record.SetItemType(itemType);
                            record.SetPath(element.Element(ResourceStrings.GetString(584763485)).Value);
                            record.SetDescription(element.Element(ResourceStrings.GetString(584763426)).Value);
                            record.SetTag(element.Element(ResourceStrings.GetString(584763443)).Value);
                            // One-shot records are also added, but the line pass leaves them out
                            // through IsLineConversionRecord.
                            records.Add(record);

                            if (record.GetItemType() != ProjectItemType.OneShotChanges) continue;

                            // One-shot records are refused for projects whose parsed version code
                            // is 9 or more. The exception fails the project.
                            if (ProjectAnalysis.ParseNumber(project.GetVersionCode()) >= 9)
                                throw new Exception(ResourceStrings.GetString(584764133));

                            // The search is ordinal and case-sensitive, so the path must match the
                            // text exactly.
                            var position = content.IndexOf(record.GetPath(), StringComparison.InvariantCulture);

                            if (position < 0) continue;

                            // Finding the path is enough to mark the file changed, even when it is
                            // empty.
                            oneShotApplied = true;

                            // An empty text is found at 0 but has nothing to replace.
                            if (record.GetPath().Length > 0)
                            {
                                // Every occurrence is replaced. Later one-shot records see the
                                // text as earlier ones left it, so their order in the history
                                // matters.
                                content = content.Replace(record.GetPath(), record.GetDescription());
                            }
                        }

                        // The rename runs after the one-shot records and changes every exact,
                        // case-sensitive occurrence of the old name.
                        if (applyAllCheckBox.IsChecked.Value)
                        {
                            var position = content.IndexOf(oldNameTextBox.Text, StringComparison.InvariantCulture);

                            if (position >= 0)
                            {
                                content = content.Replace(oldNameTextBox.Text, newNameTextBox.Text);
                                renameApplied = true;
                            }
                        }

                        // If either whole-text step changed something, the text is written to the
                        // open stream. The line pass reads this same stream again from position 0.
                        if (oneShotApplied | renameApplied)
                        {
                            ProjectFileHelper.WriteWithPreamble(content, fileStream, false);
                        }
                    }
                }

                // For the first version code, the marker checked is the string LoadVideoScripts
                // writes into rewritten lines. A config file that already holds it is left as it
                // is. The early return also skips ApplyReplacements and the encoding rewrite.
                if (project.GetVersionCode() == ResourceStrings.GetString(584764088))
                {
                    if (fileKind == ProjectFileHelper.FileKind.Config &&
                        content.IndexOf(ResourceStrings.GetString(584766551),
                            StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        // Nothing is changed, so the backup goes as at the end.
                        if (!string.IsNullOrEmpty(backupPath)) File.Delete(backupPath);
                        return;
                    }
                }
                else if (ProjectAnalysis.ParseNumber(project.GetVersionCode()) > 8)
                {
                    // For numeric version codes above 8, the marker is built from the version
                    // number. A config file that already holds it is treated as converted.
                    var versionMarker = string.Format(ResourceStrings.GetString(584764034),
                        ProjectAnalysis.ParseNumber(project.GetVersionCode()));

                    if (fileKind == ProjectFileHelper.FileKind.Config &&
                        content.IndexOf(versionMarker, StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        // Nothing is changed, so the backup goes as at the end.
                        if (!string.IsNullOrEmpty(backupPath)) File.Delete(backupPath);
                        return;
                    }
                }

                // Rewinds the stream so the line pass starts from the first byte, after any
                // whole-text write.
                fileStream.Position = 0;
                var output = string.Empty;

                // Disposing this reader also closes the file stream. That is why the final write
                // of the output happens inside this block.
                using (var reader = new StreamReader(fileStream, ProjectFileHelper.CurrentEncoding))
                {
                    // The line as it stood after the previous iteration. CommentOnly records look
                    // for their tag in it, and the continuation checks look at its last character.
                    var previousLine = string.Empty;
                    var sectionText = string.Empty;
                    var commentPrefix = string.Empty;
                    var lineEnd = string.Empty;
                    var excludedMarker = string.Empty;
                    // Tag comments are added before changed lines unless skipComments is set.
                    var addComments = true;
                    var fileName = Path.GetFileName(filePath);

                    bool skipComments;

                    // Files whose name contains a resource marker, and project files, never get
                    // tag comments. For other files the skip checkbox decides, and an
                    // indeterminate checkbox counts as unchecked.
                    if (!fileName.Contains(ResourceStrings.GetString(584764006)) &&
                        fileKind != ProjectFileHelper.FileKind.ProjectFile)
                    {
                        skipComments = skipDllCheckBox.IsChecked.HasValue && skipDllCheckBox.IsChecked.Value;
                    }
                    else
                    {
                        skipComments = true;
                    }

                    if (skipComments)
                        addComments = false;

                    var lineNumber = 0;
                    // The tail of the text before the line pass, compared with the tail of the
                    // output at the end to decide whether trailing newlines are trimmed.
                    var originalTail =
                        ValueHelpers.FirstOrDefault<string>(ProjectFileHelper.ExtractRecentMatches(content, 1));

                    string line;

                    // The output is rebuilt in memory, and each branch must append the lines it
                    // keeps. Exceptions inside one line are recorded with the file name and line
                    // number, and the loop continues with the next line.
                    while ((line = reader.ReadLine()) != null)
                    {
                        var originalLine = line;
                        var changeCount = 0;
                        var commentedOut = false;

                        lineNumber++;

                        // The progress text is updated every 1000 lines.
                        if (lineNumber%1000 == 0)
                            WritingFiles(lineNumber);

                        try
                        {
                            switch (fileKind)
                            {
                                // Project files are rewritten under two version codes only, each
                                // with its own rule. Under any other code no line is appended and
                                // lineChanged stays false, so the file is not written.
                                case ProjectFileHelper.FileKind.ProjectFile:
                                    if (project.GetVersionCode() == ResourceStrings.GetString(584764017))
                                    {
                                        string versionChange;
                                        var replacedLine = ReplaceVersionLine(line, out versionChange);

                                        // An empty result means the rule did not apply, and the
                                        // original line is kept.
                                        if (string.IsNullOrEmpty(replacedLine))
                                        {
                                            output += line + Environment.NewLine;
                                        }
                                        else
                                        {
                                            output += replacedLine + Environment.NewLine;
                                            lineChanged = true;
                                            project.AddDetail(fileName, lineNumber, versionChange);
                                        }
                                    }

                                    // The two version-code tests exclude each other, so each line
                                    // is appended only once.
                                    if (project.GetVersionCode() == ResourceStrings.GetString(584764027))
                                    {
                                        string referenceChange;
                                        var replacedLine = ReplaceReferenceLine(line, out referenceChange);

                                        if (string.IsNullOrEmpty(replacedLine))
                                        {
                                            output += line + Environment.NewLine;
                                        }
                                        else
                                        {
                                            output += replacedLine + Environment.NewLine;
                                            lineChanged = true;
                                            project.AddDetail(fileName, lineNumber, referenceChange);
                                        }
                                    }
                                    break;

                                // Config lines always go to the output. Under the first version
                                // code they may first be shortened. Under numeric codes above 8
                                // their bindings are collected. Both version codes may then
                                // consume a whole section through a Load*Scripts helper.
                                case ProjectFileHelper.FileKind.Config:
                                    if (project.GetVersionCode() == ResourceStrings.GetString(584764088))
                                    {
                                        if (line.Contains(ResourceStrings.GetString(584766794)) ||
                                            line.Contains(ResourceStrings.GetString(584763970)))
                                        {
                                            // A matching line with a comma is cut at its first
                                            // comma, and a fixed resource suffix is appended. For
                                            // example, "a, b, c" keeps "a" plus the suffix.
                                            var parts = line.Split(',');

                                            if (parts.Length > 1)
                                                line = parts[0] + ResourceStrings.GetString(584763959);
                                        }
                                    }
                                    else if (ProjectAnalysis.ParseNumber(project.GetVersionCode()) > 8)
                                    {
                                        ProjectFileHelper.UpdateAllBindings(project, bindingEntries, line);
                                    }

                                    // The possibly shortened line goes to the output before the
                                    // helpers run. The helpers append the lines they consume after
                                    // it.
                                    output += line + Environment.NewLine;
                                    // Config entries are gathered from every config line, whatever
                                    // the version code.
                                    ProjectFileHelper.UpdateAllConfigs(project, configEntries, line);

                                    if (project.GetVersionCode() == ResourceStrings.GetString(584764088))
                                    {
                                        // The returned line replaces the loop variable, so
                                        // previousLine becomes the last line the helper consumed.
                                        line = LoadVideoScripts(project, line, reader, configEntries, out sectionText,
                                            ref output, ref lineChanged);
                                    }

                                    // The binding-section reader runs only under the second
                                    // version code. It has the same effect on the reader and the
                                    // output.
                                    if (project.GetVersionCode() == ResourceStrings.GetString(584764027))
                                    {
                                        line = LoadBindingScripts(project, line, reader, configEntries,
                                            bindingEntries, out sectionText, ref output, ref lineChanged);
                                    }
                                    break;

                                // C# and Visual Basic share one path. The language sets the
                                // comment prefix, the line-end string, a marker that keeps lines
                                // out of the line joining, and a one-time insertion.
                                case ProjectFileHelper.FileKind.CSharp:
                                case ProjectFileHelper.FileKind.VisualBasic:
                                    if (fileKind == ProjectFileHelper.FileKind.CSharp)
                                    {
                                        commentPrefix = ResourceStrings.GetString(584763966);
                                        lineEnd = ResourceStrings.GetString(584769350);
                                        excludedMarker = ResourceStrings.GetString(584763905);

                                        // When the whole text lacks a marker, a line equal to a
                                        // given resource line is rewritten together with the
                                        // output so far, with two extra newlines. changeCount
                                        // becomes non-zero, so neither the record pass nor the
                                        // plain append runs for this line.
                                        if (content.IndexOf(ResourceStrings.GetString(584763926),
                                                StringComparison.InvariantCultureIgnoreCase) < 0 &&
                                            line.Equals(ResourceStrings.GetString(584764916),
                                                StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            output = string.Format(ResourceStrings.GetString(584764875), output, line,
                                                Environment.NewLine, Environment.NewLine);
                                            lineChanged = true;
                                            changeCount++;
                                        }
                                    }

                                    if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                                    {
                                        commentPrefix = ResourceStrings.GetString(584764861);
                                        lineEnd = ResourceStrings.GetString(584761814);
                                        excludedMarker = ResourceStrings.GetString(584764805);

                                        if (content.IndexOf(ResourceStrings.GetString(584764821),
                                                StringComparison.InvariantCultureIgnoreCase) < 0 &&
                                            line.Equals(ResourceStrings.GetString(584764778),
                                                StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            output = string.Format(ResourceStrings.GetString(584764744), output, line,
                                                Environment.NewLine, Environment.NewLine);
                                            lineChanged = true;
                                            changeCount++;
                                        }
                                    }

                                    // Records are applied only when no insertion happened on this
                                    // line.
                                    if (changeCount == 0)
                                    {
                                        // The indentation is taken before any joining or
                                        // replacement, and is reused for tag comments and
                                        // multi-line conversions.
                                        var indentation = ProjectFileHelper.GetIndentation(line);
                                        var convertedText = string.Empty;
                                        var lineDeleted = false;
                                        var normalizedLine = string.Empty;

                                        // Each record sees the line as earlier records left it,
                                        // because a replacement is written back into line.
                                        foreach (var record in records.Where(IsLineConversionRecord))
                                        {
                                            // The same resource fragment is stripped from the
                                            // record path and the line, so the fragment does not
                                            // affect matching.
                                            var searchPhrase =
                                                record.GetPath().Replace(ResourceStrings.GetString(584764733), string.Empty);
                                            normalizedLine = line.Replace(ResourceStrings.GetString(584764733), string.Empty);
                                            var replacement = string.Empty;
                                            var commentOnly = false;

                                            // Lines that are empty after stripping are skipped for
                                            // every record.
                                            if (string.IsNullOrEmpty(normalizedLine)) continue;

                                            // Method and parameter changes need the whole
                                            // statement. While the code before any comment does
                                            // not end with the line end, the next physical line is
                                            // trimmed and appended, and lineNumber advances with
                                            // it. Lines holding the excluded marker are never
                                            // joined.
                                            if ((record.GetItemType() == ProjectItemType.MethodChanges ||
                                                 record.GetItemType() == ProjectItemType.ParametersChanges) &&
                                                normalizedLine.Contains(searchPhrase) &&
                                                !normalizedLine.Contains(excludedMarker))
                                            {
                                                var joinedLines = 0;
                                                var commentIndex = normalizedLine.IndexOf(commentPrefix);
                                                var codePart = normalizedLine;

                                                // A comment prefix at index 0 does not cut the line.
                                                // Lines that start with a comment are rejected by
                                                // the first-character checks below.
                                                if (commentIndex > 0)
                                                    codePart = normalizedLine.Substring(0, commentIndex);

                                                while (!codePart.EndsWith(lineEnd))
                                                {
                                                    // A Visual Basic line that ends with the
                                                    // continuation underscore has it removed before the
                                                    // next line is appended.
                                                    if (fileKind == ProjectFileHelper.FileKind.VisualBasic &&
                                                        line.TrimEnd().Last().Equals('_'))
                                                    {
                                                        var trimmedLine = line.TrimEnd();
                                                        line = trimmedLine.Remove(trimmedLine.Length - 1);
                                                    }

                                                    // The joined lines are consumed from the shared
                                                    // reader and are not emitted on their own. At end of
                                                    // file ReadLine returns null, and the Trim call
                                                    // throws into the line's catch.
                                                    line += reader.ReadLine().Trim();
                                                    lineNumber++;

                                                    normalizedLine = line.Replace(ResourceStrings.GetString(584764733),
                                                        string.Empty);
                                                    commentIndex = normalizedLine.IndexOf(commentPrefix);
                                                    codePart = normalizedLine;

                                                    if (commentIndex > 0)
                                                        codePart = normalizedLine.Substring(0, commentIndex);

                                                    joinedLines++;

                                                    // Joining stops after the eleventh appended line,
                                                    // with an error naming the record path. The record
                                                    // is then applied to whatever has been joined so
                                                    // far.
                                                    if (joinedLines > 10)
                                                    {
                                                        project.AddFormattedError(fileName, lineNumber,
                                                            string.Format(ResourceStrings.GetString(584764677),
                                                                record.GetPath()));
                                                        break;
                                                    }
                                                }
                                            }

                                            // Any type without a case here, including a
                                            // default-parsed type, throws. That is logged for the
                                            // line.
                                            switch (record.GetItemType())
                                            {
                                                // A method change needs the whole stripped line to
                                                // equal the stripped path, ignoring case. The line
                                                // is then replaced by the record's text.
                                                case ProjectItemType.MethodChanges:
                                                    if (!normalizedLine.First().Equals(commentPrefix.First()) &&
                                                        searchPhrase.Equals(normalizedLine,
                                                            StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        replacement = record.GetDescription();
                                                    }
                                                    break;

                                                // Comment, replace and delete records share the
                                                // parsing. A "|" in the path lists alternatives with
                                                // matching replacement parts. An "&" lists parts
                                                // that must all occur on the line, and requires an
                                                // empty replacement text.
                                                case ProjectItemType.CommentOnly:
                                                case ProjectItemType.ReplacedItem:
                                                case ProjectItemType.DeletedItem:
                                                    var oldParts = new[] {record.GetPath()};
                                                    var newParts = new[] {record.GetDescription()};
                                                    var mustMatchAll = false;

                                                    // With "|", the path and the description are split
                                                    // in parallel. "A|B" with "X|Y" maps A to X and B to
                                                    // Y. A description without "|" is used for every
                                                    // alternative.
                                                    if (record.GetPath().Contains('|'))
                                                    {
                                                        oldParts = record.GetPath().Split('|');
                                                        newParts = record.GetDescription().Split('|');
                                                    }
                                                    else if (record.GetPath().Contains('&'))
                                                    {
                                                        oldParts = record.GetPath().Split('&');

                                                        // A description given with an "&" path is treated as
                                                        // a broken record. The exception names the record's
                                                        // index.
                                                        if (!string.IsNullOrEmpty(record.GetDescription()))
                                                        {
                                                            throw new Exception(
                                                                string.Format(ResourceStrings.GetString(584764662),
                                                                    record.GetIndex()));
                                                        }

                                                        mustMatchAll = true;
                                                    }

                                                    if (mustMatchAll)
                                                    {
                                                        var firstPart = oldParts[0].Replace(
                                                            ResourceStrings.GetString(584764733), string.Empty);

                                                        // The all-parts test starts with the first part. A
                                                        // CommentOnly record also needs the previous line to
                                                        // lack its tag. The tag comment written before a
                                                        // line in one run becomes the previous line on the
                                                        // next run, so lines are not commented out twice.
                                                        if (!normalizedLine.First().Equals(commentPrefix.First()) &&
                                                            normalizedLine.Contains(firstPart) &&
                                                            (record.GetItemType() != ProjectItemType.CommentOnly ||
                                                             !previousLine.Contains(record.GetTag())))
                                                        {
                                                            var allFound = true;

                                                            for (var partIndex = 0; partIndex < oldParts.Length; partIndex++)
                                                            {
                                                                var part = oldParts[partIndex].Replace(
                                                                    ResourceStrings.GetString(584764733), string.Empty);

                                                                if (!normalizedLine.Contains(part))
                                                                {
                                                                    allFound = false;
                                                                    break;
                                                                }
                                                            }

                                                            if (allFound)
                                                            {
                                                                // A matched delete record marks the line for
                                                                // removal. replacement keeps the line so the change
                                                                // is counted.
                                                                if (record.GetItemType() == ProjectItemType.DeletedItem)
                                                                    lineDeleted = true;

                                                                // For a ReplacedItem with "&" parts, the line is
                                                                // kept as it is but counted as changed.
                                                                replacement = line;

                                                                // CommentOnly clears replacement and sets the flags
                                                                // that pick the commented-out output form below.
                                                                if (record.GetItemType() == ProjectItemType.CommentOnly)
                                                                {
                                                                    commentOnly = true;
                                                                    commentedOut = true;
                                                                    replacement = string.Empty;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Alternatives are tried in order. The first one
                                                        // whose raw text is found and replaced ends the
                                                        // loop.
                                                        var replaced = false;

                                                        for (var partIndex = 0; partIndex < oldParts.Length; partIndex++)
                                                        {
                                                            var oldPart = oldParts[partIndex];
                                                            var newPart = newParts.Length > 1
                                                                ? newParts[partIndex]
                                                                : newParts[0];
                                                            var searchPart = oldPart.Replace(
                                                                ResourceStrings.GetString(584764733), string.Empty);

                                                            // Only the first character of the comment prefix is
                                                            // compared, so any line starting with that character
                                                            // counts as a comment and is skipped.
                                                            if (normalizedLine.First().Equals(commentPrefix.First()) ||
                                                                !normalizedLine.Contains(searchPart))
                                                                continue;

                                                            // Deletion needs only one alternative to be present.
                                                            if (record.GetItemType() == ProjectItemType.DeletedItem)
                                                            {
                                                                lineDeleted = true;
                                                                break;
                                                            }

                                                            if (record.GetItemType() == ProjectItemType.CommentOnly)
                                                            {
                                                                // Repeats the comment and presence tests and adds
                                                                // the previous-line tag check, so a line already
                                                                // tagged is left as it is.
                                                                if (!normalizedLine.First().Equals(commentPrefix.First()) &&
                                                                    normalizedLine.Contains(searchPart) &&
                                                                    !previousLine.Contains(record.GetTag()))
                                                                {
                                                                    commentOnly = true;
                                                                    commentedOut = true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // The replace step works on the raw line with the
                                                                // unstripped alternative. If the stripped form
                                                                // matched but the raw text differs, the replacement
                                                                // is dropped and the next alternative is tried.
                                                                replacement = line;

                                                                if (replacement.IndexOf(oldPart,
                                                                        StringComparison.InvariantCulture) < 0)
                                                                {
                                                                    replacement = string.Empty;
                                                                }
                                                                else
                                                                {
                                                                    replacement = replacement.Replace(oldPart, newPart);
                                                                    replaced = true;
                                                                }

                                                                if (replaced)
                                                                    break;
                                                            }
                                                        }
                                                    }
                                                    break;

                                                // Parameter changes take the text between the end of
                                                // the path and the last line end as the argument
                                                // list. For example, if the path ends at index 8 and
                                                // the last line end starts at 13, characters 8 to 12
                                                // are split on commas, and "a, b" gives "a" and "
                                                // b".
                                                case ProjectItemType.ParametersChanges:
                                                    if (!normalizedLine.First().Equals(commentPrefix.First()) &&
                                                        normalizedLine.Contains(searchPhrase))
                                                    {
                                                        var argumentsStart = line.IndexOf(record.GetPath()) +
                                                                             record.GetPath().Length;
                                                        var argumentsEnd = line.LastIndexOf(lineEnd);
                                                        string[] arguments = null;

                                                        // When no line end follows the path, arguments stays
                                                        // null. Converters whose phrase matches then throw,
                                                        // and the exception is logged for the line.
                                                        if (argumentsEnd > argumentsStart)
                                                        {
                                                            arguments = line.Substring(argumentsStart,
                                                                argumentsEnd - argumentsStart).Split(',');
                                                        }

                                                        // Parameter records convert lines only under the
                                                        // first version code. Under other codes they only
                                                        // cause line joining.
                                                        if (project.GetVersionCode() ==
                                                            ResourceStrings.GetString(584764088) &&
                                                            string.IsNullOrEmpty(replacement))
                                                        {
                                                            replacement = RunProjectConversion(searchPhrase, fileKind,
                                                                line, record, lineEnd, arguments, normalizedLine,
                                                                indentation);
                                                        }

                                                        // The fixed-argument variants are tried only when no
                                                        // converter in RunProjectConversion produced text.
                                                        if (project.GetVersionCode() ==
                                                            ResourceStrings.GetString(584764088) &&
                                                            string.IsNullOrEmpty(replacement))
                                                        {
                                                            replacement = ConvertFixedArgumentCall(searchPhrase,
                                                                arguments, line, record, lineEnd);
                                                        }
                                                    }
                                                    break;

                                                default:
                                                    throw new Exception(ResourceStrings.GetString(584764625));
                                            }

                                            // A record counts as applied when it produced text,
                                            // commented the line or deleted it. The
                                            // non-short-circuit "|" is used on plain bools here,
                                            // so the result is the same as with "||".
                                            if (!string.IsNullOrEmpty(replacement) | commentOnly | lineDeleted)
                                            {
                                                changeCount++;
                                                lineChanged = true;

                                                // The tag comment goes ahead of the line's new text,
                                                // at the line's indentation.
                                                if (addComments)
                                                {
                                                    convertedText += string.Format(ResourceStrings.GetString(584764607),
                                                        indentation, commentPrefix, record.GetTag(),
                                                        Environment.NewLine);
                                                }

                                                string changeDetail;

                                                // Comment and delete changes record the tag and the
                                                // old line. Replacements record before and after
                                                // with the shared template, and the new text becomes
                                                // the line for the following records.
                                                if (commentOnly | lineDeleted)
                                                {
                                                    changeDetail = string.Format(ResourceStrings.GetString(584764574),
                                                        record.GetTag(), line.Trim());
                                                }
                                                else
                                                {
                                                    changeDetail = string.Format(ResourceStrings.GetString(584762998),
                                                        record.GetTag(), line.Trim(), replacement.Trim(),
                                                        Environment.NewLine);
                                                    line = replacement;
                                                }

                                                project.AddDetail(fileName, lineNumber, changeDetail);

                                                // Once a line is deleted, no later record is tried
                                                // on it.
                                                if (lineDeleted)
                                                    break;
                                            }
                                        }

                                        // When no tag text was built and the line was not deleted,
                                        // the line is written as it now stands. With tag comments
                                        // off, a replaced line is therefore written plain, with no
                                        // copy of the old line.
                                        if (!string.IsNullOrEmpty(line))
                                        {
                                            if (string.IsNullOrEmpty(convertedText) && !lineDeleted)
                                            {
                                                convertedText = line;
                                            }
                                            else
                                            {
                                                // Otherwise the tag text, the original line and the
                                                // new line are combined. The form depends on whether
                                                // the line ends a statement begun on the previous
                                                // line.
                                                var continuesPrevious = false;

                                                // In C#, a line continues the previous one when its
                                                // code ends with the line end and the previous line
                                                // is not blank, not a comment and does not end with
                                                // ";".
                                                if (fileKind == ProjectFileHelper.FileKind.CSharp)
                                                {
                                                    var commentIndex = normalizedLine.IndexOf(commentPrefix);
                                                    var codePart = normalizedLine;

                                                    if (commentIndex > 0)
                                                        codePart = normalizedLine.Substring(0, commentIndex);

                                                    continuesPrevious = !string.IsNullOrEmpty(previousLine) &&
                                                                        codePart.EndsWith(lineEnd) &&
                                                                        previousLine.TrimEnd().Length > 0 &&
                                                                        !previousLine.TrimEnd().Last().Equals(';') &&
                                                                        !previousLine.TrimStart().StartsWith(commentPrefix);
                                                }
                                                else if (fileKind == ProjectFileHelper.FileKind.VisualBasic)
                                                {
                                                    // In Visual Basic, a line continues the previous one
                                                    // when the previous line ends with "_" and is not a
                                                    // comment.
                                                    continuesPrevious = !string.IsNullOrEmpty(previousLine) &&
                                                                        previousLine.TrimEnd().Length > 0 &&
                                                                        previousLine.TrimEnd().Last().Equals('_') &&
                                                                        !previousLine.TrimStart().StartsWith(commentPrefix);
                                                }

                                                // A deleted line contributes no code text, only the
                                                // tag and the original line.
                                                if (lineDeleted)
                                                    line = string.Empty;

                                                // For a continued statement, the same templates
                                                // receive the current line as the first argument
                                                // instead of the last.
                                                if (continuesPrevious && !string.IsNullOrEmpty(convertedText))
                                                {
                                                    // A line whose only change was being commented out
                                                    // uses its own template, with the tag text trimmed
                                                    // of trailing newlines.
                                                    if (commentedOut && changeCount == 1)
                                                    {
                                                        convertedText = string.Format(ResourceStrings.GetString(584764489),
                                                            line, Environment.NewLine,
                                                            convertedText.TrimEnd(Environment.NewLine.ToCharArray()));
                                                    }
                                                    else if (keepBackupCheckBox.IsChecked.Value)
                                                    {
                                                        // With keep-backup checked, the template receives
                                                        // the original line, the tag text, the indentation,
                                                        // the comment prefix, a fixed marker and the new
                                                        // line.
                                                        convertedText = string.Format(ResourceStrings.GetString(584764505),
                                                            originalLine, Environment.NewLine, convertedText, indentation,
                                                            commentPrefix, ResourceStrings.GetString(584764477),
                                                            line.TrimStart());
                                                    }
                                                    else
                                                    {
                                                        // Without keep-backup, the template receives the new
                                                        // line, the tag text, the indentation, the comment
                                                        // prefix and the trimmed original line.
                                                        convertedText = string.Format(ResourceStrings.GetString(584764430),
                                                            line, Environment.NewLine, convertedText, indentation,
                                                            commentPrefix, originalLine.TrimStart());
                                                    }
                                                }
                                                else
                                                {
                                                    // Outside a continuation, the tag text comes first
                                                    // in each template, followed by the lines.
                                                    if (commentedOut && changeCount == 1)
                                                    {
                                                        convertedText = string.Format(ResourceStrings.GetString(584765409),
                                                            convertedText, line);
                                                    }
                                                    else if (keepBackupCheckBox.IsChecked.Value)
                                                    {
                                                        convertedText = string.Format(ResourceStrings.GetString(584764505),
                                                            convertedText, originalLine, Environment.NewLine, indentation,
                                                            commentPrefix, ResourceStrings.GetString(584764477),
                                                            line.TrimStart());
                                                    }
                                                    else
                                                    {
                                                        convertedText = string.Format(ResourceStrings.GetString(584764430),
                                                            convertedText, indentation, commentPrefix,
                                                            originalLine.TrimStart(), Environment.NewLine, line);
                                                    }
                                                }

                                                // Every combined form counts as a change to the
                                                // file.
                                                lineChanged = true;
                                            }

                                            // Unchanged non-empty lines also reach this point.
                                            // Raising changeCount keeps the fallback below from
                                            // appending them a second time.
                                            output += convertedText + Environment.NewLine;
                                            changeCount++;
                                        }
                                    }

                                    // Lines not appended above, such as empty code lines, are
                                    // written here as they are.
                                    if (changeCount == 0)
                                    {
                                        output += line + Environment.NewLine;
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception drops the rest of this line's handling, and the loop
                            // continues with the next line.
                            project.AddFormattedError(fileName, lineNumber,
                                string.Format(ResourceStrings.GetString(584765428), ex.Message));
                        }

                        // previousLine keeps the converted line, an emptied deleted line, or the
                        // last line a config helper consumed.
                        previousLine = line;
                    }

                    // The stream is written only when a line-level change happened. A file with
                    // only whole-text changes keeps the earlier write.
                    if (lineChanged)
                    {
                        var newTail =
                            ValueHelpers.FirstOrDefault<string>(ProjectFileHelper.ExtractRecentMatches(output, 1));

                        // When the tail found in the output differs from the original one, every
                        // trailing CR and LF is trimmed from the output.
                        if (originalTail != null && newTail != null && !originalTail.Equals(newTail))
                        {
                            output = output.TrimEnd(Environment.NewLine.ToCharArray());
                        }

                        ProjectFileHelper.WriteWithPreamble(output, fileStream, false);
                    }
                }
            }

            // Config replacements run on the closed file by path, using the parsed version number
            // and both collected dictionaries.
            var replacementsApplied = false;

            if (fileKind == ProjectFileHelper.FileKind.Config)
            {
                try
                {
                    // A failure here is added to the project's errors and does not stop the run.
                    replacementsApplied = ProjectFileHelper.ApplyReplacements(filePath,
                        ProjectAnalysis.ParseNumber(project.GetVersionCode()), configEntries, bindingEntries);
                }
                catch (Exception ex)
                {
                    project.AddErrorMessage(ex.Message);
                }
            }

            // Any change from a stage triggers the encoding rewrite. Without one, the backup copy
            // is deleted.
            if (oneShotApplied | renameApplied | lineChanged | replacementsApplied)
            {
                ProjectFileHelper.RewriteFileEncoding(filePath);
            }
            else if (!string.IsNullOrEmpty(backupPath))
            {
                try
                {
                    // A failed backup deletion is only reported, and the file itself is left
                    // unchanged.
                    File.Delete(backupPath);
                }
                catch (Exception ex)
                {
                    project.AddErrorMessage(ex.Message);
                }
            }
        }
    }
}
