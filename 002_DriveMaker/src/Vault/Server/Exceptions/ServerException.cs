/*
 * Exceptions that carry the HTTP status the local server replies with; HandlerBase throws
 * NotFoundException when a folder along a request path is missing.
 */
using System;
using System.Net;

namespace Vault.Server.Exceptions
{
    /// <summary>An error the local server answers with StatusCode.</summary>
    [Serializable]
    public class ServerException : Exception
    {
        /// <summary>
        /// Set only in the constructor, so the status cannot change after the exception is created.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        public ServerException(HttpStatusCode statusCode, string message = null, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
        }
    }

    /// <summary>The requested path does not exist (404).</summary>
    [Serializable]
    public class NotFoundException : ServerException
    {
        public NotFoundException(string message = null, Exception innerException = null)
            : base(HttpStatusCode.NotFound, message, innerException)
        {
        }
    }
}
