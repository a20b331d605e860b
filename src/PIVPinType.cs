namespace QuaveNia
{
    public enum PIVPinType : byte
    {
        #region Unknown
        
        /// <summary>
        /// Both unknown markers use 0xFF, which no standard reference below uses, so they act as a
        /// sentinel.
        /// </summary>
        NONE = 0xFF,
        UNKNOWN = 0xFF, // Enum containing NONE must comply with uniqueness

        #endregion
        
        #region Standard - SP 800 73-4 - https://csrc.nist.gov/publications/detail/sp/800-73/4/final

        // 3.3.3 PUKs - Personal Unblocking Key
        GLOBAL_PIN  = 0x00, // <-- 800-73-1 interoperability
        /// <summary>
        /// Global references sit at 0x00 to 0x02 and application references start at 0x80, so both
        /// ranges fit in the byte type.
        /// </summary>
        GLOBAL_PUK  = 0x01, // <-- 800-73-1 interoperability
        GLOBAL_ADMINISTRATION_PIN   = 0x02, // <-- 800-73-1 interoperability

        // 3.5.3
        APPLICATION_PIN = 0x80, // <-- 800-73-1 interoperability
        APPLICATION_PUK = 0x81, // <-- 800-73-1 interoperability

        // 3.5.4
        APPLICATION_ADMINISTRATION_PIN   = 0x82, // <-- RESERVED FOR FUTURE USE

        // 3.5.5
        PRIMARY_FINGER_OCC      = 0x96, // <-- RESERVED FOR FUTURE USE - 150
        /// <summary>
        /// 0x98 follows directly after these, so a new reference must not reuse 0x96 to 0x98.
        /// </summary>
        SECONDARY_FINGER_OCC    = 0x97, // <-- RESERVED FOR FUTURE USE - 151

        // 3.5.1 - PIV card application's default value for the Secure Messaging Key Reference data field is '04h'. 
        PAIRING_CODE = 0x98, // <-- 800-73-1 interoperability

        #endregion
        

    }
}
