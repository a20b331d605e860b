using NLog;
namespace QuaveNia
{
    using HSASN1DERUtils;

    using System;

    /// <summary>
    /// <see cref="PIVAPIWrapper"/> encapsulates PIVAPIWrapper libraries of NIST with PIVAPILib.dll
    /// </summary>
    public class PIVAPIWrapper: PIVAPIWrapperCore, IPIVAPIWrapper
    {
        #region Public Methods
        /// <summary>
        /// Gets the middleware version in the API.
        /// </summary>
        /// <param name="outMiddlewareVersion">output middleware version as string </param>
        /// <returns>retursn PIVAPIReturnCode.PIV_OK when successful else returns PIVAPIReturnCode.PIV_EXCEPTION</returns>
        public PIVAPIReturnCode MiddlewareVersion(out string outMiddlewareVersion)
        {
            // This is a direct pass-through; error handling and logging are whatever the base
            // class does.
            return this.OnPIVMiddlewareVersion(out outMiddlewareVersion);
        }

        /// <summary>
        /// Connects the card application in the specified card.
        /// </summary>
        /// <param name="sharedConnection">true if connection can be shared with other applications else false.</param>
        /// <param name="pConnectionDescription">Connection descriptor blob</param>
        /// <param name="pCDLength">byte length of connection descriptor blob</param>
        /// <param name="outCardHandle">output parameter will contain handle to the card upon successful completion. valid only when operation is successful</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode Connect(bool sharedConnection, byte[] pConnectionDescription, ref uint pCDLength, out uint outCardHandle)
        {
            // The caller supplies an already-encoded description. No validation or encoding
            // happens in this overload.
            return this.OnPIVConnect(sharedConnection, pConnectionDescription, ref pCDLength, out outCardHandle);
        }

