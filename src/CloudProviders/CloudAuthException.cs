/*
 * Error for cloud sign-in: raised when signing in fails or none exists.
 */
using System;

namespace CloudProviders
{
    public class CloudAuthException : Exception
    {
        public CloudAuthException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
