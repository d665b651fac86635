/*
 * Stands in for the real authentication client with canned results keyed on the login name, so
 * that success, expiry and failure paths can run without a server. The logins paid, trial,
 * expired, expiring and fail each give a fixed outcome. Any other name gets a random outcome from
 * the shared Random, and random successes also get randomly chosen scopes. Login and refresh both
 * block the calling thread for one second, never set a refresh token, and ignore the password,
 * hardware id, machine name and refresh token passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Threading;

namespace Obnotix.Account
{
    public class SubscriptionAuthenticationClientSimulation : ISubscriptionAuthenticationClient
    {
        /// <summary>
        /// One instance serves every call, so tokens, outcomes and scopes all come from one
        /// sequence per client.
        /// </summary>
        private Random _randomizer;

        public SubscriptionAuthenticationClientSimulation()
        {
            _randomizer = new Random();
        }

        // NODE: AttemptLogin
        public AuthenticationDetails AttemptLogin(string userLogin, string hardwareId, string machineName, System.Security.SecureString securePassword)
        {
            // Blocks the caller for one second on every call, including calls that then throw.
            Thread.Sleep(1000);

            if (userLogin == "paid")
            {
                // Tokens are "token" plus a number from 10000 to 99998, because Next excludes its
                // upper bound, for example token42817.
                return new AuthenticationDetails
                {
                    UserLogin = userLogin,
                    AuthenticationExpiry = TimeSpan.FromMinutes(10.0),
                    AuthenticationToken = "token" + _randomizer.Next(10000, 99999),
                    AuthorisedScopes = new List<String> {"basic", "paid"}
                };
            }
            else if (userLogin == "trial")
            {
                return new AuthenticationDetails
                {
                    UserLogin = userLogin,
                    AuthenticationExpiry = TimeSpan.FromMinutes(10.0),
                    AuthenticationToken = "token" + _randomizer.Next(10000, 99999),
                    AuthorisedScopes = new List<String> {"basic"}
                };
            }
            else if (userLogin == "expired")
            {
                throw new SubscriptionAuthenticationExpiredException("Authentication has expired");
            }
            else if (userLogin == "expiring")
            {
                // Logs in with only 30 seconds left; refresh treats this login as expired, so the
                // session ends at its first refresh.
                return new AuthenticationDetails
                {
                    UserLogin = userLogin,
                    AuthenticationExpiry = TimeSpan.FromSeconds(30.0),
                    AuthenticationToken = "token" + _randomizer.Next(10000, 99999),
                    AuthorisedScopes = new List<String> {"basic","paid"}
                };
            }
            else if (userLogin == "fail")
            {
                throw new SubscriptionAuthenticationFailedException("Username or password is invalid", SubscriptionAuthenticationFailureType.FailedLogin);
            }
            else
            {
                // Next(0, 10) gives 0 to 9, so the values 5 to 9 succeed, a one-in-two chance. On
                // a miss, a second draw of 6 to 9 gives expired, so 0.5 × 0.4 = 20% of logins
                // expire and the other 30% fail.
                if (_randomizer.Next(0, 10) > 4)
                {
                    // Random successes expire after ten seconds.
                    return new AuthenticationDetails
                    {
                        UserLogin = userLogin,
                        AuthenticationExpiry = TimeSpan.FromSeconds(10.0),
                        AuthenticationToken = "token" + _randomizer.Next(10000, 99999),
                        AuthorisedScopes = this.generateRandomFeatureScopes()
                    };
                }
                else if (_randomizer.Next(0, 10) > 5)
                {
                    throw new SubscriptionAuthenticationExpiredException("Authentication has expired");
                }
                else
                {
                    throw new SubscriptionAuthenticationFailedException("Username or password is invalid", SubscriptionAuthenticationFailureType.FailedLogin);
                }
            }
        }

        /// <summary>
        /// Maps the fixed test logins to display names. Any other login is title-cased and repeated
        /// around Mc, so bob gives BobMcBob.
        /// </summary>
        private string getFakeName(string userLogin)
        {
            if (userLogin == "paid")
            {
                return "Paid McUser";
            }
            else if (userLogin == "trial")
            {
                return "Trial O'Userly";
            }
            else if (userLogin == "expiring")
            {
                return "Expiring Von Soon";
            }
            else if (userLogin == "expired")
            {
                return "Al Reddy-Expired";
            }
            else
            {
                // A fixed en-US culture with user overrides off keeps the casing independent of
                // machine settings. ToTitleCase leaves all-capital words unchanged, so BOB gives
                // BOBMcBOB.
                TextInfo myTI = new CultureInfo("en-US", false).TextInfo;

                return myTI.ToTitleCase(userLogin) + "Mc" + myTI.ToTitleCase(userLogin);
            }
        }

        // NODE: RefreshAuthentication
        public AuthenticationDetails RefreshAuthentication(string userLogin, string hardwareId, string machineName, string refreshToken)
        {
            // Refresh repeats the login outcomes for paid, trial, expired and fail, but expiring
            // now throws, and random logins succeed more often.
            Thread.Sleep(1000);

            if (userLogin == "paid")
            {
                return new AuthenticationDetails
                {
                    UserLogin = userLogin,
                    AuthenticationExpiry = TimeSpan.FromMinutes(10.0),
                    AuthenticationToken = "token" + _randomizer.Next(10000,99999),
                    AuthorisedScopes = new List<String> { "basic", "paid" }
                };
            }
            else if (userLogin == "trial")
            {
                return new AuthenticationDetails
                {
                    UserLogin = userLogin,
                    AuthenticationExpiry = TimeSpan.FromMinutes(10.0),
                    AuthenticationToken = "token" + _randomizer.Next(10000, 99999),
                    AuthorisedScopes = new List<String> { "basic" }
                };
            }
            else if (userLogin == "expired")
            {
                throw new SubscriptionAuthenticationExpiredException("Authentication has expired");
            }
            else if (userLogin == "expiring")
            {
                throw new SubscriptionAuthenticationExpiredException("Authentication has expired");
            }
            else if (userLogin == "fail")
            {
                throw new SubscriptionAuthenticationFailedException("Username or password is invalid", SubscriptionAuthenticationFailureType.FailedLogin);
            }
            else
            {
                // Values 4 to 9 succeed, a 60% chance. Of the remaining 40%, a second draw of 6 to
                // 9 gives expired, 16% overall, and the other 24% fail.
                if (_randomizer.Next(0, 10) > 3)
                {
                    return new AuthenticationDetails
                    {
                        UserLogin = userLogin,
                        AuthenticationExpiry = TimeSpan.FromSeconds(10.0),
                        AuthenticationToken = "token" + _randomizer.Next(10000, 99999),
                        AuthorisedScopes = this.generateRandomFeatureScopes()
                    };
                }
                else if (_randomizer.Next(0, 10) > 5)
                {
                    throw new SubscriptionAuthenticationExpiredException("Authentication has expired");
                }
                else
                {
                    throw new SubscriptionAuthenticationFailedException("Username or password is invalid", SubscriptionAuthenticationFailureType.FailedLogin);
                }
            }
        }

        private List<String> generateRandomFeatureScopes()
        {
            // Values 0 to 2 give basic only, 30% of the time; the other 70% also get paid.
            if (_randomizer.Next(0, 10) < 3)
            {
                return new List<String>() { "basic" };
            }
            else
            {
                return new List<String>() { "basic", "paid" };
            }
        }

        // NODE: Logout
        public void Logout(string userLogin, string hardwareId, string machineName, string authenticationToken)
        {
            // No need anymore since we use a refresh token instanced of a session token.
        }


        public string ForgotPasswordUrl
        {
            get
            {
                // Returns fixed text rather than a URL.
                return "Simulation Only - No URL Provided";
            }
        }
    }
}
