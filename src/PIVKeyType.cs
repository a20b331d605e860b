/*
 * Defines the PIV key slot references as byte values: the standard slots 0x9A–0x9E, the secure
 * messaging slot 0x04 and twenty retired key management slots 0x82–0x95. MIN_KEY_VALUE and
 * MAX_KEY_VALUE alias the lowest and highest standard slot. Standard slots and the two zero
 * members carry StringValue texts, and the retired slots carry none.
 */
using HSUtils;

namespace QuaveNia
{
    public enum PIVKeyType : byte
    {
        /// <summary>
        /// NONE and UNKNOWN both equal 0, so they are one value. A byte 0 compares equal to either,
        /// and turning 0 back into a name yields only one of them.
        /// </summary>
        [StringValue("None")]
        NONE = 0, // 0x00 is invalid

        [StringValue("Unknown")]
        UNKNOWN = 0, // 0x00 is invalid

        #region PIV Standard Key Values

        [StringValue("PIV Authentication")]
        AUTHENTICATION_KEY = 0x9A,
        [StringValue("PIV Card Management")]
        CARD_MANAGEMENT_KEY = 0x9B,
        [StringValue("Digital Signature")]
        DIGITAL_SIGNATURE_KEY = 0x9C,
        [StringValue("Key Management")]
        KEY_MANAGEMENT_KEY = 0x9D,
        [StringValue("Card Authentication")]
        CARD_AUTHENTICATION_KEY = 0x9E,
        [StringValue("PIV Secure Messaging")]
        PIV_SECURE_MESSAGING_KEY = 0x04,

        /// <summary>
        /// Retired slots run contiguously from 0x82 to 0x95, so retired slot n is 0x81 + n. For
        /// example, slot 10 is 0x8B.
        /// </summary>
        RETIRED_KEY_MANAGEMENT_1_KEY = 0x82, // slot 82
        RETIRED_KEY_MANAGEMENT_2_KEY = 0x83, // slot 83
        RETIRED_KEY_MANAGEMENT_3_KEY = 0x84, // slot 84
        RETIRED_KEY_MANAGEMENT_4_KEY = 0x85, // slot 85
        RETIRED_KEY_MANAGEMENT_5_KEY = 0x86, // slot 86
        RETIRED_KEY_MANAGEMENT_6_KEY = 0x87, // slot 87
        RETIRED_KEY_MANAGEMENT_7_KEY = 0x88, // slot 88
        RETIRED_KEY_MANAGEMENT_8_KEY = 0x89, // slot 89
        RETIRED_KEY_MANAGEMENT_9_KEY = 0x8A, // slot 8A
        RETIRED_KEY_MANAGEMENT_10_KEY = 0x8B, // slot 8B
        RETIRED_KEY_MANAGEMENT_11_KEY = 0x8C, // slot 8C
        RETIRED_KEY_MANAGEMENT_12_KEY = 0x8D, // slot 8D
        RETIRED_KEY_MANAGEMENT_13_KEY = 0x8E, // slot 8E
        RETIRED_KEY_MANAGEMENT_14_KEY = 0x8F, // slot 8F
        RETIRED_KEY_MANAGEMENT_15_KEY = 0x90, // slot 90
        RETIRED_KEY_MANAGEMENT_16_KEY = 0x91, // slot 91
        RETIRED_KEY_MANAGEMENT_17_KEY = 0x92, // slot 92
        RETIRED_KEY_MANAGEMENT_18_KEY = 0x93, // slot 93
        RETIRED_KEY_MANAGEMENT_19_KEY = 0x94, // slot 94
        RETIRED_KEY_MANAGEMENT_20_KEY = 0x95, // slot 95

        MIN_KEY_VALUE = PIV_SECURE_MESSAGING_KEY, // minimum (actual) value
        MAX_KEY_VALUE = CARD_AUTHENTICATION_KEY, // maximum (actual) value
                                                 
        #endregion
    }



}
