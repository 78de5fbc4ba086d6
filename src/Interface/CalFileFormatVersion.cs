namespace E7770CalFileLibrary.Interface
{
    /// <summary>
    /// All currently+previously defined data format versions for the E7770 instrument
    /// </summary>
    public enum CalFileFormatVersion : byte
    {
        /// <summary>
        /// Unknown is 255 instead of the next number, so any new format versions can be added below
        /// it without renumbering.
        /// </summary>
        Legacy = 0, V1 = 1, Unknown = 255
    }
}
