/*
 * Loads a native PIV middleware library at run time, binds eleven of its exports to delegate
 * fields, and forwards the base contract's protected card operations to those delegates. Failures
 * come back as PIVAPIReturnCode values and log entries, not as exceptions. InitPIVAPILibrary must
 * run first: it gets the module handle, sets the loaded flag and then maps the exports.
 * UninitPIVAPILibrary frees the handle, nulls the delegates and resets the path and flag. The
 * handle, flag, path and delegates are shared state, read and written under the single _guard
 * lock, so loading, unloading and card operations run one at a time per instance. Each card
 * operation checks the loaded flag, checks a delegate, invokes the export, accepts a fixed set of
 * return codes and logs the rest.
 */
using HSASN1DERUtils;
using HSUtils;
using NLog;
using System;
using System.Text;

namespace QuaveNia
{
    /// <summary>
    /// The core operations delegate to the functions exported by the loaded PIV API DLL.
    /// </summary>
    /// <seealso cref="QuaveNia.PIVAPIWrapperDelegateContract" />
    /// <seealso cref="QuaveNia.IPIVAPIWrapperCore" />
    public class PIVAPIWrapperCore : PIVAPIWrapperDelegateContract, IPIVAPIWrapperCore
    {
        /// <summary>
        /// True only between a successful loadLibrary in InitPIVAPILibrary and the finally block of
        /// UninitPIVAPILibrary. It is set before the exports are mapped, because OnMapDLLMethods
        /// refuses to run while it is false.
        /// </summary>
        protected bool _isLibraryLoaded;
        /// <summary>
        /// The eleven delegate fields from here down are filled by OnMapDLLMethods from the loaded
        /// module and nulled by OnUnMapDLLMethods. They hold callable entries only after mapping
        /// and are cleared whenever the library is unloaded, including after a failed load.
        /// </summary>
        protected PIVAPIWrapperDelegateContract.pivMiddlewareVersionPtr _pivMiddlewareVersionDelegate;
        protected PIVAPIWrapperDelegateContract.pivConnectPtr _pivConnectDelegate;
        protected PIVAPIWrapperDelegateContract.pivDisconnectPtr _pivDisconnectDelegate;
        protected PIVAPIWrapperDelegateContract.pivSelectCardApplicationPtr _pivSelectCardApplicationDelegate;
        protected PIVAPIWrapperDelegateContract.pivEstablishSecureMessagingPtr _pivEstablishSecureMessagingDelegate;
        protected PIVAPIWrapperDelegateContract.pivLogIntoCardApplicationPtr _pivLogIntoCardApplicationDelegate;
        protected PIVAPIWrapperDelegateContract.pivGetDataPtr _pivGetDataDelegate;
        protected PIVAPIWrapperDelegateContract.pivLogoutOfCardApplicationPtr _pivLogoutOfCardApplicationDelegate;
        protected PIVAPIWrapperDelegateContract.pivCryptPtr _pivCryptDelegate;
        protected PIVAPIWrapperDelegateContract.pivPutDataPtr _pivPutDataDelegate;
        protected PIVAPIWrapperDelegateContract.pivGenerateKeyPairPtr _pivGenerateKeyPairDelegate;
        /// <summary>
        /// Used by the card operations; the load, unload and mapping paths log through a fresh
        /// GetCurrentClassLogger call instead.
        /// </summary>
        protected readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The one lock for all mutable state in this instance. C# lock is re-entrant on the same
        /// thread, which lets InitPIVAPILibrary call OnMapDLLMethods and UninitPIVAPILibrary while
        /// it already holds the lock.
        /// </summary>
        protected object _guard = new object();
        /// <summary>
        /// Native module handle, with IntPtr.Zero meaning no module is held. ActiveLibrary and
        /// UninitPIVAPILibrary require both a non-zero handle and a true loaded flag before
        /// treating the library as present.
        /// </summary>
        protected IntPtr _hModule = IntPtr.Zero;
        /// <summary>
        /// Path from the last successful load. It is used in error messages, returned by
        /// ActiveLibrary and reset to empty by UninitPIVAPILibrary.
        /// </summary>
        protected string _loadedLibraryPath = string.Empty;

