using System;
using System.IO;
using System.Text;

namespace QuaveNia.Example
{
    /// <summary>
    /// Uses the library end to end: load, connect, select, log in, put and get a data object,
    /// generate a key pair, crypt, log out, disconnect and unload.
    /// Arguments: [library path] [PIN]; the library defaults to the built stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prints a step's return code and, when it succeeded, what came back. At the first failure
        /// it prints the code's description and ends the program with a non-zero exit code.
        /// </summary>
        /// <param name="name">name of the step</param>
        /// <param name="retValue">the step's return code</param>
        /// <param name="result">what came back, read only when the step succeeded</param>
        private static void Step(string name, PIVAPIReturnCode retValue, Func<string> result = null)
        {
            if (PIVAPIReturnCode.PIV_OK != retValue)
            {
                Console.WriteLine(name + ": " + retValue);
                Console.WriteLine(new PIVAPIException(retValue).Message);
                Environment.Exit(1);
            }

            Console.WriteLine(name + ": " + retValue + (result == null ? string.Empty : " " + result()));
        }

        private static string Hex(byte[] data, uint length)
        {
            return Convert.ToHexString(data, 0, (int)length);
        }

        public static void Main(string[] args)
        {
            string libraryPath = args.Length > 0 ? args[0]
                : Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs", "PIVAPILib", "libPIVAPILib.so"));
            byte[] pin = Encoding.ASCII.GetBytes(args.Length > 1 ? args[1] : string.Empty);
            PIVAPIWrapper wrapper = new PIVAPIWrapper();

            Step("InitPIVAPILibrary", wrapper.InitPIVAPILibrary(libraryPath), () => wrapper.ActiveLibrary);
            Step("MiddlewareVersion", wrapper.MiddlewareVersion(out string version), () => version.TrimEnd('\0'));

            byte[] connDesc = null;
            uint connDescSz = 0;
            Step("Connect", wrapper.Connect(false, PIVConnectionDescriptionTags.PCSC, Encoding.ASCII.GetBytes("Virtual Reader"),
                PIVConnectionDescriptionTags.LOCAL, null, ref connDesc, ref connDescSz, out uint hCard),
                () => "handle " + hCard + ", description " + Hex(connDesc, connDescSz));

            byte[] pivAid = { 0xA0, 0x00, 0x00, 0x03, 0x08, 0x00, 0x00, 0x10, 0x00, 0x01, 0x00 };
            byte[] properties = new byte[256];
            uint propertiesLength = (uint)properties.Length;
            Step("SelectCardApplication", wrapper.SelectCardApplication(hCard, pivAid, (uint)pivAid.Length, ref properties, ref propertiesLength),
                () => Hex(properties, propertiesLength));
            Step("EstablishSecureMessaging", wrapper.EstablishSecureMessaging(hCard));

            // 67 L { 81 L <PIN>, 83 01 <key reference> }
            byte[] authenticator = new byte[pin.Length + 7];
            authenticator[0] = (byte)PIV_AUTHENTICATOR_TAGS.LOGIN_AUTHENTICATOR;
            authenticator[1] = (byte)(pin.Length + 5);
            authenticator[2] = (byte)PIV_AUTHENTICATOR_TAGS.LOGIN_REFERENCE_DATA;
            authenticator[3] = (byte)pin.Length;
            pin.CopyTo(authenticator, 4);
            authenticator[pin.Length + 4] = (byte)PIV_AUTHENTICATOR_TAGS.LOGIN_KEY_REFERENCE;
            authenticator[pin.Length + 5] = 0x01;
            authenticator[pin.Length + 6] = (byte)PIVPinType.APPLICATION_PIN;
            Step("LogIntoCardApplication", wrapper.LogIntoCardApplication(hCard, authenticator, (uint)authenticator.Length));

            byte[] oid = Encoding.ASCII.GetBytes(PIVAPI.OID_CHUID);
            byte[] chuid = { 0x53, 0x04, 0x30, 0x02, 0x12, 0x34 };
            Step("PutData", wrapper.PutData(hCard, oid, (uint)oid.Length, chuid, (uint)chuid.Length), () => Hex(chuid, (uint)chuid.Length));
            byte[] data = new byte[PIVAPI.MAX_DATA_FILE_LENGTH];
            uint dataLength = (uint)data.Length;
            Step("GetData", wrapper.GetData(hCard, oid, (uint)oid.Length, data, ref dataLength), () => Hex(data, dataLength));

            byte[] publicKey = new byte[512];
            uint keyLength = (uint)publicKey.Length;
            Step("GenerateKeyPair", wrapper.GenerateKeyPair(hCard, PIVKeyType.AUTHENTICATION_KEY, AlgoId.RSA2048_ALGO, ref publicKey, ref keyLength),
                () => Hex(publicKey, keyLength));

            // A block of the 2048-bit modulus' size; its leading zero keeps it below the modulus.
            byte[] block = new byte[2048 / 8];
            Encoding.ASCII.GetBytes("QuaveNia example").CopyTo(block, 1);
            byte[] output = new byte[block.Length];
            uint outputLength = (uint)output.Length;
            Step("Crypt", wrapper.Crypt(hCard, AlgoId.RSA2048_ALGO, PIVKeyType.AUTHENTICATION_KEY, block, (uint)block.Length, ref output, ref outputLength),
                () => Hex(output, outputLength));

            Step("LogoutOfCardApplication", wrapper.LogoutOfCardApplication(ref hCard));
            Step("Disconnect", wrapper.Disconnect(ref hCard));
            Step("UninitPIVAPILibrary", wrapper.UninitPIVAPILibrary());
        }
    }
}
