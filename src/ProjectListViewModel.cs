/*
 * A view model holding a list of ProjectAnalysis objects, one for each path that
 * ProjectFileHelper.FindConfigFiles finds under a root folder. Setting ProjectsRootPath raises its
 * notification and then rebuilds Projects in place. Every property raises PropertyChanged through
 * the base class.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using Migration.Views;

public sealed class ProjectListViewModel : ObservableObject
{
    /// <summary>
    /// Assigning this public field directly skips the Projects notification that the property
    /// setter raises.
    /// </summary>
    public ObservableCollection<ProjectAnalysis> projectList;
    private ProjectAnalysis _SelectedProject;
    private ObservableCollection<ProjectAnalysis> _SelectedProjects;
    private string _ProjectsRootPath;
    private string _DllsPathCurrentVersion;
    private Visibility _DevelopeVisibility;

    /// <summary>
    /// Both collections start empty and non-null, so ProjectsCreate can call Clear before any list
    /// was supplied.
    /// </summary>
    public ProjectListViewModel()
    {
        Projects = new ObservableCollection<ProjectAnalysis>();
        SelectedProjects = new ObservableCollection<ProjectAnalysis>();
    }

    /// <summary>
    /// this() runs first, then the supplied collection replaces the empty one. It must be non-null
    /// for a later ProjectsRootPath set to work.
    /// </summary>
    public ProjectListViewModel(ObservableCollection<ProjectAnalysis> projects)
        : this()
    {
        Projects = projects;
    }

    public ObservableCollection<ProjectAnalysis> Projects
    {
        get
        {
            ObservableCollection<ProjectAnalysis> projects = projectList;
            return projects;
        }
        set
        {
            // Compares references, so setting the same collection again raises no notification.
            if (projectList != value)
            {
                projectList = value;
                RaisePropertyChanged("Projects");
            }
        }
    }

    public ProjectAnalysis SelectedProject
    {
        get
        {
            ProjectAnalysis result = _SelectedProject;
            return result;
        }
        set
        {
            if (!ReferenceEquals(_SelectedProject, value))
            {
                _SelectedProject = value;
                RaisePropertyChanged("SelectedProject");
            }
        }
    }

    public ObservableCollection<ProjectAnalysis> SelectedProjects
    {
        get
        {
            ObservableCollection<ProjectAnalysis> selectedProjects = _SelectedProjects;
            return selectedProjects;
        }
        set
        {
            if (_SelectedProjects != value)
            {
                _SelectedProjects = value;
                RaisePropertyChanged("SelectedProjects");
            }
        }
    }

    public string ProjectsRootPath
    {
        get
        {
            string projectsRootPath = _ProjectsRootPath;
            return projectsRootPath;
        }
        // There is no equality check, so each set raises the notification and rebuilds the list,
        // even when the value is unchanged.
        set
        {
            _ProjectsRootPath = value;
            RaisePropertyChanged("ProjectsRootPath");
            ProjectsCreate();
        }
    }

    /// <summary>
    /// Clears and refills the existing collection, so bound views see collection changes rather
    /// than a new Projects value. A missing directory leaves the list empty. The folder names bin
    /// and obj are passed to FindConfigFiles, and each path it returns becomes one ProjectAnalysis,
    /// in the returned order.
    /// </summary>
    private void ProjectsCreate()
    {
        Projects.Clear();
        string projectsRootPath = ProjectsRootPath;
        bool flag = Directory.Exists(projectsRootPath);
        if (flag)
        {
            System.Collections.Generic.List<string> directories = ProjectFileHelper.FindConfigFiles(projectsRootPath, new System.Collections.Generic.List<string>
            {
                "bin",
                "obj"
            });
            foreach (string path in directories)
            {
                ProjectAnalysis item = new ProjectAnalysis(path);
                Projects.Add(item);
            }
        }
    }

    public string DllsPathCurrentVersion
    {
        get
        {
            string dllsPathCurrentVersion = _DllsPathCurrentVersion;
            return dllsPathCurrentVersion;
        }
        // Raises the notification on every set, with no check for an equal value.
        set
        {
            _DllsPathCurrentVersion = value;
            RaisePropertyChanged("DllsPathCurrentVersion");
        }
    }

    public Visibility DevelopeVisibility
    {
        get
        {
            Visibility developeVisibility = _DevelopeVisibility;
            return developeVisibility;
        }
        set
        {
            _DevelopeVisibility = value;
            RaisePropertyChanged("DevelopeVisibility");
        }
    }
}