        /// <summary>
        /// This API performs one-stop ‘Connect and Select’ operation.
        /// </summary>
        /// <param name="sharedConnection">true if connection can be shared with other applications else false.</param>
        /// <param name="interfaceDevice">Interface device whose data to be used in forming PIV DER connection description.</param>
        /// <param name="interfaceData">Interface data.</param>
        /// <param name="networkNode">Network node alphabet whose data to be used in forming PIV DER connection description.</param>
        /// <param name="networkNodeData">PIV network node data.</param>
        /// <param name="inoutConnDesc">Vendor specific network node data.</param>
        /// <param name="inoutConnDescSz">length of Vendor specific network node data.</param>
        /// <param name="outCardHandle">output parameter will contain handle to the card upon successful completion. valid only when operation is successful.</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode Connect(bool sharedConnection, PIVConnectionDescriptionTags interfaceDevice, byte[] interfaceData, PIVConnectionDescriptionTags networkNode, byte[] networkNodeData, ref byte[] inoutConnDesc, ref uint inoutConnDescSz, out uint outCardHandle)
        {
            uint hCard = 0;
            PIVAPIReturnCode apiReturnCode = PIVAPIReturnCode.PIV_OK;
            ASN1ReturnCode returnCode = ASN1ReturnCode.ASN1_OK;
            // The first two bytes are the outer tag and the third is its length, set once the
            // inner TLVs are known. With a 5-byte inner buffer the final array is 7F 21 05
            // followed by those 5 bytes.
            byte[] connectionDescription = new byte[3] { 0x7F, 0x21, 0x00 };
            uint cDLength = 0;

            // Every failure below is caught, logged and turned into a return code, so this method
            // never throws to the caller.
            try
            {
                byte[] inBuffer = null;
                int bufLen = 0;
                byte[] outBuffer = null;
                int outLen = 0;

                // This is checked before any encoding so an unloaded library reports
                // PIV_LIBRARY_NOT_LOADED rather than an encoder or delegate failure.
                if (!this._isLibraryLoaded)
                {
                    throw new PIVAPIException(QuaveNiaResource.PIVAPIDLLNOTLOADED, PIVAPIReturnCode.PIV_LIBRARY_NOT_LOADED);
                }

                // An IP network node must carry data. Other network node tags may be passed with
                // null data and are encoded with zero length.
                if (networkNode == PIVConnectionDescriptionTags.IP && networkNodeData == null)
                {
                    throw new PIVAPIException(QuaveNiaResource.NETWORKNODEDATA_ARGUMENT_INVALID, PIVAPIReturnCode.PIV_INVALID_ARGS);
                }

                //// create interface device
                returnCode = ASN1Encoder.CreateTLVEntry((byte)interfaceDevice, interfaceData != null && interfaceData.Length != 0 ? interfaceData.Length : 0, interfaceData, ref inBuffer, ref bufLen);
                if (returnCode != ASN1ReturnCode.ASN1_OK)
                {
                    throw new ASN1DERException(string.Format(QuaveNiaResource.ASN1ENCODER_CREATETLVENTRY_FAILED, "1"), returnCode);
                }

                //// create network node data
                returnCode = ASN1Encoder.CreateTLVEntry((byte)networkNode, networkNodeData != null && networkNodeData.Length != 0 ? networkNodeData.Length : 0, networkNodeData, ref outBuffer, ref outLen);
                if (returnCode != ASN1ReturnCode.ASN1_OK)
                {
                    throw new ASN1DERException(string.Format(QuaveNiaResource.ASN1ENCODER_CREATETLVENTRY_FAILED, "2"), returnCode);
                }

                //// append network node data to interface device
                returnCode = ASN1Encoder.AppendTLV(outBuffer, 0, outLen, ref inBuffer, ref bufLen);
                if (returnCode != ASN1ReturnCode.ASN1_OK)
                {
                    throw new ASN1DERException(string.Format(QuaveNiaResource.ASN1ENCODER_APPENDTLV_FAILED, "1"), returnCode);
                }

                //// append inoutConnDesc data to interface device
                if (inoutConnDesc != null && inoutConnDescSz != 0)
                {
                    returnCode = ASN1Encoder.AppendTLV(inoutConnDesc, 0, (int)inoutConnDescSz, ref inBuffer, ref bufLen);
                    if (returnCode != ASN1ReturnCode.ASN1_OK)
                    {
                        throw new ASN1DERException(string.Format(QuaveNiaResource.ASN1ENCODER_APPENDTLV_FAILED, "2"), returnCode);
                    }
                }

                // The length holds only the inner content size, not the header: one byte below
                // 0x80, else DER's long form, 0x81 or 0x82 followed by the size.
                if (bufLen < 0x80)
                {
                    connectionDescription[2] = (byte)bufLen;
                }
                else
                {
                    connectionDescription = bufLen > 0xFF ? new byte[5] { 0x7F, 0x21, 0x82, (byte)(bufLen >> 8), (byte)bufLen } : new byte[4] { 0x7F, 0x21, 0x81, (byte)bufLen };
                }

                // outLen must start at the current header length so the inner buffer is
                // appended after the header bytes and not over them.
                outLen = connectionDescription.Length;
                returnCode = ASN1Encoder.AppendTLV(inBuffer, 0, bufLen, ref connectionDescription, ref outLen);
                if (returnCode != ASN1ReturnCode.ASN1_OK)
                {
                    throw new ASN1DERException(string.Format(QuaveNiaResource.ASN1ENCODER_APPENDTLV_FAILED, "3"), returnCode);
                }

                // The length sent to the middleware is the whole encoded array, header included.
                // The middleware may update it through the ref.
                cDLength = (uint)connectionDescription.Length;
                apiReturnCode = this.OnPIVConnect(sharedConnection, connectionDescription, ref cDLength, out hCard);
                if (apiReturnCode != PIVAPIReturnCode.PIV_OK)
                {
                    throw new PIVAPIException(QuaveNiaResource.PIVCONNECT_FAILED, apiReturnCode);
                }
            }
            catch (Exception e)
            {
                // On any failure the handle, description and size are reset so the finally block
                // hands back null/0 and not a half-built description.
                string stError = null;
                hCard = 0;
                connectionDescription = null;
                cDLength = 0;
                // Exact type comparison is used, so a subclass of either exception falls into the
                // generic branch and reports PIV_EXCEPTION.
                if (e.GetType() == typeof(ASN1DERException))
                {
                    apiReturnCode = PIVAPIReturnCode.PIV_EXCEPTION;
                    stError = $"ASN.1 Exception Occurred - {e.Message}";
                }
                else if (e.GetType() == typeof(PIVAPIException))
                {
                    // A PIVAPIException keeps its own code, such as PIV_LIBRARY_NOT_LOADED,
                    // PIV_INVALID_ARGS or the middleware's code from the connect call.
                    apiReturnCode = ((PIVAPIException)e).ReturnCode;
                    stError = $"PIV API Exception Occurred - {e.Message}";
                }
                else
                {
                    apiReturnCode = PIVAPIReturnCode.PIV_EXCEPTION;
                    stError = $"Exception Occurred - {e.Message}.";
                }
                _logger.Error(stError);
            }
            finally
            {
                // These run on success and failure alike. On success inoutConnDesc is replaced
                // with the full encoded description and inoutConnDescSz with its length, so the
                // caller's original buffer is no longer referenced.
                inoutConnDesc = connectionDescription;
                inoutConnDescSz = cDLength;
                outCardHandle = hCard;
            }

            return apiReturnCode;
        }

