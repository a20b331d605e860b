/*
 * Holds the three SP 800-73-4 PIV authenticator tag values 0x67, 0x81 and 0x83 as an int-backed
 * enum.
 */
namespace QuaveNia
{

    #region Standard - SP 800 73-4 - https://csrc.nist.gov/publications/detail/sp/800-73/4/final

    public enum PIV_AUTHENTICATOR_TAGS // SP 800 73-4, PIV Authenticators Tags
    {
        LOGIN_AUTHENTICATOR = 0x67,

        LOGIN_REFERENCE_DATA = 0x81,

        LOGIN_KEY_REFERENCE = 0x83
    };
    #endregion // Standard
}
