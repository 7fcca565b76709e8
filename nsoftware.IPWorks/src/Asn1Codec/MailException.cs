/*
 * Carries an integer error code alongside a failure message and maps any exception onto that
 * scheme. Every constructor chains down to the (Exception, int, String) form. The code comes from
 * the caller, from Success when only a message is given, or from ResolveErrorCode when another
 * exception is wrapped. The static helpers read a code or readable text from any exception, using
 * the virtual ErrorCode and GetDescription when it is a MailException.
 */
using System;
using System.Net.Sockets;

using Support;

namespace Asn1Codec
{
    class MailException : Exception
    {
        public const int Unspecified = -1;
        public const int Success = 0;
        public const int InvalidInput = 699;
        public const int SystemFailure = 700;

        private int errorCode;
       
        /// <summary>
        /// For a TypeInitializationException the cause sits in the inner exception, so the inner
        /// message is appended after a CRLF.
        /// </summary>
        public static String GetMessageText(Exception e)
        {
           if(e is TypeInitializationException)
           {
                return e.Message + "\r\n" + e.InnerException.Message;
           }
           return e.Message;
        }

        /// <summary>
        /// Unlike String.Trim, only space, tab, CR and LF are stripped, and only when trim is true;
        /// for example " \r\nFailed\t" gives "Failed", and an all-whitespace message gives "".
        /// </summary>
        public static string GetTrimmedMessage(Exception e, bool trim)
        {
            string msg = GetMessageText(e);

            if((msg != null) && trim)
            {
                int start = 0;
                int end = msg.Length - 1;

                while((start <= end) && (msg[start] == ' ' || msg[start] == '\t' || msg[start] == '\r' || msg[start] == '\n'))
                {
                   start++;
                }
                while((start <= end) && (msg[end] == ' ' || msg[end] == '\t' || msg[end] == '\r' || msg[end] == '\n'))
                {
                   end--;
                }
                if(start > end)
                {
                   msg = "";
                }
                else
                {
                   msg = CodecUtilities.SubstringRange(msg, start, end + 1);
                }
            }
            return msg;
        }

        public static int GetErrorCode(Exception e)
        {
            return ResolveErrorCode(e);
        }

        /// <summary>
        /// A SocketException yields its SocketErrorCode enum value as an int, and any other
        /// non-MailException falls back to SystemFailure (700).
        /// </summary>
        private static int ResolveErrorCode(Exception e)
        {
            if(e is MailException)
            {
                return (e as MailException).ErrorCode();
            }
            if(e is System.Net.Sockets.SocketException)
            {
                return (int)(e as SocketException).SocketErrorCode;
            }
            return SystemFailure;
        }

        private static string DescribeException(Exception e)
        {
            if(e is MailException)
            {
                return (e as MailException).GetDescription();
            }
            return ("System error: "  + GetMessageText(e));
        }

        public MailException(Exception e, int code, String s) :
                           base(s, e)
        {
            errorCode = code;
        }

        public MailException(int code, String s) :
                           this(null, code, s)
        {
        }

        public MailException(String s) :
                           this(Success, s)
        {
        }

        public MailException(Exception e, String s) :
                           this(e, ResolveErrorCode(e), s)
        {
        }

        /// <summary>
        /// The message is the wrapped exception's description, or "System error: " plus its text
        /// for other exception types, and the code comes from ResolveErrorCode through the chained
        /// constructor.
        /// </summary>
        public MailException(Exception e) :
                           this(e, DescribeException(e))
        {
        }

        public virtual int ErrorCode()
        {
            return errorCode;
        }

        public virtual String GetDescription()
        {
            return this.Message;
        }
    }
}
