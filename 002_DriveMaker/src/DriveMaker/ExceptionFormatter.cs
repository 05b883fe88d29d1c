/*
 * Turns an exception into one line of log text. The line combines the thread's last Win32 error
 * code and its system message, the exception message, and the stack traces of the exception and of
 * its inner exception. Each stack trace goes through TextCipher.EncryptText, wrapped in
 * DetailsPrefix and a closing tilde, and the raw trace is used if that call throws. Every step is
 * guarded, so a failure gives a shorter fallback text instead of an exception.
 */
using System;
using System.Runtime.InteropServices;
using Win32ErrorHelper = ErrorLogging.NativeErrors;

namespace DriveMaker
{
    public class ExceptionFormatter
    {
        /// <summary>
        /// Marks where TextCipher output starts, and a trailing '~' marks where it ends; a raw
        /// fallback trace has neither marker.
        /// </summary>
        public const String DetailsPrefix = "Details: ~";
        public String BuildLogText(ref System.Exception exception)
        {
            String logText = "";
            try
            {
                String stackDetails = "";
                if (exception.StackTrace != null)
                {
                    try
                    {
                        stackDetails = DetailsPrefix + TextCipher.EncryptText(exception.StackTrace) + "~";
                    }
                    catch
                    {
                        stackDetails = exception.StackTrace;
                    }
                }
                String innerDetails = "";
                if (exception.InnerException != null && exception.InnerException.StackTrace != null)
                {
                    try
                    {
                        innerDetails = DetailsPrefix + TextCipher.EncryptText(exception.InnerException.StackTrace) + "~";
                    }
                    catch
                    {
                        innerDetails = exception.InnerException.StackTrace;
                    }
                }
                int win32Error = -1234;
                try
                {
                    // Reads the error saved by the most recent P/Invoke on this thread that was
                    // declared with SetLastError, such as the WNet calls in NetworkDrive. That
                    // error may be unrelated to the exception, and -1234 remains only if this read
                    // throws.
                    win32Error = Marshal.GetLastWin32Error();
                }
                catch
                {
                }
                String message = "";
                if (exception.Message != null)
                {
                    message = exception.Message;
                }
                String errorText = "";
                try
                {
                    errorText = Win32ErrorHelper.GetErrorMessage(win32Error);
                }
                catch
                {
                }
                try
                {
                    // Zero selects the 'Code:' form with no Win32 text. For example, error 53 with
                    // message M gives 'Windows Error: 53, <system text> M <inner> <stack>'.
                    if (win32Error != 0)
                    {
                        logText = "Windows Error: " + win32Error.ToString() + ", " + errorText + " " + message + " " + innerDetails + " " + stackDetails;
                    }
                    else
                    {
                        logText = "Code: " + message + " " + innerDetails + " " + stackDetails;
                    }
                }
                catch
                {
                    logText = "Cannot create exception log text";
                }
            }
            catch
            {
                // Reached only if the guarded block itself throws; it rebuilds a minimal text from
                // the error code and the message.
                int win32Error = -1234;
                try
                {
                    win32Error = Marshal.GetLastWin32Error();
                }
                catch
                {
                }
                String message = "";
                if (exception.Message != null)
                {
                    message = exception.Message;
                }
                try
                {
                    logText = "Code: " + win32Error.ToString() + ", " + message;
                }
                catch
                {
                    logText = "Cannot create exception log text (2)";
                }
            }

            return (logText);
        }   // End of BuildLogText
    }
}
