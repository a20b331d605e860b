using System;

using HSUtils;
using HSASN1DERUtils;			// for For ASN.1 DER utilities
using NLog;

using System.Security.Cryptography;		// for PIV key related things
using System.Security.Cryptography.X509Certificates;	// for X.509 Certificate instantiation

using static QuaveNia.PIVAPI;



namespace QuaveNia
{
	/// <summary>
	/// PIV API Exception Class
	/// </summary>
	/// <seealso cref="System.Exception" />
	public class PIVAPIException : Exception
	{
		/// <summary>
		/// The value
		/// </summary>
		protected PIVAPIReturnCode _value;

		/// <summary>
		/// The error message
		/// </summary>
		protected string _errorMessage;

		/// <summary>
		/// Initializes a new instance of the <see cref="PIVAPIException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public PIVAPIException(string message)
		{
			// `message` contains some debug information for the exception handler
			_errorMessage = message;
			// Without an explicit code, a message-only exception reports the generic PIV_EXCEPTION
			// code.
			_value = PIVAPIReturnCode.PIV_EXCEPTION;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PIVAPIException"/> class.
		/// </summary>
		/// <param name="value">The value.</param>
		public PIVAPIException(PIVAPIReturnCode value)
		{
			// No message, just the error code
			_errorMessage = string.Empty;
			_value = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PIVAPIException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="value">The value.</param>
		public PIVAPIException(string message, PIVAPIReturnCode value)
			: this(message)
		{
			_value = value;
		}

		/// <summary>
		/// Returns a String that represents the Exception.
		/// </summary>
		/// <returns>
		/// A String that represents the Exception.
		/// </returns>
		public override string Message
		{
			get
			{
				string message = string.Empty;
				PIVAPIReturnCode errorCode = _value;

				// The `errorCode` can either be the PIV API error return code, or a custom error code that is in the Win32 System Library space.
				if (!string.IsNullOrEmpty(_errorMessage))
				{
					// _errorMessage contains the text to describe the exception. 
					message = _errorMessage + ". ";
				}

				// A negative code such as -5 is folded to 5, so it gets the same description as
				// the positive value.
				if (errorCode < 0)
				{
					// Convert the value into its positive range equivalent.
					errorCode = (PIVAPIReturnCode) System.Math.Abs((int)errorCode);
				}

				// Codes at or above 0x50490000 are custom codes with no text; any code below that
				// gets its description from ToStringValue.
				if (errorCode < (PIVAPIReturnCode)0x50490000u)
				{
					// We have a valid return code which needs to be converted into its string format 
					message += "PIV API Exception Error Code: " + errorCode.ToString() + " (0x" + ((uint)errorCode).ToString("X8") + ") " + errorCode.ToStringValue() + ".";
				}
				else
				{
					// We have a custom Exception return code, but its not supported.
					message += "PIV API Exception Error Code: " + errorCode.ToString() + " (0x" + ((uint)errorCode).ToString("X8") + ") Unsupported error code, no description available.";
				}

				// Example: a message of "Read failed" with code 0x10 gives "Read failed. PIV API
				// Exception Error Code: <name> (0x00000010) <description>."
				return message;
			}	// END Message
		}

		/// <summary>
		/// Gets the PIV API return code.
		/// </summary>
		/// <value>
		/// The return code.
		/// </value>
		public PIVAPIReturnCode ReturnCode
		{
			get
			{
				// This always returns the original stored code; a negative value is never made
				// positive here, only inside Message.
				return _value;
			}
		}
	}		// END class PIVAPIException 

	
}	// END namespace QuaveNia
