using System;

namespace ManagedProviders
{
    /// <summary>
    /// Token obtained via oauth authentication
    /// </summary>
    public class Token
    {
        /// <summary>
        /// Access token
        /// </summary>
        public string Access
        {
            // Checked by the entitlement logic; a null or empty value ends the attempt with an
            // error notice.
            get; set;
        }

        /// <summary>
        /// Refresh token
        /// </summary>
        public string Refresh
        {
            // Used to get a new access token once the current one expires.
            get; set;
        }

        /// <summary>
        /// Token creation time
        /// </summary>
        public DateTime CreationTime
        {
            // With ExpiresIn, gives the time this token stops being valid.
            get; set;
        }

        /// <summary>
        /// Token duration in seconds
        /// </summary>
        public int ExpiresIn
        {
            // Counted in seconds from CreationTime.
            get; set;
        }

        /// <summary>
        /// Token scope. Not used as yet.
        /// </summary>
        public string Scope
        {
            get; set;
        }

        /// <summary>
        /// Token type. Always bearer as yet.
        /// </summary>
        public string TokenType
        {
            get; set;
        }

        /// <summary>
        /// User account id
        /// </summary>
        public string TechsmithId
        {
            // Passed along with the token to the server.
            get; set;
        }

        /// <summary>
        /// Account is activated
        /// </summary>
        public bool IsActivated
        {
            // Shows whether the account has been activated.
            get; set;
        }
    }
}
