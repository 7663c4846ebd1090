namespace Jalvalix.Licensing.Util
{
    /// <summary>
    /// String checks shared by the licence data classes.
    /// </summary>
    internal static class StringHelper
    {
        /// <summary>
        /// True for null, empty, or text made only of white space.
        /// </summary>
        internal static bool IsNullOrWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
