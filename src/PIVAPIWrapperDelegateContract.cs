/*
 * Declares the signatures used to call the PIV client library's native entry points, plus the
 * abstract On* hooks that a derived wrapper must implement, one hook per delegate. Every call
 * returns a PIVAPIReturnCode status. The uint card handle filled in by the connect call is the
 * first argument of every other card operation, which ties the calls together.
 */
using System;
using System.Runtime.InteropServices;
using HSUtils;
using NLog;


namespace QuaveNia
{
	/// <summary>
	/// Base Delegate support for the derived PIVAPIWrapper class
	/// </summary>
	public abstract class PIVAPIWrapperDelegateContract
	{
		#region Internal Layer Delegates
		/// <summary>
		/// Cdecl tells the marshaler that the native function uses the C calling convention. A
		/// mismatch between the two sides corrupts the stack.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivMiddlewareVersionPtr(
			byte[] pbMiddlewareVersion);

		/// <summary>
		/// pCDLength and hCardHandle are ref, so the native side can both read and overwrite them.
		/// The handle written here is the one that later card calls take.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivConnectPtr(
			bool sharedConnection,
			byte[] pConnectionDescription,
			ref uint pCDLength,
			ref uint hCardHandle);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivDisconnectPtr(
			uint hCardHandle);

		/// <summary>
		/// [In, Out] marshals pApplicationProperties in both directions, so properties written
		/// natively reach the managed array. The callee can also read and write pAPLength.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivSelectCardApplicationPtr(
			uint hCardHandle,
			byte[] pApplicationAID,
			uint aidLength,
			[In, Out] byte[] pApplicationProperties,
			ref uint pAPLength);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivEstablishSecureMessagingPtr(
			uint hCardHandle);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivLogIntoCardApplicationPtr(
			uint hCardHandle,
			byte[] pAuthenticators,
			uint authLength);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivGetDataPtr(
			uint hCardHandle,
			byte[] pOID,
			uint oidLength,
			[In, Out] byte[] pData,
			ref uint pDataLength);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivLogoutOfCardApplicationPtr(
			uint hCardHandle);

		/// <summary>
		/// [Out] marks pAlgOutput as carrying results back to the caller. The callee can read and
		/// write pOutputLength.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivCryptPtr(
			uint hCardHandle,
			AlgoId algID,
			PIVKeyType keyReference,
			byte[] pAlgInput,
			uint inputLength,
			[Out] byte[] pAlgOutput,
			ref uint pOutputLength);

		/// <summary>
		/// Unlike pivGetDataPtr, both lengths here are passed by value, because data only flows
		/// toward the card.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivPutDataPtr(
			uint hCardHandle,
			byte[] pOID,
			uint oidLength,
			byte[] pData,
			uint dataLength);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		protected internal delegate PIVAPIReturnCode pivGenerateKeyPairPtr(
			uint hCardHandle,
			PIVKeyType keyReference,
			AlgoId algoID,
			[In, Out] byte[] pPublicKey,
			ref uint pKeyLength);
		#endregion


		#region Abstract Members
		/// <summary>
		/// The hooks mirror the delegates, but some change parameter modes. This one hands back the
		/// version as a string instead of filling a byte array.
		/// </summary>
		protected abstract PIVAPIReturnCode OnPIVMiddlewareVersion(out string middlewareVersion);
		/// <summary>
		/// hCardHandle is out here but ref in the delegate, so an implementation must assign it on
		/// every path before returning.
		/// </summary>
		protected abstract PIVAPIReturnCode OnPIVConnect(bool sharedConnection, byte[] pConnectionDescription, ref uint pCDLength, out uint hCardHandle);
		/// <summary>
		/// Disconnect and logout take the handle by ref, which lets an implementation change the
		/// caller's handle variable.
		/// </summary>
		protected abstract PIVAPIReturnCode OnPIVDisconnect(ref uint hCardHandle);
		/// <summary>
		/// ref byte[] allows the implementation to replace the caller's properties array, not just
		/// fill it.
		/// </summary>
		protected abstract PIVAPIReturnCode OnPIVSelectCardApplication(uint hCardHandle, byte[] pApplicationAID, uint aidLength, ref byte[] pApplicationProperties, ref uint pAPLength);
		protected abstract PIVAPIReturnCode OnPIVEstablishSecureMessaging(uint hCardHandle);
		protected abstract PIVAPIReturnCode OnPIVLogIntoCardApplication(uint hCardHandle, byte[] pAuthenticators, uint authLength);
		/// <summary>
		/// pData is a plain array here, so results reach the caller only by filling the array that
		/// was passed in.
		/// </summary>
		protected abstract PIVAPIReturnCode OnPIVGetData(uint hCardHandle, byte[] pOID, uint oidLength, byte[] pData, ref uint pDataLength);
		protected abstract PIVAPIReturnCode OnPIVLogoutOfCardApplication(ref uint hCardHandle);
		/// <summary>
		/// As with select, ref byte[] lets the implementation substitute a different output array
		/// for the caller's.
		/// </summary>
		protected abstract PIVAPIReturnCode OnPIVCrypt(uint hCardHandle, AlgoId algID, PIVKeyType keyReference, byte[] pAlgInput, uint inputLength, ref byte[] pAlgOutput, ref uint pOutputLength);
		protected abstract PIVAPIReturnCode OnPIVPutData(uint hCardHandle, byte[] pOID, uint oidLength, byte[] pData, uint dataLength);
		protected abstract PIVAPIReturnCode OnPIVGenerateKeyPair(uint hCardHandle, PIVKeyType keyReference, AlgoId algoID, ref byte[] pPublicKey, ref uint pKeyLength);
		#endregion
	}
}
