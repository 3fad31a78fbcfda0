using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Controls;
using Migration.Views;

/// <summary>
/// One platform's line in PlatformSelectionView: it shows the platform and the converter folder
/// that the name and the folder give, named as FolderConversionView names it.
/// </summary>
public sealed class PlatformConverter : UserControl
{
    private ProjectFileHelper.PlatformType _platform;

    /// <summary>
    /// Keeps the platform. The name and the folder come back when the converter folder for the
    /// name already exists in the folder, else two empty strings.
    /// </summary>
    public Task<Tuple<string, string>> DataBind(ProjectFileHelper.PlatformType platform, string name, string folder)
    {
        _platform = platform;
        bool exists = Directory.Exists(Path.Combine(folder, string.Format("{0}_Converter", name)));
        Tuple<string, string> result = exists ? new Tuple<string, string>(name, folder) : new Tuple<string, string>(string.Empty, string.Empty);
        return Task.FromResult(result);
    }

    /// <summary>
    /// Shows what the name and the folder give. A change between a blank and a filled name
    /// enables the control only while the name is not blank.
    /// </summary>
    public void DataBind(string name, string folder, bool changed)
    {
        Content = string.Format("{0}: {1}", _platform, Path.Combine(folder, string.Format("{0}_Converter", name)));
        if (changed)
        {
            IsEnabled = !string.IsNullOrWhiteSpace(name);
        }
    }
}
