/*
 * Exception for server errors that carries an optional error code. The shorter constructors chain
 * to the full one, passing null for the code and the inner exception as needed.
 */
using System;

namespace VALRAVIA.RIS.Sdk.ErrorHandling
{
    public class RaceInformationServerException : Exception
    {
        public RaceInformationServerException(string message, string code, Exception innerException) : base(message, innerException)
        {
            Code = code;
        }

        public RaceInformationServerException(string message, string code) : this(message, code, null)
        {
        }

        public RaceInformationServerException(string message) : this(message, null)
        {
        }

        public string Code { get; set; }
    }
}
