namespace QuaveNia
{
    /// <summary>
    /// IPIVAPIWrapperCore is an interface for PIVAPIWrapper.
    /// </summary>
    internal interface IPIVAPIWrapperCore
    {
        /// <summary>
        /// Loads the PIVAPILib dll of NIST provided by libraryPath
        /// </summary>
        /// <param name="libraryPath">full path of PIVAPILib dll.</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode InitPIVAPILibrary(string libraryPath);

        /// <summary>
        /// Unloads the loaded PIVAPILib dll.
        /// </summary>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode UninitPIVAPILibrary();

        /// <summary>
        /// Returns active library full path.
        /// </summary>
        string ActiveLibrary { get; }

        /// <summary>
        /// return true if library is loaded, else false.
        /// </summary>
        bool IsLibraryLoaded { get; }
    }
}
