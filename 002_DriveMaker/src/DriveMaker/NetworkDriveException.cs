/*
 * An exception that carries a numeric error code with its message; the wrapping constructor copies
 * the inner message and leaves ErrorCode zero.
 */
using System;

namespace DriveMaker
{
    public class NetworkDriveException : System.Exception
    {
        public int ErrorCode;
        public NetworkDriveException(int errorCode, String message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public NetworkDriveException(System.Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
