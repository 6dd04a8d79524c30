namespace Analytics
{
    /// <summary>
    /// Stand-in for the SDK's hidden string table, whose data is not part of these files. It
    /// decodes nothing: each index gives a stable opaque name ("s" and the index), usable as a
    /// settings key, a folder name and log text.
    /// </summary>
    internal class StringTable
    {
        protected internal StringTable(System.UIntPtr dummy)
        {
        }

        public static string Get(int index)
        {
            return "s" + index;
        }
    }
}
