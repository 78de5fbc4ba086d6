namespace E7770CalFileLibrary
{
    /// <summary>
    /// Enumerated type to select the settings of the E7770 for applying compensation.
    /// </summary>
    public enum SystemSetup : int
    {
        /// <summary>
        /// Used when the majority of instruments being used are Keysight Analog PXIe modules
        /// </summary>
        Propsim = 0,
        /// <summary>
        /// Used when the majority of instruments being used are Keysight Layer 1 based Andromeda
        /// </summary>
        Andromeda = 1
    }

    /// <summary>
    /// Enumerated type to select the calibration files being used to take compensation measurements.
    /// </summary>
    public enum LibraryType : int
    {
        /// <summary>
        /// Used when compensation measurements are not intended to be used with measurement acquisition. This is
        /// used, for example, in the calibration library.
        /// </summary>
        Debug = 0,
        /// <summary>
        /// Used when compensation is intended for measurement acquisition. For example, in PowerInfoLibrary.
        /// </summary>
        Production = 1
    }
}
