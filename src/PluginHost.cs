/*
 * Loads a plugin assembly from a folder found at construction, picks an exported type by name,
 * creates it and then drives it only through reflection. The constructor must run in order:
 * platform, empty log, path and directory, then Initialize, because Initialize reads all of them.
 * CallUpdaterHaveUpdatesProperty copies the instance's property values into cached fields, which
 * the public getters return. InvokeOnLoad, InvokeWithStrings, ShowWindow and TryInvokeUnload call
 * named methods on the same instance. Failures to load, find or construct the type are not thrown
 * but collected as lines in the log string read through GetOutput.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Migration.Views;

internal sealed class PluginHost
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ProjectFileHelper.PlatformType _PlatformType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Type _Type;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private object _Instance;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _Log;

    private string _UpdateInformerGuid;
    private string _UpdateInformerAssemblyVersion;
    private string _UpdateInformerAssemblyFileVersion;
    private int _UpdateInformerMajor;
    private int _UpdateInformerMinor;
    private bool _UpdateInformerBeta;
    private bool _UpdateInformerContainsUpdaterDll;
    private bool _UpdateInformerIsUpdaterAssemblyLoadSucess;
    private string _UpdateInformerRequestResult;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DirectoryInfo _DllsPathDirectoryCurrentVersion;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string _DllsPathDirectoryCurrentVersionStr;

    public PluginHost(ProjectFileHelper.PlatformType platformType)
    {
        // The platform is stored first because Initialize uses it to choose the assembly file name
        // and ShowWindow uses it to choose the method overload.
        SetPlatform(platformType);
        // Starts the log empty, so any message from the folder lookup in UpdaterWrapperPathes
        // becomes its first line.
        SetOutput(string.Empty);
        Tuple<string, DirectoryInfo> tuple = UpdaterWrapperPathes();
        SetPath(tuple.Item1);
        SetDirectory(tuple.Item2);
        Initialize();
    }

    /// <summary>
    /// Static initializers run in textual order, so DefaultKey is already set when DefaultKeyHash
    /// is computed from it below.
    /// </summary>
    internal static string DefaultKey = "ARepository";

    internal static string DefaultKeyHash = ProjectFileHelper.GetPreviousVersion(DefaultKey);

    public ProjectFileHelper.PlatformType GetPlatform()
    {
        return _PlatformType;
    }

    private void SetPlatform(ProjectFileHelper.PlatformType value)
    {
        _PlatformType = value;
    }

    public Type GetAssemblyType()
    {
        return _Type;
    }

    private void SetAssemblyType(Type value)
    {
        _Type = value;
    }

    public object GetInstance()
    {
        return _Instance;
    }

    private void SetInstance(object value)
    {
        _Instance = value;
    }

    public string GetOutput()
    {
        return _Log;
    }

    public void SetOutput(string value)
    {
        _Log = value;
    }

    /// <summary>
    /// Each call adds exactly one line to the log, ending with Environment.NewLine.
    /// </summary>
    private void LogAppend(string txt)
    {
        SetOutput(GetOutput() + txt + Environment.NewLine);
    }

    /// <summary>
    /// Returns the first string read from the instance in CallUpdaterHaveUpdatesProperty, or empty
    /// when there is no instance; it is null before that method has run.
    /// </summary>
    public string GetDisplayName()
    {
        string updateInformerGuid = _UpdateInformerGuid;
        return updateInformerGuid;
    }

    /// <summary>
    /// Returns the second string property read from the instance, with the same empty and null
    /// rules as GetDisplayName.
    /// </summary>
    public string GetCategory()
    {
        string updateInformerAssemblyVersion = _UpdateInformerAssemblyVersion;
        return updateInformerAssemblyVersion;
    }

    public string GetVersionText()
    {
        string updateInformerAssemblyFileVersion = _UpdateInformerAssemblyFileVersion;
        return updateInformerAssemblyFileVersion;
    }

    public int GetMajorVersion()
    {
        int updateInformerMajor = _UpdateInformerMajor;
        return updateInformerMajor;
    }

    public int GetMinorVersion()
    {
        int updateInformerMinor = _UpdateInformerMinor;
        return updateInformerMinor;
    }

    /// <summary>
    /// Returns the first bool read from the instance, or false when there is no instance.
    /// </summary>
    public bool IsEnabled()
    {
        bool updateInformerBeta = _UpdateInformerBeta;
        return updateInformerBeta;
    }

    /// <summary>
    /// Returns the second bool read from the instance, or false when there is no instance.
    /// </summary>
    public bool IsVisible()
    {
        bool updateInformerContainsUpdaterDll = _UpdateInformerContainsUpdaterDll;
        return updateInformerContainsUpdaterDll;
    }

    /// <summary>
    /// Returns the third bool read from the instance, or false when there is no instance.
    /// </summary>
    public bool IsBeta()
    {
        bool updateInformerIsUpdaterAssemblyLoadSucess = _UpdateInformerIsUpdaterAssemblyLoadSucess;
        return updateInformerIsUpdaterAssemblyLoadSucess;
    }

    /// <summary>
    /// Holds the ToString of the result of the three-argument method call, or empty when there is
    /// no instance.
    /// </summary>
    public string GetStatusText()
    {
        string informerRequestResult = _UpdateInformerRequestResult;
        return informerRequestResult;
    }

    public DirectoryInfo GetDirectory()
    {
        return _DllsPathDirectoryCurrentVersion;
    }

    private void SetDirectory(DirectoryInfo value)
    {
        _DllsPathDirectoryCurrentVersion = value;
    }

    public string GetPath()
    {
        return _DllsPathDirectoryCurrentVersionStr;
    }

    private void SetPath(string value)
    {
        _DllsPathDirectoryCurrentVersionStr = value;
    }

    /// <summary>
    /// Returns at once when the path is null or empty, so the type and instance stay null and
    /// nothing is logged. When the type is already set, a call refreshes the plugin instead of
    /// loading it again.
    /// </summary>
    public void Initialize()
    {
        bool flag = string.IsNullOrEmpty(GetPath());
        if (flag)
        {
            return;
        }
        // The file name is a resource format string filled with
        // ProjectItemRecord.ParseDefaultVersion(); WPF swaps in a different format string. The
        // full path is the directory, then a resource subfolder, then that file name.
        string text = string.Format(ResourceStrings.GetString(584774784), ProjectItemRecord.ParseDefaultVersion());
        bool flag2 = GetPlatform() == ProjectFileHelper.PlatformType.WPF;
        if (flag2)
        {
            text = string.Format(ResourceStrings.GetString(584774761), ProjectItemRecord.ParseDefaultVersion());
        }
        string path = Path.Combine(GetDirectory().FullName, ResourceStrings.GetString(584774738));
        path = Path.Combine(path, text);
        // On a repeat call the assembly is not loaded again: the window is shown, the load method
        // is invoked and the cached values are re-read from the existing instance.
        bool flag3 = GetAssemblyType() != null;
        if (flag3)
        {
            ShowWindow();
            InvokeOnLoad();
            CallUpdaterHaveUpdatesProperty();
            return;
        }
        // Load errors such as a missing file or a bad image are caught and their message logged.
        // The type then stays null, so the not-found message below is logged as well.
        try
        {
            Assembly assembly = Assembly.LoadFrom(path);
            Type[] exportedTypes = assembly.GetExportedTypes();
            bool flag4 = exportedTypes.Length != 0;
            if (flag4)
            {
                Type[] array = exportedTypes;
                // The first exported type whose simple name matches, ignoring case, is taken. Any
                // later match is ignored.
                for (int i = 0; i < array.Length; i++)
                {
                    Type type = array[i];
                    bool flag5 = type.Name.Equals(ResourceStrings.GetString(584774692), StringComparison.OrdinalIgnoreCase);
                    if (flag5)
                    {
                        SetAssemblyType(type);
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogAppend(ex.Message);
        }
        bool flag6 = GetAssemblyType() != null;
        if (flag6)
        {
            // Only a public parameterless constructor is found. Without one, the instance stays
            // null and a resource message is logged.
            ConstructorInfo constructor = GetAssemblyType().GetConstructor(new Type[0]);
            bool flag7 = constructor != null;
            if (flag7)
            {
                SetInstance(constructor.Invoke(new object[0]));
                CallUpdaterHaveUpdatesProperty();
            }
            else
            {
                LogAppend(ResourceStrings.GetString(584774707));
            }
        }
        else
        {
            LogAppend(ResourceStrings.GetString(584775660));
        }
    }

    /// <summary>
    /// Needs a non-null instance to read its properties, and in that case the type must expose the
    /// (object, EventArgs, bool) method with a non-null result, or the call throws. The method is
    /// invoked with this host as the sender, null arguments and false.
    /// </summary>
    private void CallUpdaterHaveUpdatesProperty()
    {
        bool flag = GetInstance() != null;
        if (flag)
        {
            _UpdateInformerGuid = ProjectFileHelper.GetPropertyValue<string>(GetInstance(), ResourceStrings.GetString(584775644));
            _UpdateInformerAssemblyVersion = ProjectFileHelper.GetPropertyValue<string>(GetInstance(), ResourceStrings.GetString(584775597));
            _UpdateInformerAssemblyFileVersion = ProjectFileHelper.GetPropertyValue<string>(GetInstance(), ResourceStrings.GetString(584775614));
            _UpdateInformerMajor = ProjectFileHelper.GetPropertyValue<int>(GetInstance(), ResourceStrings.GetString(584775563));
            _UpdateInformerMinor = ProjectFileHelper.GetPropertyValue<int>(GetInstance(), ResourceStrings.GetString(584775527));
            _UpdateInformerBeta = ProjectFileHelper.GetPropertyValue<bool>(GetInstance(), ResourceStrings.GetString(584775543));
            _UpdateInformerContainsUpdaterDll = ProjectFileHelper.GetPropertyValue<bool>(GetInstance(), ResourceStrings.GetString(584775489));
            _UpdateInformerIsUpdaterAssemblyLoadSucess = ProjectFileHelper.GetPropertyValue<bool>(GetInstance(), ResourceStrings.GetString(584775460));
            MethodInfo method = GetAssemblyType().GetMethod(ResourceStrings.GetString(584775479), new Type[]
            {
                typeof(object),
                typeof(EventArgs),
                typeof(bool)
            });
            _UpdateInformerRequestResult = method.Invoke(GetInstance(), new object[]
            {
                this,
                null,
                false
            }).ToString();
            return;
        }
        // Without an instance every cached value is reset, so the getters never show values left
        // from an earlier instance.
        _UpdateInformerGuid = string.Empty;
        _UpdateInformerAssemblyVersion = string.Empty;
        _UpdateInformerAssemblyFileVersion = string.Empty;
        _UpdateInformerMajor = 0;
        _UpdateInformerMinor = 0;
        _UpdateInformerBeta = false;
        _UpdateInformerContainsUpdaterDll = false;
        _UpdateInformerIsUpdaterAssemblyLoadSucess = false;
        _UpdateInformerRequestResult = string.Empty;
    }

    /// <summary>
    /// Needs Initialize to have found the type, and the named method must exist with an (object,
    /// EventArgs) signature. The instance is passed as its own sender, with null EventArgs.
    /// </summary>
    public void InvokeOnLoad()
    {
        MethodInfo method = GetAssemblyType().GetMethod(ResourceStrings.GetString(584775433), new Type[]
        {
            typeof(object),
            typeof(EventArgs)
        });
        method.Invoke(GetInstance(), new object[]
        {
            GetInstance(),
            null
        });
    }

    /// <summary>
    /// Uses the same method name as InvokeOnLoad, but the five-type signature picks the overload
    /// that also takes three strings, passed in the order owner, slug, branch.
    /// </summary>
    public void InvokeWithStrings(string bitBucketRepoOwner, string bitBucketRepoSlug, string bitBucketRepoBranch)
    {
        MethodInfo method = GetAssemblyType().GetMethod(ResourceStrings.GetString(584775433), new Type[]
        {
            typeof(object),
            typeof(EventArgs),
            typeof(string),
            typeof(string),
            typeof(string)
        });
        method.Invoke(GetInstance(), new object[]
        {
            GetInstance(),
            null,
            bitBucketRepoOwner,
            bitBucketRepoSlug,
            bitBucketRepoBranch
        });
    }

    /// <summary>
    /// Every failure is swallowed, including a null type, a missing method or an exception thrown
    /// inside the plugin. This makes it callable even when loading failed.
    /// </summary>
    public void TryInvokeUnload()
    {
        try
        {
            MethodInfo method = GetAssemblyType().GetMethod(ResourceStrings.GetString(584775454), new Type[]
            {
                typeof(object),
                typeof(EventArgs)
            });
            method.Invoke(GetInstance(), new object[]
            {
                GetInstance(),
                null
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// For WinForms the method is looked up by name alone and invoked without arguments. For WPF
    /// the overload taking one bool is invoked with true. Any other platform value does nothing.
    /// </summary>
    public void ShowWindow()
    {
        bool flag = GetPlatform() == ProjectFileHelper.PlatformType.WinForms;
        if (flag)
        {
            MethodInfo method = GetAssemblyType().GetMethod(ResourceStrings.GetString(584775401));
            method.Invoke(GetInstance(), null);
            return;
        }
        bool flag2 = GetPlatform() == ProjectFileHelper.PlatformType.WPF;
        if (flag2)
        {
            MethodInfo method2 = GetAssemblyType().GetMethod(ResourceStrings.GetString(584775401), new Type[]
            {
                typeof(bool)
            });
            method2.Invoke(GetInstance(), new object[]
            {
                true
            });
        }
    }

    /// <summary>
    /// The path and directory from ProjectFileHelper.GetParentFolderInfo are returned even when it
    /// also reports a message. A non-empty message is only logged.
    /// </summary>
    private Tuple<string, DirectoryInfo> UpdaterWrapperPathes()
    {
        string path;
        DirectoryInfo directory;
        string message;
        ProjectFileHelper.GetParentFolderInfo(out path, out directory, out message);
        bool flag = !string.IsNullOrEmpty(message);
        if (flag)
        {
            LogAppend(message);
        }
        Tuple<string, DirectoryInfo> result = new Tuple<string, DirectoryInfo>(path, directory);
        return result;
    }
}
