namespace QuaveNia
{
    /// <summary>
    /// IPIVAPIWrapper is an interface for PIVAPIWrapper.
    /// </summary>
    public interface IPIVAPIWrapper
    {
        /// <summary>
        /// Gets the middleware version in the API.
        /// </summary>
        /// <param name="outMiddlewareVersion">output middleware version as string </param>
        /// <returns>retursn PIVAPIReturnCode.PIV_OK when successful else returns PIVAPIReturnCode.PIV_EXCEPTION</returns>
        PIVAPIReturnCode MiddlewareVersion(out string outMiddlewareVersion);

        /// <summary>
        /// Connects the card application in the specified card.
        /// </summary>
        /// <param name="sharedConnection">Share connection</param>
        /// <param name="pConnectionDescription">Connection descriptor blob</param>
        /// <param name="pCDLength">length of connection descriptor blob</param>
        /// <param name="outCardHandle">output parameter will contain handle to the card upon successful completion. valid only when operation is successful</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode Connect(bool sharedConnection, byte[] pConnectionDescription, ref uint pCDLength, out uint outCardHandle);

        /// <summary>
        /// This API performs one-stop ‘Connect and Select’ operation.
        /// </summary>
        /// <param name="sharedConnection">To Share an existing connection.</param>
        /// <param name="interfaceDevice">Interface device whose data to be used in forming PIV DER connection description.</param>
        /// <param name="interfaceData">Interface data</param>
        /// <param name="networkNode">Network node alphabet whose data to be used in forming PIV DER connection description.</param>
        /// <param name="networkNodeData">Data regarding the PIV network node.</param>
        /// <param name="inoutConnDesc">Vendor specific data regarding the network node.</param>
        /// <param name="inoutConnDescSz">Length of the vendor specific network node data.</param>
        /// <param name="outCardHandle">output parameter will contain handle to the card upon successful completion. valid only when operation is successful.</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode Connect(
            bool sharedConnection,
            PIVConnectionDescriptionTags interfaceDevice, byte[] interfaceData,
            PIVConnectionDescriptionTags networkNode, byte[] networkNodeData,
            ref byte[] inoutConnDesc, ref uint inoutConnDescSz,
            out uint outCardHandle);

        /// <summary>
        /// Disconnects the existing connection in the card and powers off the card.
        /// </summary>
        /// <param name="cardHandle">Currently active connection handle</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK upon success. On failure will return the specific APIReturnCode. On any other exceptions returns PIVAPIReturnCode.PIV_EXCEPTION.</returns>
        PIVAPIReturnCode Disconnect(ref uint cardHandle);

        /// <summary>
        /// Selects the card application in the card.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful PIVConnect</param>
        /// <param name="pApplicationAID">Buffer containing the AID of the card application</param>
        /// <param name="aidLength">byte length of PApplicationAID</param>
        /// <param name="pApplicationProperties">TLV encoded PIV Application properties</param>
        /// <param name="pAPLength">byte length of Application properties</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode SelectCardApplication(uint hCardHandle, byte[] pApplicationAID, uint aidLength, ref byte[] pApplicationProperties, ref uint pAPLength);

        /// <summary>
        /// Establishes a secure messaging tunnel between the PIV Card Application and PIV middleware.
        /// </summary>
        /// <param name="hCardHandle">hCardHandle Valid card handle obtained by a successful PIVConnect</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode EstablishSecureMessaging(uint hCardHandle);

        /// <summary>
        /// Requests access to prerequisite functions.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful PIVConnect</param>
        /// <param name="pAuthenticators">Client application authenticators</param>
        /// <param name="authLength">Byte length of client application authenticators</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode LogIntoCardApplication(uint hCardHandle, byte[] pAuthenticators, uint authLength);

        /// <summary>
        /// Returns the value of the data node in the PIV card application which has the OID match.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful PIVConnect</param>
        /// <param name="pOID">DER encoded PIV Data Object OID</param>
        /// <param name="oidLength">Byte length of OID. Identifies how much of the OID is provided.</param>
        /// <param name="pData">inout parameter. Returned value based on the OID</param>
        /// <param name="pDataLength">inout parameter. size of buffer pointed to by pData on input. After the PIVAPI_OK returns with this parameter informs the caller how many bytes are written into pData</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode GetData(uint hCardHandle, byte[] pOID, uint oidLength, byte[] pData, ref uint pDataLength);

        /// <summary>
        /// Closes the card application in the card, clears the authentication status.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful PIVConnect</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode LogoutOfCardApplication(ref uint hCardHandle);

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
        PIVAPIReturnCode Crypt(
            uint hCardHandle,
            AlgoId algID,
            PIVKeyType keyReference,
            byte[] pAlgInput,
            uint inputLength,
            ref byte[] pAlgOutput,
            ref uint pOutputLength);

        /// <summary>
        /// Gets the data from data node in the PIV card application which has the OID match.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful OnPIVConnect</param>
        /// <param name="pOID">DER encoded PIV Data Object OID</param>
        /// <param name="oidLength">Byte length of OID. Identifies how much of the OID is provided</param>
        /// <param name="pData">DER encoded PIV application Data object to be written.</param>
        /// <param name="dataLength">Byte length of PIV object to be written</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode PutData(
            uint hCardHandle,
            byte[] pOID,
            uint oidLength,
            byte[] pData,
            uint dataLength);

        /// <summary>
        /// Generate Asymmetric Key Pair on the PIV Card.
        /// </summary>
        /// <param name="hCardHandle">Valid card handle obtained by a successful OnPIVConnect</param>
        /// <param name="keyReference">Single byte key reference for a key pair to be generated as defined in Table 3-7 of FIPS 201-3</param>
        /// <param name="algoID">Algorithm identifier for the key pair agreed as defined in Table 4 of NIST SP 800-78-4</param>
        /// <param name="pPublicKey">Buffer containing TLV encoded public key</param>
        /// <param name="pKeyLength">Length of the public Key</param>
        /// <returns>returns PIVAPIReturnCode.PIV_OK when successful else PIVAPIReturnCode.PIV_EXCEPTION on any exception else the API's return code upon failure</returns>
        PIVAPIReturnCode GenerateKeyPair(
            uint hCardHandle,
            PIVKeyType keyReference,
            AlgoId algoID,
            ref byte[] pPublicKey,
            ref uint pKeyLength);
    }
}
