using System.Collections.Generic;

internal static class ValueHelpers
{
    /// <summary>
    /// The first item of the list, or the type's default when the list is empty.
    /// </summary>
    internal static T FirstOrDefault<T>(List<T> items)
    {
        T result = items.Count > 0 ? items[0] : default(T);
        return result;
    }
}
