namespace QuaveNia
{
    using HSUtils;

    /// <summary>
    /// Represents return code provided by PIV API wrapper.
    /// </summary>
    public enum PIVAPIReturnCode : uint
    {
        /// <summary>
        /// Operation successful.
        /// </summary>
        [StringValue("Operation successful")]
        PIV_OK = 0x00,

        /// <summary>
        /// For connection description macros are errors below macros will be formed.
        /// </summary>
        [StringValue("Connection description is malformed")]
        PIV_CONNECTION_DESCRIPTION_MALFORMED = 0x01,

        /// <summary>
        /// On Connection fails -PIV_CONNECTION_FAILURE error return value will be.
        /// </summary>
        [StringValue("Connection failed")]
        PIV_CONNECTION_FAILURE = 0x02,

        /// <summary>
        /// For connection locked errors below macros will be formed.
        /// </summary>
        [StringValue("Connection is locked")]
        PIV_CONNECTION_LOCKED = 0x03,

        /// <summary>
        /// The codes in this single-byte range stand apart from the wrapper's own codes, which
        /// start at 0x50424001. Gaps in the numbering, such as 0x04 and 0x0C, have no member,
        /// so a cast from such a value yields an unnamed enum value.
        /// </summary>
        [StringValue("Card handle is invalid")]
        PIV_INVALID_CARD_HANDLE = 0x05,

        [StringValue("Card application not found")]
        PIV_CARD_APPLICATION_NOT_FOUND = 0x06,

        /// <summary>
        /// The text in StringValue is what callers display, so spelling changes here change
        /// user-visible output.
        /// </summary>
        [StringValue("Authenitcator is malformed")]
        PIV_AUTHENTICATOR_MALFORMED = 0x07,

        [StringValue("Authentication failure")]
        PIV_AUTHENTICATION_FAILURE = 0x08,

        [StringValue("Invalid Object Identifier")]
        PIV_INVALID_OID = 0x09,

        [StringValue("Data object not found")]
        PIV_DATA_OBJECT_NOT_FOUND = 0x0A,

        /// <summary>
        /// The two members after this use 0x0D and 0x0E, so each value converts back to its own name.
        /// </summary>
        [StringValue("Security conditions not satisfied")]
        PIV_SECURITY_CONDITIONS_NOT_SATISFIED = 0x0B,

        /// <summary>
        /// For the invalid key reference or algorithm error below macros will formed.
        /// </summary>
        [StringValue("Invalid key reference or algorithm")]
        PIV_INVALID_KEYREF_OR_ALGORITHM = 0x0D,

        /// <summary>
        /// For the invalid key reference or algorithm error below macros will formed.
        /// </summary>
        [StringValue("Invalid key or key algorithm combination")]
        PIV_INVALID_KEY_OR_KEYALG_COMBINATION = 0x0E,

        /// <summary>
        /// Value 0x0F is shared numerically with no other member in this range. Reordering members
        /// does not change values because each is explicit.
        /// </summary>
        [StringValue("Input bytes are malformed")]
        PIV_INPUT_BYTES_MALFORMED = 0x0F,

        [StringValue("Insufficient card resource")]
        PIV_INSUFFICIENT_CARD_RESOURCE = 0x10,

        [StringValue("Unsupported cryptographic mechanism")]
        PIV_UNSUPPORTED_CRYPTOGRAPHIC_MECHANISM = 0x13,

        /// <summary>
        /// PIV_INSUFFICIENT_BUFFER is the code to expect when an in/out length such as pDataLength
        /// is smaller than the data to be returned.
        /// </summary>
        [StringValue("Insufficient buffer")]
        PIV_INSUFFICIENT_BUFFER = 0x14,

        [StringValue("Smart Card Reader error")]
        PIV_CARD_READER_ERROR = 0x16,

        [StringValue("Secure Messaging failed")]
        PIV_SM_FAILED = 0x17,

        /// <summary>
        /// The values stop at 0x18. Anything above it and below 0x50424001 has no named member.
        /// </summary>
        [StringValue("Function not supported")]
        PIV_FUNCTION_NOT_SUPPORTED = 0x18,

        /// <summary>
        /// If provided API arguments are not as per the mentioned description PIV_INVALID_ARGS returned.
        /// </summary>
        [StringValue("On or more arguments is invalid")]
        PIV_INVALID_ARGS = 0x50424001,

        /// <summary>
        /// DLL loading failed.
        /// </summary>
        [StringValue("Failed to load PIV API library")]
        PIV_LIBRARY_LOAD_FAIL = 0x50424002,

        /// <summary>
        /// DLL is not loaded.
        /// </summary>
        [StringValue("PIV API library not loaded")]
        PIV_LIBRARY_NOT_LOADED = 0x50424003,

