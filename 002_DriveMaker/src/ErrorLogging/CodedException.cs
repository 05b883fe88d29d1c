/*
 * Exception that carries an integer error code alongside its message, or wraps another exception's
 * message and instance.
 */
using System;


namespace ErrorLogging
{
    public class CodedException : System.Exception
    {
        public int ErrorCode;
        public CodedException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public CodedException(Exception exception) : base(exception.Message, exception)
        {

        }
    }
}