        /// <summary>
        /// Disconnects the existing connection in the card and powers off the card.
        /// </summary>
        /// <param name="cardHandle">Currently active connection handle</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK upon success. On failure will return the specific APIReturnCode. On any other exceptions returns PIVAPIReturnCode.PIV_EXCEPTION.</returns>
        public PIVAPIReturnCode Disconnect(ref uint cardHandle)
        {
            PIVAPIReturnCode apiReturnCode = PIVAPIReturnCode.PIV_OK;

            try
            {
                // The handle is passed by ref, so the value the middleware leaves in it reaches
                // the caller even when the call fails.
                apiReturnCode = this.OnPIVDisconnect(ref cardHandle);

                if (apiReturnCode != PIVAPIReturnCode.PIV_OK)
                {
                    // A non-OK middleware code is raised only so the shared catch logs it; the
                    // same code is then returned.
                    throw new PIVAPIException(" OnPIVDisconnect failed", apiReturnCode);
                }
            }
            catch(Exception e)
            {
                string stError;
                if (e.GetType() == typeof(PIVAPIException))
                {
                    apiReturnCode = ((PIVAPIException)e).ReturnCode;
                    stError = "PIV API Exception Occurred - " + e.Message;
                }  
                else
                {
                    apiReturnCode = PIVAPIReturnCode.PIV_EXCEPTION;
                    stError = "Exception Occurred - " + e.Message + ".";
                }
               _logger.Error(stError);
            }

            return apiReturnCode;
        }

        /// <summary>
        /// Selects the card application in the card.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful PIVConnect</param>
        /// <param name="pApplicationAID">Buffer containing the AID of the card application</param>
        /// <param name="aidLength">byte length of PApplicationAID</param>
        /// <param name="pApplicationProperties">TLV encoded PIV Application properties</param>
        /// <param name="pAPLength">byte length of Application properties</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode SelectCardApplication(uint hCardHandle, byte[] pApplicationAID, uint aidLength, ref byte[] pApplicationProperties, ref uint pAPLength)
        {
            PIVAPIReturnCode retVal = PIVAPIReturnCode.PIV_OK;
            try
            {
                // An aidLength shorter than the array selects by a partial AID and is passed
                // through, while a longer aidLength than the array is rejected. Null is rejected
                // before reaching the middleware.
                if ((pApplicationAID == null || pApplicationAID.Length < aidLength))
                {
                    throw new PIVAPIException("PApplicationAID details are invalid", PIVAPIReturnCode.PIV_INVALID_ARGS);
                }

                // Only this call's exceptions are caught here. A non-OK return code is passed back
                // without being logged.
                retVal = this.OnPIVSelectCardApplication(hCardHandle, pApplicationAID, aidLength, ref pApplicationProperties,
                    ref pAPLength);
            }
            catch (Exception e)
            {
                string stError;
                if (e.GetType() == typeof(PIVAPIException))
                {
                    retVal = ((PIVAPIException)e).ReturnCode;
                    stError = "PIV API Exception Occurred - " + e.Message;
                }
                else
                {
                    retVal = PIVAPIReturnCode.PIV_EXCEPTION;
                    stError = "Exception Occurred - " + e.Message + ".";
                }
                _logger.Error(stError);
            }

            return retVal;
        }

        /// <summary>
        /// Establishes a secure messaging tunnel between the PIV Card Application and PIV middleware.
        /// </summary>
        /// <param name="hCardHandle">hCardHandle Valid card handle obtained by a successful PIVConnect</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode EstablishSecureMessaging(uint hCardHandle)
        {
            return this.OnPIVEstablishSecureMessaging(hCardHandle);
        }

