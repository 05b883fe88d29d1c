using System;
using System.Net;

namespace Vault.Server.Exceptions
{
    /// <summary>Exception class for storage errors.</summary>
    [Serializable]
    public class StorageException : ServerException
    {
        /// <summary>Constructs a new exception with the provided parameters.</summary>
        /// <param name="message">Description of the exception (optional).</param>
        /// <param name="innerException">Exception cause (optional).</param>
        public StorageException(string message = null, Exception innerException = null)
            : base(HttpStatusCode.InternalServerError, message, innerException)
        {
        }
    }

    /// <summary>Represents errors that occur for methods that 
    /// require "Content-Length" headers but don't exist.</summary>
    [Serializable]
    public class LengthRequiredException : ServerException
    {
        /// <summary>Constructs a new exception with the provided parameters.</summary>
        /// <param name="message">Description of exception (optional).</param>
        /// <param name="innerException">Exception cause (optional).</param>
        public LengthRequiredException(string message = null, Exception innerException = null)
            : base(HttpStatusCode.LengthRequired, message, innerException)//411
        {
        }
    }
}
