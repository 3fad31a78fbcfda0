/*
 * Analyzes one project file as soon as an instance is built: the constructor stores the path and
 * runs Analyze. Analyze takes the name from the file name and the language from the extension,
 * then reads the file line by line for markers fetched through ResourceStrings. A matching
 * reference line leads to a relative assembly path, which is resolved and loaded with
 * Assembly.LoadFile so that its major and minor version can be applied. Exceptions inside the scan
 * are caught and recorded as a Failed check status plus an error entry. The error and detail lists
 * are created on first use by the Add and Clear helpers, and they are joined into the text that
 * ErrorText and Summary return.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Migration.Views;

public sealed class ProjectAnalysis
{
    private string _projectPath;
    /// <summary>
    /// Derived from Version by ApplyVersion; this class never sets it on its own.
    /// </summary>
    private string _normalizedVersion;
    private string _versionCode;
    private string _assemblyVersion;
    /// <summary>
    /// Null until an Add or Clear helper creates it, or SetErrors hands in a list that later calls
    /// then change in place.
    /// </summary>
    private List<string> _errors;
    private List<string> _details;
    /// <summary>
    /// Only SetLoadStatus writes this; Analyze never touches it, but Summary reads it.
    /// </summary>
    private AnalysisStatus _loadStatus;
    /// <summary>
    /// Stays None when the file is missing; Analyze sets it to Successful after applying a version,
    /// or to Failed from the catch.
    /// </summary>
    private AnalysisStatus _checkStatus;
    /// <summary>
    /// Keeps its value when the extension matches neither marker, so a fresh instance reports
    /// Unknown.
    /// </summary>
    private ProjectLanguage _language;

    /// <summary>
    /// Because analysis runs here, a new instance already holds name, version, language and check
    /// status.
    /// </summary>
    public ProjectAnalysis(string projectPath)
    {
        SetProjectPath(projectPath);
        Analyze();
    }

    public string GetProjectPath()
    {
        return _projectPath;
    }

    private void SetProjectPath(string projectPath)
    {
        _projectPath = projectPath;
    }

    public string GetProjectDirectory()
    {
        // A missing file gives an empty string instead of an exception, so ToString can still
        // format a project whose file is gone.
        bool exists = File.Exists(GetProjectPath());
        string directory;
        if (exists)
        {
            directory = Directory.GetParent(GetProjectPath()).FullName;
        }
        else
        {
            directory = string.Empty;
        }
        return directory;
    }

    public string Name
    {
        get;
        private set;
    }

    public string Version
    {
        get;
        private set;
    }

    public string GetNormalizedVersion()
    {
        return _normalizedVersion;
    }

    private void SetNormalizedVersion(string version)
    {
        _normalizedVersion = version;
    }

    public string GetVersionCode()
    {
        return _versionCode;
    }

    private void SetVersionCode(string code)
    {
        _versionCode = code;
    }

    /// <summary>
    /// NumberStyles.Any with the invariant culture accepts signs, surrounding spaces and thousands
    /// separators; null, non-numeric text, nonzero fractional digits or values outside the Int32
    /// range throw.
    /// </summary>
    public static int ParseNumber(string value)
    {
        int number = int.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);
        return number;
    }

    public string GetAssemblyVersion()
    {
        return _assemblyVersion;
    }

    public void SetAssemblyVersion(string version)
    {
        _assemblyVersion = version;
    }

    public List<string> GetErrors()
    {
        return _errors;
    }

    public void SetErrors(List<string> errors)
    {
        _errors = errors;
    }

    /// <summary>
    /// An empty or null error list falls back to one fixed resource text.
    /// </summary>
    public string ErrorText
    {
        get
        {
            string text = GetErrorsText();
            bool isEmpty = string.IsNullOrEmpty(text);
            if (isEmpty)
            {
                text = ResourceStrings.GetString(584775423);
            }
            string result = text;
            return result;
        }
    }

    public List<string> GetDetails()
    {
        return _details;
    }

    public void SetDetails(List<string> details)
    {
        _details = details;
    }

    public AnalysisStatus GetLoadStatus()
    {
        return _loadStatus;
    }

    public void SetLoadStatus(AnalysisStatus status)
    {
        _loadStatus = status;
    }

    /// <summary>
    /// Gives the enum member name, such as "Skipped", not a resource text.
    /// </summary>
    public string LoadStatusText
    {
        get
        {
            AnalysisStatus status = GetLoadStatus();
            string text = status.ToString();
            return text;
        }
    }

    public AnalysisStatus GetCheckStatus()
    {
        return _checkStatus;
    }

    private void SetCheckStatus(AnalysisStatus status)
    {
        _checkStatus = status;
    }

    public string CheckStatusText
    {
        get
        {
            AnalysisStatus status = GetCheckStatus();
            string text = status.ToString();
            return text;
        }
    }

    public ProjectLanguage GetLanguage()
    {
        return _language;
    }

    private void SetLanguage(ProjectLanguage language)
    {
        _language = language;
    }

    /// <summary>
    /// Only C# is mapped through ResourceStrings; every other value shows its member name, e.g.
    /// "VB" or "Unknown".
    /// </summary>
    public string LanguageName
    {
        get
        {
            bool isCSharp = GetLanguage() == ProjectLanguage.CSharp;
            string name;
            if (isCSharp)
            {
                name = ResourceStrings.GetString(584775375);
            }
            else
            {
                name = GetLanguage().ToString();
            }
            return name;
        }
    }

    /// <summary>
    /// Only Analyze assigns this, and it keeps its default when no line carries the platform
    /// marker.
    /// </summary>
    public ProjectFileHelper.PlatformType Platform
    {
        get;
        private set;
    }

    /// <summary>
    /// Set from the project list's check box. An excluded project is left out of Convert.
    /// </summary>
    public bool Excluded
    {
        get;
        set;
    }

    public string Summary
    {
        get
        {
            // A failed check or a skipped load shows the full error text; the other branch yields
            // one fixed message or an empty string.
            bool failed = GetCheckStatus() == AnalysisStatus.Failed || GetLoadStatus() == AnalysisStatus.Skipped;
            string summary;
            if (failed)
            {
                summary = ErrorText;
            }
            else
            {
                // && binds tighter than ||, so this means a Failed load, or a non-null error list
                // with at least one entry; e.g. check Successful, load None and one added error
                // give the fixed message.
                bool hasErrors = GetLoadStatus() == AnalysisStatus.Failed || GetErrors() != null && GetErrors().Count > 0;
                if (hasErrors)
                {
                    summary = ResourceStrings.GetString(584775382);
                }
                else
                {
                    summary = string.Empty;
                }
            }
            return summary;
        }
    }

    public override string ToString()
    {
        string text = string.Format(ResourceStrings.GetString(584775347), Name, Version, GetProjectDirectory());
        return text;
    }

    /// <summary>
    /// All changes to Version inside this class pass through here, which keeps the normalized
    /// version and the version code in step with it.
    /// </summary>
    internal void ApplyVersion(string version)
    {
        Version = version;
        SetNormalizedVersion(ProjectFileHelper.GetPreviousVersion(Version));
        SetVersionCode(ProjectFileHelper.FindVersionKey(Version));
    }

    internal void Analyze()
    {
        // Reset before any check, so a missing file or a failed scan leaves empty Name and Version
        // rather than values from an earlier run.
        Name = string.Empty;
        ApplyVersion(string.Empty);

        // A blank or missing path returns without recording an error, so Summary is empty unless
        // the load status says otherwise.
        if (string.IsNullOrWhiteSpace(GetProjectPath()) || !File.Exists(GetProjectPath()))
        {
            return;
        }

        try
        {
            // Set before the scan, so the name survives a later failure in this block.
            Name = Path.GetFileNameWithoutExtension(GetProjectPath());
            string extension = Path.GetExtension(GetProjectPath());
            if (extension == null)
            {
                SetLanguage(ProjectLanguage.Unknown);
            }
            else if (extension.Equals(ResourceStrings.GetString(584774003), StringComparison.InvariantCultureIgnoreCase))
            {
                SetLanguage(ProjectLanguage.CSharp);
            }
            else if (extension.Equals(ResourceStrings.GetString(584773953), StringComparison.InvariantCultureIgnoreCase))
            {
                SetLanguage(ProjectLanguage.VB);
            }

            bool assemblyFound = false;
            bool referenceFound = false;
            using (StreamReader reader = new StreamReader(GetProjectPath(), Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line with this marker overrides Platform, so the last such line wins;
                    // only the lowercased line is checked for the WPF marker.
                    if (line.Contains(ResourceStrings.GetString(584766794)))
                    {
                        if (line.ToLower().Contains(ResourceStrings.GetString(584775319)))
                        {
                            Platform = ProjectFileHelper.PlatformType.WPF;
                        }
                        else
                        {
                            Platform = ProjectFileHelper.PlatformType.WinForms;
                        }
                    }

                    // Inside this branch the loop reads the next line itself, and reads one more
                    // when that line holds the intermediate marker; only the last line read is
                    // searched for the assembly path. Lines consumed here are not checked for the
                    // platform or reference markers.
                    if (line.Contains(ResourceStrings.GetString(584763970)))
                    {
                        // Set even when no assembly path follows, which picks the second error
                        // message after the loop.
                        referenceFound = true;
                        line = reader.ReadLine();
                        if (line.Contains(ResourceStrings.GetString(584766638)))
                        {
                            line = reader.ReadLine();
                        }

                        if (line.Contains(ResourceStrings.GetString(584775321)))
                        {
                            assemblyFound = true;
                            // Both IndexOf calls find first occurrences; e.g. a start marker at 10
                            // and an end marker at 30 make end 34, so the substring runs from
                            // position 11 to 33, 23 characters.
                            int start = line.IndexOf(ResourceStrings.GetString(584775272), StringComparison.InvariantCultureIgnoreCase);
                            int end = line.IndexOf(ResourceStrings.GetString(584774595), StringComparison.InvariantCultureIgnoreCase) + 4;
                            string relativePath = line.Substring(start + 1, end - start - 1);
                            string directory = string.Empty;

                            if (relativePath.StartsWith(ResourceStrings.GetString(584775280)))
                            {
                                directory = Directory.GetParent(GetProjectPath()).FullName;
                                if (!Directory.Exists(directory))
                                {
                                    throw new Exception(string.Format(ResourceStrings.GetString(584775290), directory));
                                }

                                // Each leading prefix is cut three characters at a time and moves
                                // one folder up; e.g. two prefixes on a project at C:\a\b\c\p give
                                // C:\a.
                                while (relativePath.StartsWith(ResourceStrings.GetString(584775280)))
                                {
                                    relativePath = relativePath.Remove(0, 3);
                                    directory = Directory.GetParent(directory).FullName;
                                    if (!Directory.Exists(directory))
                                    {
                                        throw new Exception(string.Format(ResourceStrings.GetString(584775290), directory));
                                    }
                                }
                            }
                            else
                            {
                                // A path that resolves under the project folder is used from
                                // there. Otherwise its parent is taken from the process's current
                                // directory, and only the file name is combined with it below.
                                string projectDirectory = Path.GetDirectoryName(GetProjectPath());
                                string candidate = Path.Combine(projectDirectory, relativePath);
                                if (File.Exists(candidate))
                                {
                                    directory = projectDirectory;
                                }
                                else
                                {
                                    directory = Directory.GetParent(relativePath).FullName;
                                    relativePath = Path.GetFileName(relativePath);
                                }
                            }

                            // This check covers both branches; every exception thrown from here on
                            // reaches the catch, and its message becomes the error text.
                            if (!Directory.Exists(directory))
                            {
                                throw new Exception(string.Format(ResourceStrings.GetString(584775290), directory));
                            }

                            string assemblyPath = Path.Combine(directory, relativePath);
                            if (!File.Exists(assemblyPath))
                            {
                                throw new Exception(string.Format(ResourceStrings.GetString(584775249), directory));
                            }

                            // The assembly is loaded into the current process; a file that is not
                            // a valid assembly throws, and the catch records the error.
                            Assembly assembly = Assembly.LoadFile(assemblyPath);
                            string company = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute)))?.Company;
                            string title = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute)))?.Title;
                            title = title?.Replace(ResourceStrings.GetString(584775168), string.Empty);
                            title = title?.Replace(ResourceStrings.GetString(584775185), string.Empty);

                            AssemblyName assemblyName = assembly.GetName();
                            int major = assemblyName.Version.Major;
                            int minor = assemblyName.Version.Minor;
                            // A major below 10 gives major, a resource separator and minor, e.g.
                            // 8.1 gives "8", separator, "1"; a major of 10 or more drops the
                            // minor, so 12.3 gives "12".
                            string version = major < 10 ? string.Concat(major, ResourceStrings.GetString(584775192), minor) : major.ToString();
                            ApplyVersion(version);
                            // Each matched reference applies its version again, so the last match
                            // stands, and a later reference that throws turns the status into
                            // Failed.
                            SetCheckStatus(AnalysisStatus.Successful);
                        }
                    }
                }

                // Checked only after the whole file is read: no reference marker gives one
                // message, and a reference without an assembly path gives the other, formatted
                // with a line break.
                if (!referenceFound)
                {
                    throw new Exception(ResourceStrings.GetString(584776160));
                }

                if (referenceFound && !assemblyFound)
                {
                    string message = string.Format(ResourceStrings.GetString(584776129), Environment.NewLine);
                    throw new Exception(message);
                }
            }
        }
        catch (Exception ex)
        {
            // Version keeps whatever was applied before the throw, while the status becomes
            // Failed.
            SetCheckStatus(AnalysisStatus.Failed);
            AddErrorMessage(ex.Message);
        }
    }

    /// <summary>
    /// Clears in place instead of replacing the list, so a list passed to SetDetails or returned by
    /// GetDetails sees the change.
    /// </summary>
    public void ClearDetails()
    {
        bool isNull = GetDetails() == null;
        if (isNull)
        {
            SetDetails(new List<string>());
        }
        else
        {
            GetDetails().Clear();
        }
    }

    public void AddDetail(string file, int line, string message)
    {
        bool isNull = GetDetails() == null;
        if (isNull)
        {
            SetDetails(new List<string>());
        }
        // The encoding's web name is read from ProjectFileHelper at each call, so details added at
        // different times can show different encodings.
        string detail = string.Format(ResourceStrings.GetString(584775842), file, ProjectFileHelper.CurrentEncoding.WebName, line, message);
        GetDetails().Add(detail);
    }

    public string GetDetailsText()
    {
        string text = JoinLines(GetDetails());
        return text;
    }

    public void ClearErrors()
    {
        bool isNull = GetErrors() == null;
        if (isNull)
        {
            SetErrors(new List<string>());
        }
        else
        {
            GetErrors().Clear();
        }
    }

    /// <summary>
    /// The message is passed through a resource format, so GetErrors holds formatted text rather
    /// than raw exception messages.
    /// </summary>
    public void AddErrorMessage(string message)
    {
        bool isNull = GetErrors() == null;
        if (isNull)
        {
            SetErrors(new List<string>());
        }
        string error = string.Format(ResourceStrings.GetString(584775829), message);
        GetErrors().Add(error);
    }

    public void AddFormattedError(string file, int line, string message)
    {
        bool isNull = GetErrors() == null;
        if (isNull)
        {
            SetErrors(new List<string>());
        }
        string error = string.Format(ResourceStrings.GetString(584775780), file, line, message);
        GetErrors().Add(error);
    }

    public string GetErrorsText()
    {
        string text = JoinLines(GetErrors());
        return text;
    }

    /// <summary>
    /// Each entry is formatted together with the text so far and a newline, e.g. entries a and b
    /// give Format(Format("", NL, a), NL, b); a null or empty list yields an empty string.
    /// </summary>
    private string JoinLines(List<string> lines)
    {
        string result = string.Empty;
        if (lines != null)
        {
            foreach (string line in lines)
            {
                result = string.Format(ResourceStrings.GetString(584764489), result, Environment.NewLine, line);
            }
        }
        return result;
    }

    /// <summary>
    /// Shared by load and check status: Analyze sets only Successful or Failed on the check status,
    /// while the load status, Skipped included, comes in through SetLoadStatus.
    /// </summary>
    public enum AnalysisStatus
    {
        None = 0,
        Successful = 1,
        Failed = 2,
        Skipped = 3,
    }

    public enum ProjectLanguage
    {
        Unknown = 0,
        CSharp = 1,
        VB = 2,
    }
}