        /// <summary>
        /// DLL is already unloaded.
        /// </summary>
        [StringValue("PIV API library not loaded")]
        PIV_LIBRARY_ALREADY_UNLOADED = 0x50424004,

        /// <summary>
        /// Failed to get the method from PIV APi library.
        /// </summary>
        [StringValue("PIV API library not loaded")]
        PIV_FAILED_TO_MAP_METHOD = 0x50424005,

        /// <summary>
        /// The wrapper-defined codes share the 0x504240 prefix and count up from 01. PIV_EXCEPTION
        /// (0x7F) is the catch-all used by the wrapper's exception handlers.
        /// </summary>
        [StringValue("PIV API function is invalid")]
        PIV_FUNCTION_INVALID = 0x50424006,

        /// <summary>
        /// PIV_CONVERSION_FAILURE is reurned when API fails to convert returned data from the PIV middleware.
        /// </summary>
        [StringValue("Failed to convert result from PIV API")]
        PIV_CONVERSION_FAILURE = 0x50424007,

        /// <summary>
        /// For the internal error below macro will be formed.
        /// </summary>
        [StringValue("Internal error")]
        PIV_INTERNAL_ERROR = 0x50424008,

        /// <summary>
        /// For the required buffer size error below macro will be formed.
        /// </summary>
        [StringValue("Unable to calculate required buffer size")]
        PIV_REQUIRED_BUFFER_SIZE_ERROR = 0x50424009,

        /// <summary>
        /// For the ASN1 encoding error below macro will be formed.
        /// </summary>
        [StringValue("Internal ASN1 Encoding error")]
        PIV_ASN1_ENCODING_ERROR = 0x5042400A,

        /// <summary>
        /// For the ASN1 decoding error below macro will be formed
        /// </summary>
        [StringValue("Internal ASN1 Decoding error")]
        PIV_ASN1_DECODING_ERROR = 0x5042400B,

        /// <summary>
        /// For the invalid length error below macro will be formed.
        /// </summary>
        [StringValue("Length of data is not of expected size")]
        PIV_INVALID_LENGTH = 0x5042400C,

        /// <summary>
        /// For the blocked authentication error below macro will be formed.
        /// </summary>
        [StringValue("Authentication blocked")]
        PIV_AUTHENTICATION_BLOCKED = 0x5042400D,

        /// <summary>
        /// PIV_CLRETRIES_EXHAUSTED is return when contactless retries have been exhausted in the applet.
        /// </summary>
        [StringValue("Contactless Retries Exhausted")]
        PIV_CLRETRIES_EXHAUSTED = 0x5042400E,

        /// <summary>
        ///  PIV_APDU_ERROR_RESPONSE is returned when the response was received from the card and response does not indicate success status words 9000 or 6311
        /// </summary>
        [StringValue("APDU response denotes error condition")]
        PIV_APDU_ERROR_RESPONSE = 0x5042400F,

        /// <summary>
        /// An exception. Contact support
        /// </summary>
        [StringValue("An internal exception occurred")]
        PIV_EXCEPTION = 0x5042407F,

        /// <summary>
        /// MAX RETURN VALUE.
        /// </summary>
        [StringValue("MAX RETURN VALUE")]
        PIV_MAX_RETURN_VALUE = 0x50424080
    }

    /// <summary>
    /// Tags used in forming the PIV connection description.
    /// </summary>
    public enum PIVConnectionDescriptionTags : uint
    {
        ///<summary>Connection Description includes PCSC interface device</summary>
        PCSC = 0x81,

        ///<summary>Connection Description includes SCP interface device</summary>
        SCP = 0x82,

        ///<summary>Connection Description includes EMR interface device</summary>
        EMR = 0x83,

        ///<summary>Connection Description includes IR interface device</summary>
        IR = 0x84,

        ///<summary>Connection Description includes PKCS#11</summary>
        PKCS11 = 0x85,

        ///<summary>Connection Description includes CRYPTOAPI</summary>
        CRYPTOAPI = 0x86,

        ///<summary>Connection Description includes Local network node data</summary>
        LOCAL = 0x90,

        ///<summary>Connection Description includes IP network node data</summary>
        IP = 0x91,

        ///<summary>Connection Description includes DNS network node data</summary>
        DNS = 0x92,

        ///<summary>Connection Description includes ISDN network node data</summary>
        ISDN = 0x93,

        ///<summary>Connection description tag</summary>
        CONNECTION_TAG = 0x7F41
    }

    /// <summary>
    /// Represents the algorithm used for cryptographic operations.
    /// </summary>
    public enum AlgoId : byte
    {
        /// <summary>
        /// NIST SP 800-78 indicates this is not an Approved algorithm.
        /// </summary>
        TDES_ECB_ALGO_0 = 0x00,

