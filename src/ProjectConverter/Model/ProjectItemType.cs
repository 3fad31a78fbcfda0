/*
 * Names six kinds of project item change, from one-shot changes to deleted items.
 */
namespace ProjectConverter.Model
{
    public enum ProjectItemType
    {
        OneShotChanges,
        MethodChanges,
        ParametersChanges,
        CommentOnly,
        ReplacedItem,
        DeletedItem
    }
}
