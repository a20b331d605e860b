// Replacement for the HSUtils library, which is not available: the return codes of its
// Utilities and the exception that carries them.
using System;

namespace HSUtils
{
    /// <summary>
    /// Represents the return codes of the HSUtils utilities.
    /// </summary>
    public enum CommonReturnCode : uint
    {
        [StringValue("Operation successful")]
        SUCCESS = 0x00,

        [StringValue("Library is already loaded")]
        DLL_LOADED = 0x01,

        [StringValue("Failed to free the library")]
        DLL_FREE_FAILED = 0x02,

        [StringValue("Function not found in the library")]
        DLL_FUNCTION_NOT_FOUND = 0x03
    }

    /// <summary>
    /// Exception carrying a <see cref="CommonReturnCode"/>.
    /// </summary>
    public class CommonException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public CommonException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="value">The return code, added to the message.</param>
        public CommonException(string message, CommonReturnCode value)
            : base(message + " Common Error: " + value.ToStringValue())
        {
        }
    }
}
