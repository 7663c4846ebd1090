// Stand-in for the shipped build's hidden string table, whose strings are not recovered: every id
// gives string.Empty, the one value that every caller accepts (an empty file-dialog filter, empty
// key bytes, an empty name). Labels and texts that come from the table are therefore blank.
internal static class StringResolver
{
    internal static string LookupString(int id)
    {
        return string.Empty;
    }
}
