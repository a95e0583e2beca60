/*
 * Exception that Authorization throws when an accept, receive or send callback recorded a socket
 * error. It wraps that error, and callers find it nested inside the AggregateException passed to
 * SignInFailed.
 */
using System;

namespace WebUtil
{
    [Serializable]
    public class FatalException : Exception
    {
        public FatalException()
        {
        }

        public FatalException(string message) : base(message)
        {
        }

        public FatalException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The message is empty; the detail lives in InnerException.
        /// </summary>
        public FatalException(Exception innerException) : base(string.Empty, innerException)
        {
        }

        protected FatalException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