        /// <summary>
        /// Through 12/31/2015: NIST SP 800-78 indicates this is  Approved only for Decryption.
        /// </summary>
        TDES112_ECB_ALGO = 0x01,

        /// <summary>
        /// Through 12/31/2015: NIST SP 800-78 indicates this is  Approved only for Decryption.
        /// </summary>
        TDES112_CBC_ALGO = 0x02,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        TDES_ECB_ALGO = 0x03,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        TDES_CBC_ALGO = 0x04,

        /// <summary>
        /// NIST SP 800-78 indicates this is         ///  Through 6/30/14: Approved only for Decryption        ///  7/1/14 through 12/31/15: Approved only for whatever        ///  11/30/16 : not approved.
        /// </summary>
        RSA1024_ALGO = 0x06,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        RSA2048_ALGO = 0x07,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        AES128_ECB_ALGO = 0x08,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        AES128_CBC_ALGO = 0x09,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        AES192_ECB_ALGO = 0x0A,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        AES192_CBC_ALGO = 0x0B,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        AES256_ECB_ALGO = 0x0C,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        AES256_CBC_ALGO = 0x0D,

        /// <summary>
        /// ECC curve P-224.
        /// </summary>
        ECC_P224_ALGO = 0x0E,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved  .
        /// </summary>
        ECC_P256_ALGO = 0x11,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        ECC_P384_ALGO = 0x14,

        /// <summary>
        /// NIST SP 800-78 indicates this is Approved.
        /// </summary>
        ECC_P521_ALGO = 0x15,

        /// <summary>
        /// Not a NIST Supported algorithm.
        /// </summary>
        UNDEFINED = 0xFF
    }

    /// <summary>
    /// Represents the type of a key.
    /// </summary>
    public enum KeyType : byte
    {
        /// <summary>
        /// Values are explicit here, so the following member with no initializer takes the next
        /// value, 0x3.
        /// </summary>
        SYMMETRIC_KEYTYPE = 0x1,
        /// <summary>
        /// Adding a member between this and the next one would shift the implicit value of
        /// ASYMMETRIC_PRIVATE_KEYTYPE.
        /// </summary>
        ASYMMETRIC_KEYTYPE = 0x2,

        /// <summary>
        /// This is used only for the (dummy) engine
        /// </summary>
        ASYMMETRIC_PRIVATE_KEYTYPE
    }

    /// <summary>
    /// Represents the role of a key.
    /// </summary>
    public enum KeyRole : byte
    {
        /// <summary>
        /// Roles are explicit single-byte values listed in no numeric order. Only NO_ROLE is 0x00,
        /// so a default-initialised KeyRole reads as NO_ROLE.
        /// </summary>
        NO_ROLE = 0x00,

        /// <summary>
        /// 0x35 sits between the other values numerically; nothing here depends on member order.
        /// </summary>
        ADMIN_ROLE = 0x35,

        /// <summary>
        /// 0x29 is distinct from every other role, so conversion from byte to name is one-to-one in
        /// this enum.
        /// </summary>
        MUTUAL_AUTH_ROLE = 0x29,

        /// <summary>
        /// 0xA6 is the largest role value and still fits the byte base type.
        /// </summary>
        OPACITY_ROLE = 0xA6,

        /// <summary>
        /// 0x04 here belongs to KeyRole and is unrelated to the 0x04 in the key type enum below;
        /// the two enums are separate types.
        /// </summary>
        REAL_SIGNATURE_ROLE = 0x04,
    }

    /// <summary>
    /// Represent the PIV keytype defined for the PIV applet.
    /// </summary>
    public enum CIVKeyType : byte
    {
        /// <summary>
        /// None Type
        /// </summary>
        [StringValue("None")]
        NONE = 0x00,

        /// <summary>
        /// Unknwon Type
        /// </summary>
        [StringValue("Unknown")]
        UNKNOWN = 0x00,

        /// <summary>
        /// 9A
        /// </summary>
        [StringValue("PIV Authentication")]
        AUTHENTICATION_KEY = 0x9A,

        /// <summary>
        /// 9B
        /// </summary>
        [StringValue("PIV Card Management")]
        CARD_MANAGEMENT_KEY = 0x9B,

        /// <summary>
        /// 9C
        /// </summary>
        [StringValue("Digital Signature")]
        DIGITAL_SIGNATURE_KEY = 0x9C,

        /// <summary>
        /// 9D
        /// </summary>
        [StringValue("Key Management")]
        KEY_MANAGEMENT_KEY = 0x9D,