        /// <summary>
        /// Requests access to prerequisite functions.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful PIVConnect</param>
        /// <param name="pAuthenticators">Client application authenticators</param>
        /// <param name="authLength">Byte length of client application authenticators</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode LogIntoCardApplication(uint hCardHandle, byte[] pAuthenticators, uint authLength)
        {
            // The authenticator bytes and length are passed through unchecked; authLength is
            // trusted to describe pAuthenticators.
            return this.OnPIVLogIntoCardApplication(hCardHandle, pAuthenticators, authLength);
        }

        /// <summary>
        /// Returns the value of the data node in the PIV card application which has the OID match.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful PIVConnect</param>
        /// <param name="pOID">DER encoded PIV Data Object OID</param>
        /// <param name="oidLength">Byte length of OID. Identifies how much of the OID is provided.</param>
        /// <param name="pData">inout parameter. Returned value based on the OID</param>
        /// <param name="pDataLength">inout parameter. size of buffer pointed to by pData on input. After the PIVAPI_OK returns with this parameter informs the caller how many bytes are written into pData</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode GetData(uint hCardHandle, byte[] pOID, uint oidLength, byte[] pData, ref uint pDataLength)
        {
            // pData is filled in place, so the caller must size it beforehand and pass that size
            // in pDataLength.
            return this.OnPIVGetData(hCardHandle, pOID, oidLength, pData, ref pDataLength);
        }

        /// <summary>
        /// Closes the card application in the card, clears the authentication status.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful PIVConnect</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode LogoutOfCardApplication(ref uint hCardHandle)
        {
            // The handle is passed by ref, so the base layer may change the caller's handle value.
            return this.OnPIVLogoutOfCardApplication(ref hCardHandle);
        }

        /// <summary>
        /// Performs a cryptographic operation using keys held by the PIV Card Application
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful OnPIVConnect</param>
        /// <param name="algID">algorithm identifier for a cryptographic algorithm defined in Table 4 of NIST SP 800-78-4</param>
        /// <param name="keyReference">Byte code of key reference as defined in Table 3-7 of FIPS 201-3</param>
        /// <param name="pAlgInput">DER buffer containing cryptographic elements defined by the properties of the given cryptographic algorithm</param>
        /// <param name="inputLength">Byte length of the input buffer</param>
        /// <param name="pAlgOutput">DER buffer containing cryptographic elements defined by the properties of the given cryptographic algorithm</param>
        /// <param name="pOutputLength">Byte length of DER buffer</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode Crypt(uint hCardHandle, AlgoId algID, PIVKeyType keyReference, byte[] pAlgInput, uint inputLength, ref byte[] pAlgOutput, ref uint pOutputLength)
        {
            // pAlgOutput and pOutputLength are ref, so the array may be replaced and the length
            // updated by the base layer.
            return this.OnPIVCrypt(hCardHandle, algID, keyReference, pAlgInput, inputLength, ref pAlgOutput, ref pOutputLength);
        }

        /// <summary>
        /// Gets the data from data node in the PIV card application which has the OID match.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful OnPIVConnect</param>
        /// <param name="pOID">DER encoded PIV Data Object OID</param>
        /// <param name="oidLength">Byte length of OID. Identifies how much of the OID is provided</param>
        /// <param name="pData">DER encoded PIV application Data object to be written.</param>
        /// <param name="dataLength">Byte length of PIV object to be written</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode PutData(uint hCardHandle, byte[] pOID, uint oidLength, byte[] pData, uint dataLength)
        {
            // Both lengths are passed unchecked against their arrays.
            return this.OnPIVPutData(hCardHandle, pOID, oidLength, pData, dataLength);
        }

        /// <summary>
        /// Generate Asymmetric Key Pair on the PIV Card.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful OnPIVConnect</param>
        /// <param name="keyReference">Single byte key reference for a key pair to be generated as defined in Table 3-7 of FIPS 201-3</param>
        /// <param name="algoID">Algorithm identifier for the key pair agreed as defined in Table 4 of NIST SP 800-78-4</param>
        /// <param name="pPublicKey">Buffer containing TLV encoded public key</param>
        /// <param name="pKeyLength">Length of the public Key</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        public PIVAPIReturnCode GenerateKeyPair(uint hCardHandle, PIVKeyType keyReference, AlgoId algoID, ref byte[] pPublicKey, ref uint pKeyLength)
        {
            // The public key array may be replaced through the ref; pKeyLength gives how many of
            // its bytes are valid.
            return this.OnPIVGenerateKeyPair(hCardHandle, keyReference, algoID, ref pPublicKey, ref pKeyLength);
        }
        #endregion
    }
}
