// Stand-in for Google.GData.Client (not served): only the exception that R3Avalanche throws.
using System;

namespace Google.GData.Client
{
    /// <summary>
    /// Thrown when credentials are refused.
    /// </summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
