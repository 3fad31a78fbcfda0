/*
 * Holds one project item as plain get and set pairs, with its type kept twice, as the enum and as
 * its int value. Each type setter writes both fields, so either getter reads the same value.
 * Version starts from PluginHost.DefaultKey, and ParseDefaultVersion turns that key into an int
 * through ProjectAnalysis.ParseNumber.
 */
using System;
using ProjectConverter.Model;

public sealed class ProjectItemRecord
{
    private int _id;
    private string _projectId;
    private string _assemblyPath;
    private string _referencePath;
    private ProjectItemType _type;
    private int _type2;

    public ProjectItemRecord()
    {
        this.Version = PluginHost.DefaultKey;
    }

    public int GetIndex()
    {
        return _id;
    }

    public void SetIndex(int id)
    {
        _id = id;
    }

    public string GetPath()
    {
        return _projectId;
    }

    public void SetPath(string id)
    {
        _projectId = id;
    }

    public string GetDescription()
    {
        return _assemblyPath;
    }

    public void SetDescription(string path)
    {
        _assemblyPath = path;
    }

    public string GetTag()
    {
        return _referencePath;
    }

    public void SetTag(string path)
    {
        _referencePath = path;
    }

    public string Version
    {
        get;
        set;
    }

    internal static int ParseDefaultVersion()
    {
        // Throws if the key is not text that ParseNumber accepts.
        int num = ProjectAnalysis.ParseNumber(PluginHost.DefaultKey);
        return num;
    }

    public ProjectItemType GetItemType()
    {
        ProjectItemType type = _type;
        return type;
    }

    public void SetItemType(ProjectItemType type)
    {
        _type = type;
        _type2 = (int)type;
    }

    public int GetItemTypeValue()
    {
        int type = _type2;
        return type;
    }

    /// <summary>
    /// Any int is accepted, even one with no named ProjectItemType member; GetItemType then returns
    /// that unnamed value, whose ToString prints the number.
    /// </summary>
    public void SetItemTypeValue(int type)
    {
        _type2 = type;
        _type = (ProjectItemType)type;
    }

    public override string ToString()
    {
        // The path value is labelled Id and the description AssemblyPath.
        string message = string.Format("Type: {0}, Id: {1}, AssemblyPath {2}", this.GetItemType().ToString(), _projectId, _assemblyPath);
        return message;
    }
}