        /// <summary>
        /// Starts with every delegate null. The loaded flag is already false by default, so an
        /// operation called before InitPIVAPILibrary returns PIV_LIBRARY_NOT_LOADED.
        /// </summary>
        public PIVAPIWrapperCore()
        {
            // OnUnMapDLLMethods is virtual, so a derived override runs here before the derived
            // constructor's own body has run.
            OnUnMapDLLMethods();
        }

        #region - IPIVAPIWrapperCore Implementation -
        /// <summary>
        /// Initializes the PIV API library.
        /// </summary>
        /// <param name="libraryPath">Path of the library.</param>
        /// <returns></returns>
        public virtual PIVAPIReturnCode InitPIVAPILibrary(string libraryPath)
        {
            // Stays PIV_OK on success; the catch replaces it with the failing step's code.
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            // The whole load-and-map sequence runs under the lock. No card operation can see the
            // loaded flag set while delegates are still being bound, and no concurrent unload can
            // free the handle mid-mapping.
            lock (_guard)
            {
                try
                {
                    // A second load without an unload is refused. It reaches the catch as a
                    // CommonException, so the caller gets PIV_EXCEPTION and the current module
                    // stays in place.
                    if (!_isLibraryLoaded)
                    {
                        // loadLibrary reports failure as IntPtr.Zero rather than by throwing, so
                        // the handle is tested explicitly. On that path the loaded flag is still
                        // false, so the catch skips the unload and returns PIV_LIBRARY_LOAD_FAIL.
                        _hModule = HSUtils.Utilities.loadLibrary(libraryPath);

                        if (IntPtr.Zero == _hModule)
                        {
                            throw new PIVAPIException(string.Format(QuaveNiaResource.LOADPIVAPIDLLFAIL, libraryPath), PIVAPIReturnCode.PIV_LIBRARY_LOAD_FAIL);
                        }
                        else
                        {
                            // Both fields must be set before mapping. OnMapDLLMethods throws when
                            // the flag is false, and the mapping-failure message below formats the
                            // stored path.
                            _isLibraryLoaded = true;
                            _loadedLibraryPath = libraryPath;

                            //Map DLL methods to delegate.
                            retValue = OnMapDLLMethods();

                            // OnMapDLLMethods never throws to its caller; it reports a failure as
                            // PIV_FAILED_TO_MAP_METHOD or PIV_EXCEPTION. The code is rethrown here
                            // so that the catch unloads the module and returns that same code.
                            if (PIVAPIReturnCode.PIV_OK != retValue)
                            {
                                throw new PIVAPIException(string.Format(QuaveNiaResource.FAILTOMAPCMSDLL, _loadedLibraryPath), retValue);
                            }
                        }
                    }
                    else
                    {
                        throw new CommonException(string.Format(QuaveNiaResource.DLLALREADYLOADED, _loadedLibraryPath), CommonReturnCode.DLL_LOADED);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are classified by exact type. A subclass of PIVAPIException or
                    // CommonException would take the generic branch and lose its own return code.
                    string logMsg = string.Empty;

                    // Any failure after the module handle was obtained, such as a missing export,
                    // unloads the library again. The instance then returns to the unloaded state
                    // instead of holding a partly mapped module. The already-loaded case, the only
                    // CommonException thrown here, also lands here with the flag true; it keeps the
                    // library that was already active.
                    if (_isLibraryLoaded && ex.GetType() != typeof(CommonException))
                    {
                        // Re-enters the lock already held by this thread. UninitPIVAPILibrary
                        // frees the handle, nulls any delegates bound before the failure, and
                        // clears the flag and path. Its own return code is discarded, so the
                        // caller sees the original failure code.
                        UninitPIVAPILibrary();
                    }

                    if (ex.GetType() == typeof(CommonException))
                    {
                        logMsg = "Common Exception occurred - " + ex.Message;
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                    }
                    else if (ex.GetType() == typeof(PIVAPIException))
                    {
                        // Carries PIV_LIBRARY_LOAD_FAIL from a failed load or the mapping code.
                        // For example, one missing export yields PIV_FAILED_TO_MAP_METHOD.
                        retValue = (ex as PIVAPIException).ReturnCode;
                        logMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        // Unexpected exception types leave retValue as it was, normally PIV_OK,
                        // which the next check turns into PIV_EXCEPTION.
                        logMsg = "Exception occurred - " + ex.Message + ".";
                    }

                    // Guarantees that no path through the catch reports success.
                    if (PIVAPIReturnCode.PIV_OK == retValue)
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                    }

                    // Failures are logged but never rethrown; the return code is the caller's only
                    // signal.
                    LogManager.GetCurrentClassLogger()?.Error(logMsg);
                }
            }

            // PIV_OK only when the module was loaded and all eleven exports were bound.
            return retValue;
        }

