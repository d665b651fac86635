/*
 * Logs a user in and renews their session against an OAuth-style token endpoint at the configured
 * base URL, turning each response into an AuthenticationDetails or a typed exception. AttemptLogin
 * sends a password grant and RefreshAuthentication sends a refresh_token grant. Both are form
 * posts to the same /oauth/access_token path and carry the client id and secret given to the
 * constructor. The refresh token in one response is the one the caller passes to the next refresh.
 * Both methods block on the HTTP call and report problems by throwing:
 * SubscriptionAuthenticationFailedException with a failure type, or
 * SubscriptionAuthenticationExpiredException when the server grants no time. Logout does nothing,
 * and ForgotPasswordUrl is built from the base URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;

namespace Obnotix.Account
{
    public class SubscriptionAuthenticationClient : ISubscriptionAuthenticationClient
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// The client id and secret go in the form body of every token request, for login and
        /// refresh alike.
        /// </summary>
        private readonly string _clientId;
        private readonly string _clientSecret;
        /// <summary>
        /// Paths are appended as they are, so a base of X yields X/oauth/access_token and
        /// X/password/email; a base ending in a slash gives a doubled slash.
        /// </summary>
        private readonly string _baseUrl;

        public SubscriptionAuthenticationClient(string baseUrl, string clientId, string clientSecret)
        {
            _baseUrl = baseUrl;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        // NODE: AttemptLogin
        // To keep this simple, it will throw an exception if there is a problem
        public AuthenticationDetails AttemptLogin(string userLogin, string hardwareId, string machineName, System.Security.SecureString securePassword)
        {
            HttpClient client = new HttpClient();

            // The SecureString is turned into a plain string because the form content needs the
            // password as text.
            string password = R3.Avalanche.Utils.Utilities.ToStringUnsecure(securePassword);

            // The form fields follow the OAuth password grant, and hardware_id and machine_name
            // are sent alongside the credentials.
            var loginCredentialsRequestContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("username", userLogin),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("hardware_id", hardwareId),
                new KeyValuePair<string, string>("machine_name", machineName),
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("client_id", _clientId),
                new KeyValuePair<string, string>("client_secret", _clientSecret)
            });

            try
            {
                // Blocking on .Result turns a network or task failure into an AggregateException.
                // This method has no clause for that type, so it reaches the final catch and is
                // reported as UnknownFailure rather than AuthenticationServerUnreachable.
                var responseMessage = client.PostAsync(_baseUrl + "/oauth/access_token", loginCredentialsRequestContent).Result;

                // Only a 200 counts as success. Any other status, including a rejected password,
                // becomes AuthenticationServerUnexpectedResponse without the body being read.
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // example success response:
                    // ---------------------------------------------
                    // {
                    //   "token_type": "Bearer",
                    //   "expires_in": 3600,
                    //   "access_token": "xxxxxxx",
                    //   "refresh_token": "yyyyyyy"
                    // }

                    dynamic okResult = JsonConvert.DeserializeObject(responseMessage.Content.ReadAsStringAsync().Result);

                    var authToken = (string)okResult.access_token;

                    // expires_in is in seconds, so 3600 becomes a one-hour TimeSpan. If the field
                    // is missing or cannot convert to int, the cast throws and the final catch
                    // reports UnknownFailure.
                    var authExpiry = TimeSpan.FromSeconds((int) okResult.expires_in);

                    var refreshToken = (string)okResult.refresh_token;

                    // A grant of zero or fewer seconds, such as an expires_in of 0, is reported as
                    // an expired subscription even though the status was 200.
                    if (authExpiry <= TimeSpan.Zero)
                    {
                        throw new SubscriptionAuthenticationExpiredException("Your subscription has expired");
                    }

                    // AuthorisedScopes is not filled in here, so callers of the real client see
                    // null scopes.
                    return new AuthenticationDetails
                    {
                        UserLogin = userLogin,
                        AuthenticationToken = authToken,
                        AuthenticationExpiry = authExpiry,
                        RefreshToken = refreshToken
                    };
                }
                else
                {
                    // unknown response code
                    throw new SubscriptionAuthenticationFailedException("Authentication failed", SubscriptionAuthenticationFailureType.AuthenticationServerUnexpectedResponse);
                }
            }
            catch (SubscriptionAuthenticationFailedException)
            {
                // Rethrown as it is, so the failure type chosen inside the try is not replaced by
                // UnknownFailure in the catch-all below.
                throw;
            }
            catch (SubscriptionAuthenticationExpiredException)
            {
                // Keeps the expired case distinct for callers; without this clause the catch-all
                // would wrap it as a failure.
                throw;
            }
            catch (IOException ex)
            {
                // probably because the auth system is down or not present
                throw new SubscriptionAuthenticationFailedException("Authentication failed", SubscriptionAuthenticationFailureType.AuthenticationServerUnreachable, ex);
            }
            catch (Exception ex)
            {
                // Any other exception, such as a JSON parse error or the AggregateException from
                // .Result, is wrapped with UnknownFailure and kept as the inner exception.
                throw new SubscriptionAuthenticationFailedException("Authentication failed", SubscriptionAuthenticationFailureType.UnknownFailure, ex);
            }
        }

        // NODE: RefreshAuthentication
        // To keep this simple, it will throw an exception if there is a problem
        public AuthenticationDetails RefreshAuthentication(string userLogin, string hardwareId, string machineName, string refreshToken)
        {
            HttpClient client = new HttpClient();
            
            // Same endpoint as login but with the refresh_token grant. No username or password is
            // sent, so userLogin is used only to fill in the returned details.
            var refreshCredentialsRequestContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("refresh_token", refreshToken),
                new KeyValuePair<string, string>("hardware_id", hardwareId),
                new KeyValuePair<string, string>("machine_name", machineName),
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("client_id", _clientId),
                new KeyValuePair<string, string>("client_secret", _clientSecret)
            });

            try
            {
                var responseMessage = client.PostAsync(_baseUrl + "/oauth/access_token", refreshCredentialsRequestContent).Result;

                // {
                //   "token_type": "Bearer",
                //   "expires_in": 900,
                //   "access_token": "aaaaaaaa",
                //   "refresh_token": "bbbbbbbbb"
                // }
                dynamic okResult = JsonConvert.DeserializeObject(responseMessage.Content.ReadAsStringAsync().Result);


                // The body is parsed before this check so that the 400 branch can read
                // error_description. A body that is not JSON throws during parsing and ends as
                // UnknownFailure, whatever the status.
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var authToken = (string)okResult.access_token;

                    var authExpiry = TimeSpan.FromSeconds((int)okResult.expires_in);

                    // The returned details carry this new refresh token, not the one passed in.
                    var newRefreshToken = (string)okResult.refresh_token;

                    if (authExpiry <= TimeSpan.Zero)
                    {
                        throw new SubscriptionAuthenticationExpiredException("Your subscription has expired");
                    }

                    return new AuthenticationDetails
                    {
                        UserLogin = userLogin,
                        AuthenticationToken = authToken,
                        AuthenticationExpiry = authExpiry,
                        RefreshToken = newRefreshToken
                    };
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    // {
                    //    "error": "invalid_request",
                    //    "error_description": "The refresh token is invalid"
                    // }

                    if ((string) okResult.error_description == "The refresh token is invalid")
                    {
                        // Only this exact error_description maps to InvalidRefreshToken; any other
                        // 400 falls through to the general UnknownFailure below.
                        throw new SubscriptionAuthenticationFailedException(SubscriptionAuthenticationFailureType.InvalidRefreshToken);
                    }
                }

                // general failure for all other responses
                throw new SubscriptionAuthenticationFailedException(SubscriptionAuthenticationFailureType.UnknownFailure);
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // Reached only when the request throws HttpRequestException directly. Failures
                // raised while waiting on .Result arrive wrapped and are handled by the next
                // clause.
                throw new SubscriptionAuthenticationFailedException(SubscriptionAuthenticationFailureType.AuthenticationServerUnreachable);
            }
            catch (AggregateException ex)
            {
                // A connection failure seen through .Result is wrapped in an AggregateException,
                // so its inner exceptions are searched. Any HttpRequestException among them is
                // reported as the server being unreachable.
                if (ex.InnerExceptions.Any(x => x is HttpRequestException))
                {
                    throw new SubscriptionAuthenticationFailedException(SubscriptionAuthenticationFailureType.AuthenticationServerUnreachable);
                }
                else
                {
                    // Other wrapped failures keep the AggregateException as the inner exception.
                    throw new SubscriptionAuthenticationFailedException("Authentication failed", SubscriptionAuthenticationFailureType.UnknownFailure, ex);
                }
            }
            catch (SubscriptionAuthenticationFailedException)
            {
                // These rethrows stop failures raised inside the try from being rewrapped by the
                // catch-all. The AggregateException clause above does not take them, because
                // neither type derives from it.
                throw;
            }
            catch (SubscriptionAuthenticationExpiredException)
            {
                throw;
            }
            catch (IOException ex)
            {
                // probably because the auth system is down or not present
                throw new SubscriptionAuthenticationFailedException("Authentication failed", SubscriptionAuthenticationFailureType.AuthenticationServerUnreachable, ex);
            }
            catch (Exception ex)
            {
                throw new SubscriptionAuthenticationFailedException("Authentication failed", SubscriptionAuthenticationFailureType.UnknownFailure, ex);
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
                // Built from the same base URL as the token endpoint.
                return _baseUrl + "/password/email";
            }
        }
    }
}
