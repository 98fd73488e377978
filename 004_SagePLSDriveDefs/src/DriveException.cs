/*
 * Defines the exception raised by the drive code and turns its different sources into one string
 * error code. Constructors take a message with an optional explicit code, an inner exception,
 * serialized data, a WebException whose transport status and HTTP response code are copied, or a
 * WebFaultException whose HTTP status is copied. ErrorCode then picks, in order, the explicit
 * code, a non-success transport status, or the HTTP status, each as a number in text.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel.Web;

namespace Sage.PL.SDrive.Defs
{
    /// <summary>
    /// Drive exception 
    /// </summary>
    public class DriveException : Exception
    {
        private string errorCode;
        /// <summary>
        /// status from web exception
        /// </summary>
        public WebExceptionStatus Status { get; private set; }
        /// <summary>
        /// status code from http web response
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }
        /// <summary>
        /// resolved error code  
        /// </summary>
        public string ErrorCode
        {
            get
            {
                // An explicit code passed to a constructor overrides both statuses, but the empty
                // string set by the parameterless constructor does not.
                if (!string.IsNullOrEmpty(errorCode))
                {
                    return errorCode;
                }
                else if (Status != WebExceptionStatus.Success)
                {
                    // Status defaults to Success (0), so only the WebException constructor leads
                    // here; a 404 reported as ProtocolError yields "7", not "404".
                    return ((int)Status).ToString();
                }
                else if (StatusCode == HttpStatusCode.Continue)
                {
                    return "";
                }
                else
                {
                    return ((int)StatusCode).ToString();
                }
            }
        }
        public DriveException()
        {
            errorCode = string.Empty;
        }

        public DriveException(string message, string errorCode = "") : base(message)
        {
            this.errorCode = errorCode;
        }

        public DriveException(string message, Exception innerException) : base(message, innerException) { }

        public DriveException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// Constructor initialize from WebException
        /// </summary>
        /// <param name="innerException"></param>
        public DriveException(WebException innerException) : base(innerException.Message, innerException)
        {
            try
            {
                if (innerException != null)
                {
                    Status = innerException.Status;
                    if (innerException.Response is HttpWebResponse httpWebResponse)
                    {
                        StatusCode = httpWebResponse.StatusCode;
                    }
                }
            }
            catch
            {
                // ignore
            }
        }
        /// <summary>
        /// Constructor initialize from WebFaultException
        /// </summary>
        /// <param name="innerException"></param>
        public DriveException(WebFaultException innerException) : base(innerException.Message, innerException)
        {
            // Status stays Success here, so ErrorCode falls through to this HTTP status code.
            StatusCode = innerException.StatusCode;
        }
    }
}
