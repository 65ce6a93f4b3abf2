using System;

namespace ValdaNex
{
    /// <summary>
    /// Base of every error the cloud library raises, so callers can catch them all at once.
    /// </summary>
    public class CloudException : Exception
    {
        public CloudException(string message) : base(message)
        {
        }

        public CloudException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