        /// <summary>
        /// Uninializes the PIV API library.
        /// </summary>
        public virtual PIVAPIReturnCode UninitPIVAPILibrary()
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            // Freeing under the lock means no delegate call on this instance can be in progress
            // when the module goes away, because every card operation takes the same lock first.
            lock (_guard)
            {
                try
                {
                    // Both conditions are required. After any unload attempt, the finally block
                    // clears both, so a second call lands in the else branch and returns
                    // PIV_LIBRARY_ALREADY_UNLOADED.
                    if (IntPtr.Zero != _hModule && _isLibraryLoaded)
                    {
                        // The module is freed before the delegates are cleared. If the free
                        // reports an error, the catch still nulls the delegates and finally still
                        // forgets the handle. The instance then counts as unloaded and the caller
                        // gets PIV_INTERNAL_ERROR.
                        CommonReturnCode commonRetCode = HSUtils.Utilities.freeLibrary(_hModule);

                        if (CommonReturnCode.SUCCESS != commonRetCode)
                        {
                            throw new PIVAPIException(string.Format(QuaveNiaResource.UNLOADCMSDLLFAIL, _loadedLibraryPath)
                                + "Common Error: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_INTERNAL_ERROR);
                        }

                        retValue = OnUnMapDLLMethods();

                        if (PIVAPIReturnCode.PIV_OK != retValue)
                        {
                            throw new PIVAPIException(string.Format(QuaveNiaResource.UNMAPMETHODS_FAIL, _loadedLibraryPath), retValue);
                        }
                    }
                    else
                    {
                        throw new PIVAPIException(QuaveNiaResource.DLLALREADYUNLOADED, PIVAPIReturnCode.PIV_LIBRARY_ALREADY_UNLOADED);
                    }
                }
                catch (Exception ex)
                {
                    string logMsg = string.Empty;

                    // Nulls the delegates on every failure path, including the already-unloaded
                    // case, so no delegate outlives a failed unload.
                    OnUnMapDLLMethods();

                    if (ex.GetType() == typeof(CommonException))
                    {
                        logMsg = "Common Exception occurred - " + ex.Message;
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                    }
                    else if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        logMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        logMsg = "Exception occurred - " + ex.Message + ".";
                    }

                    if (PIVAPIReturnCode.PIV_OK == retValue)
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                    }

                    LogManager.GetCurrentClassLogger()?.Error(logMsg);
                }
                finally
                {
                    //Set _hModule to zero.
                    _hModule = IntPtr.Zero;

                    //Set library loaded status to false.
                    _isLibraryLoaded = false;

                    //Reset the library path to empty.
                    _loadedLibraryPath = string.Empty;
                }
            }

