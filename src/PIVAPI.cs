/*
 * Collects the fixed names and limits that the PIV client code shares: texts that identify a
 * client library version, dotted object identifiers that name card data containers, and
 * buffer-size limits. Everything is static, so other files import the class with using static and
 * use the names unqualified.
 */
using HSUtils;
using System.Security.Cryptography.X509Certificates;


namespace QuaveNia
{
	/// <summary>
	///     PIV Client API static methods, constants and structures class extension
	/// </summary>
	/// <seealso cref="PIVAPIWrapper" />
	public static class PIVAPI
	{
		#region Constants
		/// <summary>
		/// Text identifying a client library built for the 800-73-4 interface. The variant below is
		/// the one whose text ends in "with SM".
		/// </summary>
		public const string PIV_CLIENT_DLL_VERSION_4 = "800-73-4 Client API";
		public const string PIV_CLIENT_DLL_VERSION_4_SM = "800-73-4 Client API with SM";
		public const string PIV_CLIENT_DLL_VERSION_3 = "800-73-3 Client API";
		public const string PIV_CLIENT_DLL_VER_2 = "800-73-2 Client API";
        	/// <summary>
        	/// Holds exactly the same text as PIV_CLIENT_DLL_VERSION_4_SM, so a version string
        	/// equal to one is equal to the other. If only one of the two is edited, they diverge.
        	/// </summary>
        	public const string PIV_CLIENT_DLL_VER_4_SM = "800-73-4 Client API with SM";
	        /// <summary>
	        /// Object identifiers are kept as dotted-decimal strings. All of them except
	        /// OID_X509_REAL_SIGNATURE begin with the same 2.16.840.1.101.3.7 prefix.
	        /// </summary>
	        public const string OID_CARD_CAPABILITY = "2.16.840.1.101.3.7.1.219.0";
	        public const string OID_CHUID = "2.16.840.1.101.3.7.2.48.0";
	        public const string OID_X509_PIV_AUTHENTICATION = "2.16.840.1.101.3.7.2.1.1";
	        public const string OID_FINGERPRINTS = "2.16.840.1.101.3.7.2.96.16";
	        public const string OID_SECURITY_OBJECT = "2.16.840.1.101.3.7.2.144.0";
	        public const string OID_FACIAL_IMAGE = "2.16.840.1.101.3.7.2.96.48";
	        public const string OID_PRINTED_INFORMATION = "2.16.840.1.101.3.7.2.48.1";
	        public const string OID_X509_DIGITAL_SIGNATURE = "2.16.840.1.101.3.7.2.1.0";
	        public const string OID_X509_KEY_MANAGEMENT = "2.16.840.1.101.3.7.2.1.2";
	        public const string OID_X509_CARD_AUTHENTICATION = "2.16.840.1.101.3.7.2.5.0";
	        public const string OID_DISCOVERY_OBJECT = "2.16.840.1.101.3.7.2.96.80";
	        public const string OID_KEY_HISTORY_OBJECT = "2.16.840.1.101.3.7.2.96.96";
	        /// <summary>
	        /// The twenty retired key-management identifiers differ only in the last arc, 16.1
	        /// through 16.20, so slot N maps to suffix 16.N. For example, slot 7 is
	        /// 2.16.840.1.101.3.7.2.16.7.
	        /// </summary>
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_1 = "2.16.840.1.101.3.7.2.16.1";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_2 = "2.16.840.1.101.3.7.2.16.2";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_3 = "2.16.840.1.101.3.7.2.16.3";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_4 = "2.16.840.1.101.3.7.2.16.4";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_5 = "2.16.840.1.101.3.7.2.16.5";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_6 = "2.16.840.1.101.3.7.2.16.6";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_7 = "2.16.840.1.101.3.7.2.16.7";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_8 = "2.16.840.1.101.3.7.2.16.8";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_9 = "2.16.840.1.101.3.7.2.16.9";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_10 = "2.16.840.1.101.3.7.2.16.10";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_11 = "2.16.840.1.101.3.7.2.16.11";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_12 = "2.16.840.1.101.3.7.2.16.12";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_13 = "2.16.840.1.101.3.7.2.16.13";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_14 = "2.16.840.1.101.3.7.2.16.14";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_15 = "2.16.840.1.101.3.7.2.16.15";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_16 = "2.16.840.1.101.3.7.2.16.16";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_17 = "2.16.840.1.101.3.7.2.16.17";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_18 = "2.16.840.1.101.3.7.2.16.18";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_19 = "2.16.840.1.101.3.7.2.16.19";
	        public const string OID_RETIRED_X509_KEY_MANAGEMENT_20 = "2.16.840.1.101.3.7.2.16.20";
	        /// <summary>
	        /// These four continue the same 16.x arc at 21 to 24 but name unrelated containers, so
	        /// a loop that builds retired-slot identifiers must stop at 20.
	        /// </summary>
	        public const string OID_CARDHOLDER_IRIS_IMAGE = "2.16.840.1.101.3.7.2.16.21";
	        public const string OID_BIOMETRIC_INFORMATION_TEMPLATE_GROUP_TEMPLATE = "2.16.840.1.101.3.7.2.16.22";
	        public const string OID_SECURE_MESSAGING_CERTIFICATE_SIGNER = "2.16.840.1.101.3.7.2.16.23";
	        public const string OID_PAIRING_CODE_REFERENCE_DATA_CONTAINER = "2.16.840.1.101.3.7.2.16.24";
	        /// <summary>
	        /// Sits under 1.3.6.1.4.1.54916 rather than the shared prefix above, so a test for that
	        /// prefix will not match it.
	        /// </summary>
	        public const string OID_X509_REAL_SIGNATURE = "1.3.6.1.4.1.54916.7.2.16.1";
		/// <summary>
		/// These limits are static fields, not constants. Any assignment at runtime changes the
		/// value that every later reader sees, and they cannot be used where a compile-time
		/// constant is required, such as a switch case.
		/// </summary>
		public static uint MAX_DATA_FILE_LENGTH = 4096;
		public static uint MAX_PATH_LENGTH = 256;
		public static uint READERNAME_MAXLENGTH = 256;
		public static uint DOMAINNAME_MAXLENGTH = 67;
		/// <summary>
		/// Sixteen bytes. The select-application delegate receives the actual identifier length
		/// separately in its aidLength argument.
		/// </summary>
		public static uint MAX_PIV_AID_LENGTH = 16;
		#endregion
	}



}
