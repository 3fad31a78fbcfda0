// Stand-in for the program's hidden string table. The code looks up its own strings by id
// through GetString; that table is not part of this source, and by the owner's rule none of
// its strings is decoded or written out here. Every id therefore gives an empty string, and
// whatever needs those strings cannot give its real result.
internal static class ResourceStrings
{
    internal static string GetString(int id)
    {
        return string.Empty;
    }
}
