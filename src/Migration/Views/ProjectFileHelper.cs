namespace Migration.Views
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;
    using Forms = System.Windows.Forms;
    using System.Management;
    using System.Security.Principal;
    using Microsoft.Win32;
    using System.Windows.Media.Animation;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using Windows = System.Windows;
    using MahApps.Metro.Controls;
    using MahApps.Metro.Controls.Dialogs;
    using System.Xaml;


    /// <summary>
    /// The ProjectFileHelper class.
    /// </summary>
    public static partial class ProjectFileHelper
    {
        /// <summary>
        /// The default encoding.
        /// </summary>
        internal readonly static Encoding DefaultEncoding = Encoding.GetEncoding(ResourceStrings.GetString(584765243));

        /// <summary>
        /// The current encoding.
        /// </summary>
        internal static Encoding CurrentEncoding = DefaultEncoding;

        /// <summary>
        /// The C# version map.
        /// </summary>
        private readonly static Dictionary<string, string> VersionMap = new Dictionary<string, string> { { string.Empty, string.Empty } };

        /// <summary>
        /// The file names to update.
        /// </summary>
        internal readonly static string[] ConfigFileNames = { ResourceStrings.GetString(584766581), ResourceStrings.GetString(584765194), ResourceStrings.GetString(584765168), ResourceStrings.GetString(584766508), ResourceStrings.GetString(584763201), ResourceStrings.GetString(584765150), ResourceStrings.GetString(584765107), ResourceStrings.GetString(584765075), ResourceStrings.GetString(584765042), ResourceStrings.GetString(584765016), ResourceStrings.GetString(584764930), ResourceStrings.GetString(584774132), ResourceStrings.GetString(584774101), ResourceStrings.GetString(584774065) };

        /// <summary>
        /// Initializes static members of the <see cref="ProjectFileHelper" /> class.
        /// </summary>
        static ProjectFileHelper()
        {
            // Builds version pairs for 2 to 100, each mapped to the version one below. Below 10,
            // key and value both carry a suffix. At 10 only the value has it. From 11 on neither
            // does. For example, "10" maps to "9" plus the suffix, and "11" maps to "10".
            for (int idx = 2; idx < 101; idx++)
            {
                if (idx < 10)
                {
                    VersionMap.Add(idx + ResourceStrings.GetString(584774044), (idx - 1) + ResourceStrings.GetString(584774044));
                }
                else if (idx == 10)
                {
                    VersionMap.Add(idx.ToString(), (idx - 1) + ResourceStrings.GetString(584774044));
                }
                else
                {
                    VersionMap.Add(idx.ToString(), (idx - 1).ToString());
                }
            }
        }

        /// <summary>
        /// Detect the file encoding.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        internal static void DetectEncoding(string filePath)
        {
            using (StreamReader reader = new StreamReader(filePath, DefaultEncoding, detectEncodingFromByteOrderMarks: true))
            {
                // CurrentEncoding reflects a byte order mark only after the first read. Peek
                // forces that read without consuming anything. A file without a mark keeps
                // DefaultEncoding.
                reader.Peek();
                // This stored value is shared by every later read and write in this class.
                // Detection for one file must happen before that file is opened, and work on
                // different files must not interleave.
                CurrentEncoding = reader.CurrentEncoding;
            }
        }

        /// <summary>
        /// Gets the source file type.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The file type enum.</returns>
        internal static FileKind GetFileKind(string filePath)
        {
            string ext = Path.GetExtension(filePath);
            FileKind result = FileKind.None;
            // Detection happens before the extension is checked, so this call opens the file and
            // changes CurrentEncoding even when the result is None.
            DetectEncoding(filePath);
            if (ext == null)
            {
                return result;
            }

            if (ext.Equals(ResourceStrings.GetString(584773991), StringComparison.InvariantCultureIgnoreCase))
            {
                result = FileKind.Config;
            }
            else if (ext.Equals(ResourceStrings.GetString(584773993), StringComparison.InvariantCultureIgnoreCase))
            {
                result = FileKind.ResourceDesigner;
            }
            else if (ext.Equals(ResourceStrings.GetString(584774003), StringComparison.InvariantCultureIgnoreCase) || ext.Equals(ResourceStrings.GetString(584773953), StringComparison.InvariantCultureIgnoreCase))
            {
                result = FileKind.ProjectFile;
            }
            else if (ext.Equals(ResourceStrings.GetString(584773975), StringComparison.InvariantCultureIgnoreCase))
            {
                result = FileKind.CSharp;
            }
            else if (ext.Equals(ResourceStrings.GetString(584773976), StringComparison.InvariantCultureIgnoreCase))
            {
                result = FileKind.VisualBasic;
            }

            return result;
        }
        
        /// <summary>
        /// Gets the C# language version.
        /// </summary>
        /// <param name="platformVersion">The version of .Net Framework.</param>
        /// <returns>The C# version string.</returns>
        internal static string GetPreviousVersion(string platformVersion)
        {
            // Throws KeyNotFoundException for any version outside the map.
            var result = VersionMap[platformVersion];
            return result;
        }
        
        /// <summary>
        /// Gets the .Net Framework version.
        /// </summary>
        /// <param name="csVersion">The version of C#.</param>
        /// <returns>The framework version string.</returns>
        internal static string FindVersionKey(string csVersion)
        {
            // Each value occurs once in the map, so at most one key matches. When none does, the
            // default pair is returned and the result is null.
            var result = VersionMap.FirstOrDefault(q => q.Value == csVersion).Key;
            return result;
        }

        /// <summary>
        /// Check whether the directory exists and optionally show a message when it does not.
        /// </summary>
        /// <param name="path">
        /// The directory path.
        /// </param>
        /// <param name="promptIfMissing">
        /// A value indicating whether to show a message when the directory is missing.
        /// </param>
        /// <returns>
        /// A boolean value indicating whether the directory exists.
        /// </returns>
        internal static async Task<bool> ConfirmDirectoryAsync(string path, bool promptIfMissing)
        {
            var result = true;
            if (string.IsNullOrWhiteSpace(path))
            {
                result = false;
            }
            else if (!Directory.Exists(path))
            {
                result = false;
            }

            if (!result && promptIfMissing)
            {
                await PromptMessageAsync(ResourceStrings.GetString(584765262), ResourceStrings.GetString(584766969), MessageDialogStyle.Affirmative);
            }

            return result;
        }

        /// <summary>
        /// Find files with a certain file extension pattern.
        /// </summary>
        /// <param name="path">
        /// The root path.
        /// </param>
        /// <param name="extensions">
        /// The file extensions.
        /// </param>
        /// <returns>
        /// A list of found files.
        /// </returns>
        internal static List<string> FindConfigFiles(string path, List<string> extensions)
        {
            // Matching is by case-insensitive suffix, so an extension entry may be any file-name
            // ending. An empty list matches nothing, and a missing root throws.
            List<string> allResult = Directory.EnumerateFiles(path, ResourceStrings.GetString(584773932), SearchOption.AllDirectories).
                Where(x => extensions.Any(y => x.EndsWith(y, StringComparison.InvariantCultureIgnoreCase))).ToList();

            return allResult;
        }

        /// <summary>
        /// Find all required files repetitively.
        /// </summary>
        /// <param name="paths">
        /// The root path list.
        /// </param>
        /// <param name="fileExtensions">
        /// The file extension pattern list.
        /// </param>
        /// <returns>
        /// A list of found files.
        /// </returns>
        internal static List<string> GetMatchingFiles(List<string> paths, List<string> fileExtensions)
        {
            List<string> result = new List<string>();
            foreach (string dir in paths)
            {
                foreach (string ext in fileExtensions)
                {
                    string compare = ext;
                    // A pattern without the marker is wrapped in a format first. The results are
                    // not de-duplicated, so overlapping roots or patterns return a file more than
                    // once.
                    if (!ext.Contains(ResourceStrings.GetString(584773942)))
                    {
                        compare = string.Format(ResourceStrings.GetString(584773945), ext);
                    }

                    string[] files = Directory.GetFiles(dir, compare, SearchOption.AllDirectories); // getting all files
                    result.AddRange(files);
                }
            }

            return result;
        }

        /// <summary>
        /// Get all files in project.
        /// </summary>
        /// <param name="csProjs">
        /// All C# project list.
        /// </param>
        /// <param name="fileExtensions">
        /// The file extension pattern list
        /// </param>
        /// <returns>
        /// A list of found files.
        /// </returns>
        internal static Dictionary<ProjectAnalysis, List<string>> CollectProjectFiles(ProjectListViewModel csProjs, List<string> fileExtensions)
        {
            Dictionary<ProjectAnalysis, List<string>> files = new Dictionary<ProjectAnalysis, List<string>>();
            // Excluded projects are skipped. The assembly version is set before the files are
            // collected. Add throws if a project appears twice.
            foreach (var project in csProjs.Projects.Where(k => !k.Excluded))
            {
                project.SetAssemblyVersion(csProjs.DllsPathCurrentVersion);
                files.Add(project, FindConfigFiles(project.GetProjectDirectory(), fileExtensions));
            }

            return files;
        }

        /// <summary>
        /// Open and read all file content.
        /// </summary>
        /// <param name="path">
        /// The source file path.
        /// </param>
        /// <param name="content">
        /// All file content. 
        /// </param>
        /// <returns>
        /// The file stream.
        /// </returns>
        internal static FileStream OpenAndReadText(string path, out string content)
        {
            // The stream stays open for both reading and writing so the same handle can rewrite
            // the file. The caller owns it and must dispose it. On return its position is at the
            // end.
            var fs = File.Open(path, FileMode.Open, FileAccess.ReadWrite);
            // Convert.ToInt32 throws OverflowException for files of 2 GB or more.
            var length = Convert.ToInt32(fs.Length);
            byte[] buffer = new byte[length];
            int offset = 0, count;
            // Read may return fewer bytes than requested, so the loop continues until the buffer
            // is full or the stream ends.
            while (length > 0 && (count = fs.Read(buffer, offset, length)) > 0)
            {
                offset += count;
                length -= count;
            }
            
            // Encoding.GetString does not strip a byte order mark, so a file that starts with one
            // yields content whose first character is that mark. Encoding the content again puts
            // the same preamble bytes back at the start.
            content = CurrentEncoding.GetString(buffer);
            return fs;
        }
        
        /// <summary>
        /// Write all content into current stream.
        /// </summary>
        /// <param name="content">
        /// The file content.
        /// </param>
        /// <param name="stream">
        /// The file stream.
        /// </param>
        /// <param name="containsPreamble">
        /// A value indicating whether the content contains preamble or not.
        /// </param>
        internal static void WriteWithPreamble(string content, FileStream stream, bool containsPreamble)
        {
            byte[] bytes = CurrentEncoding.GetBytes(content);
            bool writeFile = true;
            if (containsPreamble)
            {
                // With containsPreamble set, the file is written only when the preamble has to be
                // added. An encoding with an empty preamble therefore never causes a write.
                writeFile = false;
                var preambleBytes = CurrentEncoding.GetPreamble();
                int length = preambleBytes.Length;
                if (length > 0)
                {
                    var tempBytes = new byte[length];
                    // If the content is shorter than the preamble, the unfilled slots stay zero
                    // and the comparison fails. The preamble is then prepended. For example, empty
                    // content under UTF-8 becomes just the three preamble bytes.
                    for (int i = 0; i < length && i < bytes.Length; i++)
                    {
                        tempBytes[i] = bytes[i];
                    }

                    // The leading bytes are compared with the encoding's preamble so that a
                    // preamble already carried in the content is not written twice. A file whose
                    // bytes already begin with it is left untouched.
                    if (!StructuralComparisons.StructuralEqualityComparer.Equals(tempBytes, preambleBytes))
                    {
                        var tempBuffer = preambleBytes.Concat(bytes);
                        bytes = tempBuffer.ToArray();
                        writeFile = true;
                    }
                }
            }
            
            if (writeFile)
            {
                stream.Seek(0, SeekOrigin.Begin);
                // SetLength truncates the file to the new size, so a shorter rewrite leaves none
                // of the old trailing bytes behind.
                stream.SetLength(bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }
        
        /// <summary>
        /// Rewrite the file with the encoding preamble.
        /// </summary>
        /// <param name="path">
        /// The file path.
        /// </param>
        internal static void RewriteFileEncoding(string path)
        {
            try
            {
                using (var stream = OpenAndReadText(path, out var content))
                {
                    WriteWithPreamble(content, stream, true);
                }
            }
            catch (Exception ex)
            {
                // Only the message text and path reach the caller. The original exception type is
                // not kept.
                throw new Exception(string.Format(ResourceStrings.GetString(584773901), path, ex.Message));
            }
        }

        /// <summary>
        /// Get target installation directory path.
        /// </summary>
        /// <param name="subKey">
        /// The registry sub key.
        /// </param>
        /// <param name="version">
        /// The .Net Framework version.
        /// </param>
        /// <returns>
        /// The target installation directory path.
        /// </returns>
        internal static string ReadRegistryValue(string subKey, string version)
        {
            string result;
            RegistryKey localKey;
            RegistryKey registryKey = Registry.LocalMachine;
            localKey = registryKey.OpenSubKey(subKey);
            try
            {
                double num = Convert.ToDouble(version, System.Globalization.CultureInfo.InvariantCulture);
                if (num < 8.0)
                {
                    result = (string)localKey.GetValue(ResourceStrings.GetString(584773882));
                }
                else
                {
                    // From version 8 on, the value name is a prefix followed by the version text
                    // as given, for example the prefix plus "12.0".
                    result = (string)localKey.GetValue(ResourceStrings.GetString(584773841) + version);
                }
            }
            catch (Exception)
            {
                result = null;
            }
            finally
            {
                localKey?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Set target installation assembly folder path.
        /// </summary>
        /// <param name="version">
        /// The .Net Framework version.
        /// </param>
        /// <returns>
        /// The installation path.
        /// </returns>
        internal static string GetInstallPath(string version)
        {
            string result = string.Empty;
            string tempPath = ReadRegistryValue(ResourceStrings.GetString(584773807), version);
            if (tempPath == null)
            {
                // The second registry location is read only when the first gives nothing.
                tempPath = ReadRegistryValue(ResourceStrings.GetString(584773775), version);
            }

            if (tempPath != null)
            {
                var dir = new DirectoryInfo(tempPath);
                tempPath += ResourceStrings.GetString(584773747);
                result = tempPath;
            }

            // An empty string, never null, means neither location held a path.
            return result;
        }

        /// <summary>
        /// Replace namespace and binary file name.
        /// </summary>
        /// <param name="path">
        /// The csproj file path.
        /// </param>
        /// <param name="version">
        /// The .Net Framework version.
        /// </param>
        /// <param name="compareCollection">
        /// The collection used for the additional replacements.
        /// </param>
        /// <param name="compareBuffer">
        /// The collection need to compare and replace.
        /// </param>
        /// <returns>
        /// A value indicating whether process replacing action or not.
        /// </returns>
        internal static bool ApplyReplacements(string path, double version, Dictionary<string, KeyValuePair<string, string>> compareCollection, Dictionary<string, KeyValuePair<string, string>> compareBuffer)
        {
            string content;
            bool writeFile = false;
            try
            {
                bool targetFrameworkVersionContent = false;
                using (var stream = OpenAndReadText(path, out content))
                {
                    foreach (var insertKvp in compareBuffer)
                    {
                        var value = insertKvp.Value;
                        int index = content.IndexOf(value.Key, StringComparison.InvariantCultureIgnoreCase);
                        if (index < 0)
                        {
                            continue;
                        }

                        targetFrameworkVersionContent = true;
                        content = content.Replace(value.Key, value.Value);
                        writeFile = true;
                        
                        // The follow-up replacement stored under the same key runs only after the
                        // primary text for that key was found.
                        if (compareCollection.ContainsKey(insertKvp.Key))
                        {
                            value = compareCollection[insertKvp.Key];
                            index = content.IndexOf(value.Key, StringComparison.InvariantCultureIgnoreCase);
                            if (index < 0)
                            {
                                continue;
                            }

                            content = content.Replace(value.Key, value.Value);
                        }
                    }
                    
                    // The extra replacement for versions above 8 applies only when at least one
                    // entry of compareBuffer matched.
                    if (targetFrameworkVersionContent && version > 8.0)
                    {
                        int index = content.IndexOf(ResourceStrings.GetString(584773703), StringComparison.InvariantCultureIgnoreCase);
                        if (index > 0)
                        {                            
                            content = content.Replace(ResourceStrings.GetString(584773703), ResourceStrings.GetString(584773664));
                            writeFile = true;
                        }
                    }

                    // The file is rewritten even when no replacement matched. The return value
                    // only reports whether one was made.
                    WriteWithPreamble(content, stream, false);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(ResourceStrings.GetString(584773645), path, ex.Message));
            }
            return writeFile;
        }
        
        /// <summary>
        /// Collect the tool paths of every known file and transform them to a collection.
        /// </summary>
        /// <param name="project">
        /// The C# project.
        /// </param>
        /// <param name="compareBuffer">
        /// The collection store old and new data.
        /// </param>
        /// <param name="included">
        /// The source string.
        /// </param>
        internal static void UpdateAllConfigs(ProjectAnalysis project, Dictionary<string, KeyValuePair<string, string>> compareBuffer, string included)
        {
            // The names are processed in array order. Each found name adds one entry, so the same
            // buffer must not be filled twice.
            foreach (string cmd in ConfigFileNames)
            {
                UpdateConfig(project, compareBuffer, included, cmd);
            }
        }
        
        /// <summary>
        /// Doing collecting action.
        /// </summary>
        /// <param name="project">
        /// The C# project.
        /// </param>
        /// <param name="collection">
        /// A dictionary need to fill up.
        /// </param>
        /// <param name="preCompile">
        /// The source string.
        /// </param>
        /// <param name="tvalue">
        /// The file name to look for.
        /// </param>
        internal static void UpdateConfig(ProjectAnalysis project, Dictionary<string, KeyValuePair<string, string>> collection, string preCompile, string tvalue)
        {
            // A dictionary created here is not seen by the caller. Callers that need the collected
            // entry must pass an existing one.
            if (collection == null)
            {
                collection = new Dictionary<string, KeyValuePair<string, string>>();
            }

            string sIncluded = tvalue, toolsPath;
            int pVersion = ProjectAnalysis.ParseNumber(project.Version);
            int targetVersion = ProjectAnalysis.ParseNumber(project.GetVersionCode());
            // For source versions above 8, the name to search for gets a version-specific segment,
            // so the project line is matched in its versioned form.
            if (pVersion > 8)
            {
                toolsPath = ResourceStrings.GetString(584774648) + pVersion + ResourceStrings.GetString(584774595);
                tvalue = tvalue.Replace(ResourceStrings.GetString(584774595), toolsPath);
            }
            
            string compareNode = string.Format(ResourceStrings.GetString(584774612), tvalue);
            if (preCompile.Contains(compareNode))
            {
                string dllPath = project.GetAssemblyVersion();
                // A project without an assembly path cannot be rewritten, so the message reports
                // the target version code.
                if (string.IsNullOrEmpty(dllPath))
                {
                    throw new Exception(string.Format(ResourceStrings.GetString(584774563), project.GetVersionCode()));
                }

                string matchString = tvalue;
                if (targetVersion == 9)
                {
                    // Only the first character of the version code is used. For example, a code
                    // starting with "9" contributes "9".
                    toolsPath = ResourceStrings.GetString(584774648) + project.GetVersionCode().Substring(0, 1) + ResourceStrings.GetString(584774595);
                    matchString = tvalue.Replace(ResourceStrings.GetString(584774595), toolsPath);
                }
                else if (targetVersion > 9)
                {
                    var sourceVersion = ResourceStrings.GetString(584774648) + pVersion + ResourceStrings.GetString(584774595);
                    var destVersion = ResourceStrings.GetString(584774648) + targetVersion + ResourceStrings.GetString(584774595);
                    // This replaces the source version segment with the target one. It changes the
                    // name only if the earlier step inserted that segment, which happens when
                    // pVersion is above 8.
                    matchString = tvalue.Replace(sourceVersion, destVersion);
                }

                // The first marker that matches decides the subfolder. The second is checked only
                // when the first is absent.
                if (matchString.Contains(ResourceStrings.GetString(584774484)))
                {
                    dllPath = Path.Combine(dllPath, ResourceStrings.GetString(584774484));
                }
                else if (matchString.Contains(ResourceStrings.GetString(584774494)))
                {
                    dllPath = Path.Combine(dllPath, ResourceStrings.GetString(584774494));
                }

                // The rebuilt line takes the same leading indentation as the original one.
                string mBuild = Path.Combine(dllPath, matchString), space = GetIndentation(preCompile);
                string finalString = string.Format(ResourceStrings.GetString(584774432), space, mBuild);
                // The entry is keyed by the unmodified file name and maps the original line to the
                // rebuilt one. Add throws if that name was already collected into this dictionary.
                collection.Add(sIncluded, new KeyValuePair<string, string>(preCompile, finalString));
            }
        }
        
        /// <summary>
        /// Collect the include string and replace rule.
        /// </summary>
        /// <param name="project">
        /// The C# project
        /// </param>
        /// <param name="compareCollection">
        /// The collection used to remember old and new data.
        /// </param>
        /// <param name="included">
        /// The source include string.
        /// </param>
        internal static void UpdateAllBindings(ProjectAnalysis project, Dictionary<string, KeyValuePair<string, string>> compareCollection, string included)
        {
            foreach (string cmd in ConfigFileNames)
            {
                UpdateBinding(project, compareCollection, included, cmd);
            }
        }

        /// <summary>
        /// Doing collecting action.
        /// </summary>
        /// <param name="project">
        /// The C# project.
        /// </param>
        /// <param name="compareCollection">
        /// The collection used to remember old and new data.
        /// </param>
        /// <param name="preCompile">
        /// The source include string
        /// </param>
        /// <param name="included">
        /// The file name to look for
        /// </param>
        internal static void UpdateBinding(ProjectAnalysis project, Dictionary<string, KeyValuePair<string, string>> compareCollection, string preCompile, string included)
        {
            string content, sPath;
            int pVersion = ProjectAnalysis.ParseNumber(project.Version);
            int targetVersion = ProjectAnalysis.ParseNumber(project.GetVersionCode());
            if (compareCollection == null)
            {
                compareCollection = new Dictionary<string, KeyValuePair<string, string>>();
            }

            string fIncluded = included;
            if (pVersion > 8)
            {
                sPath = ResourceStrings.GetString(584774648) + pVersion + ResourceStrings.GetString(584774595);
                included = included.Replace(ResourceStrings.GetString(584774595), sPath);
            }

            // The last four characters are dropped, for example "Name.dll" becomes "Name". A name
            // shorter than four characters throws ArgumentOutOfRangeException.
            included = included.Substring(0, included.Length - 4);
            string compareString = string.Format(ResourceStrings.GetString(584774402), included);
            if (preCompile.Contains(compareString))
            {
                content = preCompile;
                // Only the text before the first comma is kept, followed by a fixed suffix. Any
                // further comma-separated parts of the original line are discarded.
                string[] splits = content.Split(new[] { ',' });
                if (splits.Length > 1)
                {
                    content = splits[0] + ResourceStrings.GetString(584763959);
                }

                string stemp = included;
                if (targetVersion == 9)
                {
                    stemp = included + ResourceStrings.GetString(584774648) + targetVersion;
                }
                else if (targetVersion > 9)
                {
                    var sourceVersion = ResourceStrings.GetString(584774648) + pVersion;
                    var destVersion = ResourceStrings.GetString(584774648) + targetVersion;
                    stemp = included.Replace(sourceVersion, destVersion);
                }

                content = content.Replace(included, stemp);
                // The entry is keyed by the name before any version rewrite. Add throws when the
                // same name is already present in the collection.
                compareCollection.Add(fIncluded, new KeyValuePair<string, string>(preCompile, content));
            }
        }

        /// <summary>
        /// Get string space.
        /// </summary>
        /// <param name="source">
        /// The source string.
        /// </param>
        /// <returns>
        /// The special string.
        /// </returns>
        internal static string GetIndentation(string source)
        {
            // Counts the leading whitespace characters and returns that many spaces, so tabs
            // become single spaces. For example, a tab followed by two spaces gives three spaces.
            int c = source.TakeWhile(k => char.IsWhiteSpace(k)).Count();
            string result = new string(' ', c);
            return result;
        }

        /// <summary>
        /// Get dependency object property in design time.
        /// </summary>
        /// <param name="node">
        /// The source dependency object.
        /// </param>
        /// <returns>
        /// A value from dependency object.
        /// if works in design time, return true otherwise return false.
        /// </returns>
        internal static bool IsInDesignMode(DependencyObject node)
        {
            bool isInDesignModeProperty = DesignerProperties.GetIsInDesignMode(node);
            return isInDesignModeProperty;
        }

        internal static void GetParentFolderInfo(out string version, out DirectoryInfo directory, out string error)
        {
            // BaseDirectory ends with a separator, so GetDirectoryName returns the application
            // folder itself and GetParent goes one level up.
            string currentProcessFolder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            version = string.Empty;
            error = string.Empty;
            directory = null;
            try
            {
                // GetParent returns null at a drive root. The resulting exception is caught and
                // reported through error.
                directory = Directory.GetParent(currentProcessFolder);
                version = directory.Name;
                // The parent folder name is accepted as a version only when it starts with the
                // expected prefix. Otherwise version becomes empty, but directory is still
                // returned.
                if (!version.StartsWith(ResourceStrings.GetString(584774368), StringComparison.InvariantCultureIgnoreCase))
                {
                    version = string.Empty;
                }
            }
            catch (Exception ex)
            {
                directory = null;
                version = string.Empty;
                error = ex.Message;
            }

            // When nothing threw but no version was found, a fixed message is supplied, so error
            // is empty only on success.
            if (string.IsNullOrEmpty(error) && string.IsNullOrEmpty(version))
            {
                error = ResourceStrings.GetString(584774390);
            }
        }

        internal static async Task<Tuple<string, DirectoryInfo>> GetParentFolderInfoAsync(DependencyObject node)
        {
            string versionText, versionError;
            DirectoryInfo versionDirectory;
            GetParentFolderInfo(out versionText, out versionDirectory, out versionError);
            // The dialog is informational only. The tuple is returned whether or not an error
            // occurred.
            if (!string.IsNullOrEmpty(versionError))
            {
                await PromptMessageAsync(versionError, ResourceStrings.GetString(584766969), MessageDialogStyle.Affirmative);
            }

            return (new Tuple<string, DirectoryInfo>(versionText, versionDirectory));
        }

        /// <summary>
        /// Show message box.
        /// </summary>
        /// <param name="message">
        /// The message need to show.
        /// </param>
        /// <param name="caption">
        /// The message box title.
        /// </param>
        /// <param name="dialogStyle">
        /// The message box style.
        /// </param>
        /// <param name="dialogSettings">
        /// The message box settings.
        /// </param>
        /// <returns>
        /// The message dialog result.
        /// </returns>
        internal static async Task<MessageDialogResult> PromptMessageAsync(string message, string caption, MessageDialogStyle dialogStyle = MessageDialogStyle.AffirmativeAndNegative, MetroDialogSettings dialogSettings = null)
        {
            if (dialogSettings == null)
            {
                // Custom button texts are applied only when no settings were passed and the style
                // shows a negative button.
                if (dialogStyle == MessageDialogStyle.AffirmativeAndNegative || dialogStyle == MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary)
                {
                    dialogSettings = new MetroDialogSettings
                    {
                        AffirmativeButtonText = ResourceStrings.GetString(584765275),
                        NegativeButtonText = ResourceStrings.GetString(584765229),
                        FirstAuxiliaryButtonText = ResourceStrings.GetString(584765236)
                    };
                }
            }

            // Must run on the UI thread. If the main window is not a MetroWindow, null is passed
            // as the dialog owner.
            MetroWindow mainWindow = Application.Current.MainWindow as MetroWindow;
            var task = await DialogManager.ShowMessageAsync(mainWindow, caption, message, dialogStyle, dialogSettings);
            return task;
        }

        /// <summary>
        /// Textbox text changed event, using for product key check when user input.
        /// </summary>
        /// <param name="textBox">
        /// The event initialized textBox.
        /// </param>
        /// <param name="args">
        /// The event arguments.
        /// </param>
        /// <returns>
        /// A value indicating product key is correct after input.
        /// </returns>
        internal static bool FormatProductKeyInput(TextBox textBox, TextChangedEventArgs args)
        {
            string content = textBox.Text;
            if (!string.IsNullOrEmpty(content))
            {
                bool addingContent = args.Changes.Count(k => k.AddedLength > 0) > 0;
                if (addingContent)
                {
                    // After the 5th, 11th, 17th or 23rd character a separator is appended, so
                    // typing inserts group separators automatically. Deletions never reach this
                    // branch, so separators can still be removed.
                    bool formatGUID = content.Length == 5 || content.Length == 11 || content.Length == 17 || content.Length == 23;
                    if (formatGUID)
                    {
                        content += ResourceStrings.GetString(584774359);
                    }
                    else
                    {
                        bool overflowGUID = content.Length > 29;
                        if (overflowGUID)
                        {
                            content = content.Substring(0, 29);
                        }
                    }

                    // A 29-character entry, or 25 characters without separators, is stripped of
                    // separators and reformatted by the pattern. This covers both typing and
                    // pasting a complete key.
                    bool valiatedGUID = content.Length == 29 || (content.Length == 25 && !content.Contains(ResourceStrings.GetString(584774359)));
                    if (valiatedGUID)
                    {
                        content = Regex.Replace(content.Replace(ResourceStrings.GetString(584774359), string.Empty), ResourceStrings.GetString(584774367), ResourceStrings.GetString(584774273));
                    }

                    // Assigning Text raises TextChanged again, and the nested call sees the
                    // already adjusted length. The caret is moved to the end because the
                    // assignment resets it.
                    textBox.Text = content;
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                }
            }

            // True only when the current text is a complete 29-character key recognized by
            // DetectPlatform.
            bool result = DetectPlatform(content) != PlatformType.None;
            return result;
        }

        /// <summary>
        /// Validate the product key before checking.
        /// </summary>
        /// <param name="content">
        /// The product key string need to verify.
        /// </param>
        /// <returns>
        /// A value indicating the string is valid or not
        /// </returns>
        internal static bool IsValidProductKey(string content)
        {
            bool result = content.Length == 29 && DetectPlatform(content) != PlatformType.None;
            return result;
        }

        /// <summary>
        /// Check the product key text value, it is WPF or Windows Form.
        /// </summary>
        /// <param name="content">
        /// The text content.
        /// </param>
        /// <returns>
        /// The result of checking.
        /// </returns>
        internal static PlatformType DetectPlatform(string content)
        {
            string pattern;
            Regex reg;
            // Anything not exactly 29 characters long, or lacking the separator, is rejected
            // before any pattern is tried.
            if (content.Length != 29 || (!content.Contains(ResourceStrings.GetString(584774359))))
            {
                return PlatformType.None;
            }

            pattern = ResourceStrings.GetString(584774300);
            reg = new Regex(pattern);
            // The WinForms pattern is tried first, so a key matching both patterns is reported as
            // WinForms.
            if (reg.IsMatch(content))
            {
                return PlatformType.WinForms;
            }

            pattern = ResourceStrings.GetString(584774218);
            reg = new Regex(pattern);
            return reg.IsMatch(content) ? PlatformType.WPF : PlatformType.None;
        }

        /// <summary>
        /// Skip certain lines which doesn't contain target key words.
        /// </summary>
        /// <param name="content">
        /// The content need to skip.
        /// </param>
        /// <param name="charMaxCount">
        /// The maximum count.
        /// </param>
        /// <returns>
        /// The string list.
        /// </returns>
        internal static List<string> ExtractRecentMatches(string content, int charMaxCount)
        {
            List<string> lines = new List<string>();
            // RightToLeft yields matches from the end of the content, and inserting at the front
            // restores document order. The result holds at most the last charMaxCount matches. For
            // example, five matches with a limit of 3 give the last three in order. A limit of
            // zero or less gives an empty list.
            var matchs = Regex.Match(content, ResourceStrings.GetString(584774144), RegexOptions.Multiline | RegexOptions.RightToLeft);
            while (matchs.Success && lines.Count < charMaxCount)
            {
                lines.Insert(0, matchs.Value);
                matchs = matchs.NextMatch();
            }

            return lines;
        }

        /// <summary>
        /// Get property value by path.
        /// </summary>
        /// <typeparam name="T">
        /// The target type
        /// </typeparam>
        /// <param name="source">
        /// The source value.
        /// </param>
        /// <param name="propertyPath">
        /// The property path.
        /// </param>
        /// <returns>
        /// The result.
        /// </returns>
        internal static T GetPropertyValue<T>(object source, string propertyPath)
        {
            object result = null;
            try
            {
                // Only a single property name is looked up, not a dotted path. A null source or an
                // unknown name returns default(T) through the catch.
                result = source.GetType().GetProperty(propertyPath).GetValue(source, null);
            }
            catch
            {
                return default(T);
            }

            // The cast lies outside the try, so a type mismatch throws. A boxed int read as long
            // also throws, because unboxing requires the exact type.
            return result == null ? default(T) : (T)result;
        }

        /// <summary>
        /// Check whether current user is administrator.
        /// </summary>
        /// <returns>
        /// A value indicating the user is administrator or not. 
        /// </returns>
        internal static bool IsRunningAsAdmin()
        {
            bool result;
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                // Under UAC a non-elevated process of an administrator account returns false here.
                result = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                result = false;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }


        /// <summary>
        /// Force the window UI refreshing.
        /// </summary>
        /// <param name="anything">
        /// The anyone inherited from DependencyObject class.
        /// </param>
        internal static void InvokeWhenIdle(DependencyObject anything)
        {
            // The synchronous Invoke at ApplicationIdle returns only after all higher-priority
            // work, including layout and render, has been processed. On the UI thread it waits in
            // a nested dispatcher loop. From another thread it blocks that thread until the UI is
            // idle.
            anything.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new IdleCallback(delegate { }));
        }

        /// <summary>
        /// The callback invoked when the dispatcher is idle.
        /// </summary>
        private delegate void IdleCallback();

        /// <summary>
        /// The kind of a file to convert.
        /// </summary>
        internal enum FileKind
        {
            /// <summary>
            /// The none.
            /// </summary>
            None,

            /// <summary>
            /// The project file.
            /// </summary>
            ProjectFile,

            /// <summary>
            /// The config file.
            /// </summary>
            Config,

            /// <summary>
            /// The C# file.
            /// </summary>
            CSharp,

            /// <summary>
            /// The Visual Basic file.
            /// </summary>
            VisualBasic,

            /// <summary>
            /// The resource designer file.
            /// </summary>
            ResourceDesigner,
        }

        /// <summary>
        /// The current platform type.
        /// </summary>
        public enum PlatformType
        {
            /// <summary>
            /// The none.
            /// </summary>
            None, 

            /// <summary>
            /// The win forms.
            /// </summary>
            WinForms, 

            /// <summary>
            /// The w p f.
            /// </summary>
            WPF,
        }
    }
}