        /// <summary>
        /// 9E
        /// </summary>
        [StringValue("Card Authentication")]
        CARD_AUTHENTICATION_KEY = 0x9E,

        /// <summary>
        /// 04
        /// </summary>
        [StringValue("PIV Secure Messaging")]
        PIV_SECURE_MESSAGING_KEY = 0x04,

        /// <summary>
        /// 82
        /// </summary>
        RETIRED_KEY_MANAGEMENT_1_KEY = 0x82,

        /// <summary>
        /// 83
        /// </summary>
        RETIRED_KEY_MANAGEMENT_2_KEY = 0x83,

        /// <summary>
        /// 84
        /// </summary>
        RETIRED_KEY_MANAGEMENT_3_KEY = 0x84,

        /// <summary>
        /// 85
        /// </summary>
        RETIRED_KEY_MANAGEMENT_4_KEY = 0x85,

        /// <summary>
        /// 86
        /// </summary>
        RETIRED_KEY_MANAGEMENT_5_KEY = 0x86,

        /// <summary>
        /// 87
        /// </summary>
        RETIRED_KEY_MANAGEMENT_6_KEY = 0x87,

        /// <summary>
        /// 88
        /// </summary>
        RETIRED_KEY_MANAGEMENT_7_KEY = 0x88,

        /// <summary>
        /// 89
        /// </summary>
        RETIRED_KEY_MANAGEMENT_8_KEY = 0x89,

        /// <summary>
        /// 8A
        /// </summary>
        RETIRED_KEY_MANAGEMENT_9_KEY = 0x8A,

        /// <summary>
        /// 8B
        /// </summary>
        RETIRED_KEY_MANAGEMENT_10_KEY = 0x8B,

        /// <summary>
        /// 8C
        /// </summary>
        RETIRED_KEY_MANAGEMENT_11_KEY = 0x8C,

        /// <summary>
        /// 8D
        /// </summary>
        RETIRED_KEY_MANAGEMENT_12_KEY = 0x8D,

        /// <summary>
        /// 8E
        /// </summary>
        RETIRED_KEY_MANAGEMENT_13_KEY = 0x8E,

        /// <summary>
        /// 8F
        /// </summary>
        RETIRED_KEY_MANAGEMENT_14_KEY = 0x8F,

        /// <summary>
        /// 90
        /// </summary>
        RETIRED_KEY_MANAGEMENT_15_KEY = 0x90,

        /// <summary>
        /// 91
        /// </summary>
        RETIRED_KEY_MANAGEMENT_16_KEY = 0x91,

        /// <summary>
        /// 92
        /// </summary>
        RETIRED_KEY_MANAGEMENT_17_KEY = 0x92,

        /// <summary>
        /// 93
        /// </summary>
        RETIRED_KEY_MANAGEMENT_18_KEY = 0x93,

        /// <summary>
        /// 94
        /// </summary>
        RETIRED_KEY_MANAGEMENT_19_KEY = 0x94,

        /// <summary>
        /// 95
        /// </summary>
        RETIRED_KEY_MANAGEMENT_20_KEY = 0x95,

        /// <summary>
        /// 01A
        /// </summary>
        [StringValue("Spare PIV Authentication")]
        SPARE_KEY_FOR_AUTHENTICATION_KEY = 0x1A,

        /// <summary>
        /// 01C
        /// </summary>
        [StringValue("Spare Digital Signature")]
        SPARE_KEY_FOR_DIGITAL_SIGNATURE_KEY = 0x1C,

        /// <summary>
        /// 01D
        /// </summary>
        [StringValue("Spare Key Management")]
        SPARE_KEY_FOR_KEY_MANAGEMENT_KEY = 0x1D,

        /// <summary>
        /// 01E
        /// </summary>
        [StringValue("Spare Card Authentication")]
        SPARE_KEY_FOR_CARD_AUTHENTICATION_KEY = 0x1E,

        /// <summary>
        /// 11
        /// </summary>
        SPARE_KEY_FOR_REAL_SIGNATURE_KEY = 0x11,

        /// <summary>
        /// This alias equals PIV_SECURE_MESSAGING_KEY (0x04), so converting 0x04 to a name may give
        /// either member. A range check from here includes the spare keys (0x11, 0x1A–0x1E) and
        /// excludes NONE/UNKNOWN (0x00).
        /// </summary>
        MIN_KEY_VALUE = PIV_SECURE_MESSAGING_KEY,

        /// <summary>
        /// This alias equals CARD_AUTHENTICATION_KEY (0x9E). A 0x04..0x9E range check also admits
        /// the retired keys 0x82–0x95 and any unnamed byte in between, such as 0x50.
        /// </summary>
        MAX_KEY_VALUE = CARD_AUTHENTICATION_KEY
    }
}