            // PIV_OK only when freeLibrary succeeded and the delegates were cleared.
            return retValue;
        }

        /// <summary>
        /// Gets the activeLibrary.
        /// </summary>
        /// <value>
        /// The activeLibrary.
        /// </value>
        public string ActiveLibrary
        {
            get
            {
                lock (_guard)
                {
                    // Both checks must agree. InitPIVAPILibrary holds the lock from load to
                    // mapping, so this getter waits and then sees either the empty string or the
                    // path of a fully mapped library.
                    if (IntPtr.Zero == _hModule || !_isLibraryLoaded)
                    {
                        return string.Empty;
                    }

                    return _loadedLibraryPath;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is library loaded.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is library loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsLibraryLoaded
        {
            get
            {
                lock (_guard)
                {
                    // InitPIVAPILibrary holds the lock through mapping and resets the flag on
                    // failure. A caller here therefore sees true only after every export was
                    // bound.
                    return _isLibraryLoaded;
                }
            }
        }
        #endregion

        /// <summary>
        /// Maps the DLL method to memory loaded delegates.
        /// </summary>
        protected virtual PIVAPIReturnCode OnMapDLLMethods()
        {
            CommonReturnCode commonRetCode = CommonReturnCode.SUCCESS;
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            // Normally entered from InitPIVAPILibrary with the lock already held. The re-entrant
            // lock also covers direct calls from a derived class.
            lock (_guard)
            {
                try
                {
                    // Mapping needs the handle that InitPIVAPILibrary stores. Without the flag,
                    // this returns PIV_EXCEPTION through the CommonException branch.
                    if (!_isLibraryLoaded)
                    {
                        throw new CommonException("PIV API Library is not loaded");
                    }

                    //Map PIVMiddlewareVersion
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivMiddlewareVersionPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVMIDDLEWAREVERSION, ref _pivMiddlewareVersionDelegate);
                    // Exports are bound in a fixed order, and the first failure stops the
                    // sequence. Delegates bound before it stay set here, and InitPIVAPILibrary
                    // clears them by unloading. Example: with the connect export missing, only the
                    // version delegate is bound when PIV_FAILED_TO_MAP_METHOD comes back.
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVMIDDLEWAREVERSION)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map PIVConnectPtr
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivConnectPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVCONNECT, ref _pivConnectDelegate);
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVCONNECT)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map PIVDisconnect
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivDisconnectPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVDISCONNECT, ref _pivDisconnectDelegate);
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVDISCONNECT)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map PIVSelectCardApplicationPtr
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivSelectCardApplicationPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVSELECTCARDAPPLICATION, ref _pivSelectCardApplicationDelegate);
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVSELECTCARDAPPLICATION)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map pivEstablishSecureMessaging
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivEstablishSecureMessagingPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVESTABLISHSECUREMESSAGING, ref _pivEstablishSecureMessagingDelegate);
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVESTABLISHSECUREMESSAGING)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map pivLogIntoCardApplication
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivLogIntoCardApplicationPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVLOGINTOCARDAPPLICATION, ref _pivLogIntoCardApplicationDelegate);
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVLOGINTOCARDAPPLICATION)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map PIVGetData
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivGetDataPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVGETDATA, ref _pivGetDataDelegate);
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVGETDATA)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map PIVLogoutOfCardApplication
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivLogoutOfCardApplicationPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVLOGOUTOFCARDAPPLICATION, ref _pivLogoutOfCardApplicationDelegate);
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVLOGOUTOFCARDAPPLICATION)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map PIVCrypt
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivCryptPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVCRYPT, ref _pivCryptDelegate);
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVCRYPT)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map PIVPutData
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivPutDataPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVPUTDATA, ref _pivPutDataDelegate);
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVPUTDATA)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }

                    //Map PIVGenerateKeyPair
                    commonRetCode = HSUtils.Utilities.mapDLLFuncPtrToDelegate<pivGenerateKeyPairPtr>(_hModule, QuaveNiaResource.DLLEXPORT_PIVGENERATEKEYPAIR, ref _pivGenerateKeyPairDelegate);
                    // This is the last export. Leaving the try normally means all eleven delegates
                    // are bound and retValue is still PIV_OK.
                    if (commonRetCode != CommonReturnCode.SUCCESS)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.FAILEDTOMAPDELEGATE, QuaveNiaResource.DLLEXPORT_PIVGENERATEKEYPAIR)
                            + " Commonm Error Code: " + commonRetCode.ToStringValue(), PIVAPIReturnCode.PIV_FAILED_TO_MAP_METHOD);
                    }
                }
                catch (Exception ex)
                {
                    // No exception escapes mapping. Each one becomes a return code, so
                    // InitPIVAPILibrary decides whether to unload.
                    string logMsg = string.Empty;

                    if (ex.GetType() == typeof(CommonException))
                    {
                        logMsg = "Common Exception occurred - " + ex.Message;
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                    }
                    else if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        logMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        logMsg = "Exception occurred - " + ex.Message + ".";
                    }

                    if (PIVAPIReturnCode.PIV_OK == retValue)
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                    }

                    LogManager.GetCurrentClassLogger()?.Error(logMsg);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Unmaps the DLL methods from the delegates.
        /// </summary>
        protected virtual PIVAPIReturnCode OnUnMapDLLMethods()
        {
            // Only drops the managed delegates; it neither takes the lock nor frees the module.
            // Releasing the handle goes through UninitPIVAPILibrary, which calls this as part of
            // its work.
            _pivMiddlewareVersionDelegate = null;
            _pivConnectDelegate = null;
            _pivDisconnectDelegate = null;
            _pivSelectCardApplicationDelegate = null;
            _pivEstablishSecureMessagingDelegate = null;
            _pivLogIntoCardApplicationDelegate = null;
            _pivGetDataDelegate = null;
            _pivLogoutOfCardApplicationDelegate = null;
            _pivCryptDelegate = null;
            _pivPutDataDelegate = null;
            _pivGenerateKeyPairDelegate = null;

            return PIVAPIReturnCode.PIV_OK;
        }

        #region - PIVAPIWrapper Delegate Operations -
        /// <summary>
        /// Method to Invoke the pivMiddlewareVersion method of the loaded PIV API DLL.
        /// This method returns the version number of the PIV AP DLL.
        /// </summary>
        /// <param name="outMiddlewareVersion">Version of the pivMiddlware</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>        
        protected override PIVAPIReturnCode OnPIVMiddlewareVersion(out string outMiddlewareVersion)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;
            // Stays empty on every failure path and is copied to the out parameter in finally, so
            // the caller never gets a value from a failed call.
            string middlewareVersion = string.Empty;

            // Holding the lock across the native call keeps UninitPIVAPILibrary from freeing the
            // module while the export runs. The same holds in every card operation below.
            lock (_guard)
            {
                try
                {
                    // The flag is checked before the delegate in every operation. Before
                    // InitPIVAPILibrary the result is therefore PIV_LIBRARY_NOT_LOADED, not
                    // PIV_FUNCTION_INVALID.
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivMiddlewareVersionDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVMIDDLEWAREVERSION_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // Fixed 64-byte buffer supplied to the export for its output.
                    byte[] output = new byte[64];
                    retValue = _pivMiddlewareVersionDelegate.Invoke(output);

                    // Any code other than PIV_OK is logged and returned unchanged through the
                    // PIVAPIException branch of the catch.
                    if (PIVAPIReturnCode.PIV_OK != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVMIDDLEWAREVERSION_FAILED, retValue);
                    }

                    // Decodes as ASCII, so any byte above 0x7F becomes '?'.
                    middlewareVersion = Encoding.ASCII.GetString(output);

                    if (null == middlewareVersion)
                    {
                        throw new PIVAPIException(string.Format(QuaveNiaResource.CONVERSION_FAILURE, "tmpPtr", "pivMiddlewareVersion", "string"), PIVAPIReturnCode.PIV_CONVERSION_FAILURE);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;
                    middlewareVersion = string.Empty;

                    // All card operations map exceptions the same way. The exact type
                    // PIVAPIException yields its carried code, and any other exception, such as an
                    // interop fault raised by the native call, becomes PIV_EXCEPTION.
                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
                finally
                {
                    // Runs on success and failure alike, so the out parameter is set on every
                    // path.
                    outMiddlewareVersion = middlewareVersion;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the pivDisconnect method of the loaded PIV API DLL.
        /// </summary>
        /// <param name="hCardHandle">Card handle returned by pivConnect</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>        
        protected override PIVAPIReturnCode OnPIVDisconnect(ref uint hCardHandle)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivConnectDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVDISCONNECT_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // The handle goes to the export by value. The caller's variable changes only
                    // through this wrapper, which zeroes it on success and again in the catch.
                    retValue = _pivDisconnectDelegate(hCardHandle);

                    if (PIVAPIReturnCode.PIV_OK != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVDISCONNECT_FAILED, retValue);
                    }

                    //Set the card handle to zero. When a card is disconnected, the card handle is as good as invalid.
                    hCardHandle = 0;
                }
                catch (Exception ex)
                {
                    string exMsg = null;

                    //Set the card handle to zero. The disconnect operation failed, so the card handle is not usable.
                    hCardHandle = 0;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the pivConnect method of the loaded PIV API DLL.
        /// </summary>
        /// <param name="sharedConnection">true if sharing connection, false if not.</param>
        /// <param name="pConnectionDescription">opaque buffer containing connection information.</param>
        /// <param name="pCDLength">Length of the opaque buffer.</param>
        /// <param name="outCardHandle">Card handle returned from the card.</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>
        protected override PIVAPIReturnCode OnPIVConnect(bool sharedConnection, byte[] pConnectionDescription, ref uint pCDLength, out uint outCardHandle)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;
            // Starts at zero and goes to the export by ref so the export can set it. It is zeroed
            // on any failure, so callers can test the out value against 0.
            uint cardHandle = 0;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivConnectDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVCONNECT_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // pCDLength is the caller's own variable passed by ref, so any length the
                    // export writes back reaches the caller even when the call fails.
                    retValue = _pivConnectDelegate.Invoke(sharedConnection, pConnectionDescription, ref pCDLength, ref cardHandle);

                    if (PIVAPIReturnCode.PIV_OK != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVCONNECT_FAILED, retValue);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;
                    // A failed connect never hands out a handle the export may have written before
                    // reporting its error.
                    cardHandle = 0;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
                finally
                {
                    // Assigned in finally so the out parameter is set on every path: 0 unless the
                    // export returned PIV_OK.
                    outCardHandle = cardHandle;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the pivSelectCardApplication method of the loaded PIV API DLL.
        /// This method shall send the SELECT card-command for the PIV applet for the communication card.
        /// </summary>
        /// <param name="hCardHandle">Card Handle.</param>
        /// <param name="pApplicationAID">identifies the applet to be selected.</param>
        /// <param name="aidLength">Length of the AID input</param>
        /// <param name="pApplicationProperties">Application Property list value.</param>
        /// <param name="pAPLength">Length of the AP values.</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>        
        protected override PIVAPIReturnCode OnPIVSelectCardApplication(uint hCardHandle, byte[] pApplicationAID, uint aidLength, ref byte[] pApplicationProperties, ref uint pAPLength)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivSelectCardApplicationDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVSELECTCARDAPPLICATION_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // pAPLength is passed by ref, so a length written by the export is visible to
                    // the caller.
                    retValue = _pivSelectCardApplicationDelegate.Invoke(hCardHandle, pApplicationAID, aidLength, pApplicationProperties, ref pAPLength);

                    // PIV_INSUFFICIENT_BUFFER is not treated as a failure. It is neither thrown
                    // nor logged and goes back to the caller unchanged, along with whatever length
                    // the export wrote to pAPLength.
                    if (PIVAPIReturnCode.PIV_OK != retValue && PIVAPIReturnCode.PIV_INSUFFICIENT_BUFFER != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVSELECTCARDAPPLICATION_FAILED, retValue);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the pivEstablishSecuremessaging method of the loaded PIV API DLL.
        /// </summary>
        /// <param name="hCardHandle">Card Handle.</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>
        protected override PIVAPIReturnCode OnPIVEstablishSecureMessaging(uint hCardHandle)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivSelectCardApplicationDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVESTABLISHSECUREMESSAGING_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // Only the card handle is passed. PIV_OK passes through; any other code is
                    // logged and returned.
                    retValue = _pivEstablishSecureMessagingDelegate.Invoke(hCardHandle);

                    if (PIVAPIReturnCode.PIV_OK != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVESTABLISHSECUREMESSAGING_FAILED, retValue);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the pivLogIntoCardApplication method of the loaded PIV API DLL.
        /// </summary>
        /// <param name="hCardHandle">Card Handle.</param>
        /// <param name="pAuthenticators">Pointer to byte array containing the authenticator.
        /// Authenticators in TLV format of type PinAuthType, PinAuthContainer or PinUnblockingKeyAuthenticator.
        /// </param>
        /// <param name="authLength">Length of authenticator TLV input buffer in number of bytes.</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>
        protected override PIVAPIReturnCode OnPIVLogIntoCardApplication(uint hCardHandle, byte[] pAuthenticators, uint authLength)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivLogIntoCardApplicationDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVLOGINTOCARDAPPLICATION_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // The authenticator buffer and its declared length go to the export unchanged.
                    // authLength is not checked against pAuthenticators.Length here, so the caller
                    // must keep the two in agreement.
                    retValue = _pivLogIntoCardApplicationDelegate.Invoke(hCardHandle, pAuthenticators, authLength);

                    // Any non-OK code the export reports for the authenticator is logged and
                    // returned unchanged.
                    if (PIVAPIReturnCode.PIV_OK != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVLOGINTOCARDAPPLICATION_FAILED, retValue);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the PIVAPIWrapper_PIVGetData method of the loaded PIV API DLL.
        /// </summary>
        /// <param name="hCardHandle">handle from pivConnect.</param>
        /// <param name="pOID">OID of the data object in TLV encoding.</param>
        /// <param name="oidLength">length of OID parameters TLV input buffer in number of bytes.</param>
        /// <param name="pData">pointer to data object output in TLV encoding.</param>
        /// <param name="pDataLength">output length of data object in number of bytes.</param>
        /// <returns>Operation retrun code</returns>
        /// <exception cref="PIVAPIException"></exception>        
        protected override PIVAPIReturnCode OnPIVGetData(uint hCardHandle, byte[] pOID, uint oidLength, byte[] pData, ref uint pDataLength)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivGetDataDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVGETDATA_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // pData is the caller's buffer. pDataLength is passed by ref so the export can
                    // report a length back.
                    retValue = _pivGetDataDelegate.Invoke(hCardHandle, pOID, oidLength, pData, ref pDataLength);

                    // Three codes pass without logging: PIV_OK, PIV_INSUFFICIENT_BUFFER and
                    // PIV_DATA_OBJECT_NOT_FOUND. A missing object or a too-small buffer reaches
                    // the caller as a plain result, not as a logged error.
                    if (PIVAPIReturnCode.PIV_OK != retValue && PIVAPIReturnCode.PIV_INSUFFICIENT_BUFFER != retValue && PIVAPIReturnCode.PIV_DATA_OBJECT_NOT_FOUND != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVGETDATA_FAILED, retValue);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the pivLogoutOfCardApplication method of the loaded PIV API DLL.
        /// </summary>
        /// <param name="hCardHandle">Card handle</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>
        protected override PIVAPIReturnCode OnPIVLogoutOfCardApplication(ref uint hCardHandle)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivLogoutOfCardApplicationDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVLOGOUTOFCARDAPPLICATION_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // Unlike OnPIVDisconnect, this method never modifies the ref handle, on
                    // success or failure.
                    retValue = _pivLogoutOfCardApplicationDelegate.Invoke(hCardHandle);

                    if (PIVAPIReturnCode.PIV_OK != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVLOGOUTOFCARDAPPLICATION_FAILED, retValue);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the pivCrypt method of the loaded PIV API DLL.
        /// </summary>
        /// <param name="hCardHandle">Card handle</param>
        /// <param name="algID">algorithm ID of the functionality requested</param>
        /// <param name="keyReference">refernce key to use for the crypto operation.</param>
        /// <param name="pAlgInput">pointer to byte array containing the input data to be used for the cryptographic operation.</param>
        /// <param name="inputLength">length of AlgINput input buffer in number of bytes.</param>
        /// <param name="pAlgOutput">pointer to byte array containing the result of the cryptographic operation.</param>
        /// <param name="pOutputLength">output length of the AlgOutput byte array, number of bytes.</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>        
        protected override PIVAPIReturnCode OnPIVCrypt(uint hCardHandle, AlgoId algID, PIVKeyType keyReference, byte[] pAlgInput, uint inputLength, ref byte[] pAlgOutput, ref uint pOutputLength)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivCryptDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVCRYPT_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // algID comes before keyReference in this call, and pOutputLength is passed by
                    // ref so the length the export reports reaches the caller.
                    retValue = _pivCryptDelegate.Invoke(hCardHandle, algID, keyReference, pAlgInput, inputLength, pAlgOutput, ref pOutputLength);

                    // Only PIV_OK counts as success here. Unlike OnPIVGetData,
                    // PIV_INSUFFICIENT_BUFFER is logged and returned as an error.
                    if (PIVAPIReturnCode.PIV_OK != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVCRYPT_FAILED, retValue);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the pivPutData method of the loaded PIV API DLL.
        /// </summary>
        /// <param name="hCardHandle">handle from pivConnect.</param>
        /// <param name="pOID">OID of the data object in TLV encoding.</param>
        /// <param name="oidLength">length, in number of bytes, of OID TLV input buffer.</param>
        /// <param name="pData">pointer to input data to be piut into the data object in TLV encoding.</param>
        /// <param name="dataLength">length, in number of bytes, of input object to be placed into data object.</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>
        protected override PIVAPIReturnCode OnPIVPutData(uint hCardHandle, byte[] pOID, uint oidLength, byte[] pData, uint dataLength)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivPutDataDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVPUTDATA_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // Both buffers and their lengths are forwarded as given; nothing comes back
                    // but the return code.
                    retValue = _pivPutDataDelegate.Invoke(hCardHandle, pOID, oidLength, pData, dataLength);

                    if (PIVAPIReturnCode.PIV_OK != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVPUTDATA_FAILED, retValue);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to Invoke the pivGenerateKeyPair method of the loaded PIV API DLL.
        /// </summary>
        /// <param name="hCardHandle">handle from pivConnect.</param>
        /// <param name="keyReference">Reference to a PIV key.</param>
        /// <param name="algoID">algo ID of key.</param>
        /// <param name="pPublicKey">pointer to the byte array that will receive the public key.</param>
        /// <param name="pKeyLength">output length of the public key buffer, in bytes.</param>
        /// <returns>Operation return code</returns>
        /// <exception cref="PIVAPIException"></exception>        
        protected override PIVAPIReturnCode OnPIVGenerateKeyPair(uint hCardHandle, PIVKeyType keyReference, AlgoId algoID, ref byte[] pPublicKey, ref uint pKeyLength)
        {
            PIVAPIReturnCode retValue = PIVAPIReturnCode.PIV_OK;

            lock (_guard)
            {
                try
                {
                    if (!_isLibraryLoaded)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                    }

                    if (null == _pivGenerateKeyPairDelegate)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVGENERATEKEYPAIR_DELEGATE_ISNULL, PIVAPIReturnCode.PIV_FUNCTION_INVALID);
                    }

                    // Argument order differs from OnPIVCrypt: the key reference comes before the
                    // algorithm here, and after it there. Keep each call matched to its own
                    // delegate. pKeyLength is passed by ref for the public key length.
                    retValue = _pivGenerateKeyPairDelegate.Invoke(hCardHandle, keyReference, algoID, pPublicKey, ref pKeyLength);

                    // Any non-OK code, including PIV_INSUFFICIENT_BUFFER, is logged and returned.
                    if (PIVAPIReturnCode.PIV_OK != retValue)
                    {
                        throw new PIVAPIException(QuaveNiaResource.PIVGENERATEKEYPAIR_FAILED, retValue);
                    }
                }
                catch (Exception ex)
                {
                    string exMsg = null;

                    if (ex.GetType() == typeof(PIVAPIException))
                    {
                        retValue = (ex as PIVAPIException).ReturnCode;
                        exMsg = "PIV API Exception Occurred - " + ex.Message;
                    }
                    else
                    {
                        retValue = PIVAPIReturnCode.PIV_EXCEPTION;
                        exMsg = "Exception Occurred - " + ex.Message + ".";
                    }

                    _logger.Error(exMsg);
                }
            }

            // The caller receives PIV_OK or the failing code; no exception leaves this method.
            return retValue;
        }
        #endregion
    }
}
