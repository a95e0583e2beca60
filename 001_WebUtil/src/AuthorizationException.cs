/*
 * Exception that Authorization throws when binding, accepting or parsing the sign-in redirect
 * fails. It either wraps the socket or argument exception that caused it, or carries the
 * redirect's error tag as its message.
 */
using System;

namespace WebUtil
{
    [Serializable]
    public class AuthorizationException : Exception
    {
        public AuthorizationException()
        {
        }

        public AuthorizationException(string message) : base(message)
        {
        }

        public AuthorizationException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Keeps an empty message, so the detail is read from InnerException.
        /// </summary>
        public AuthorizationException(Exception inner) : base(string.Empty, inner)
        {
        }

        protected AuthorizationException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
