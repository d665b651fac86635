/*
 * Fetches the signed-in user's subscription details from a remote account service over HTTP. The
 * client asks the injected authentication manager whether a user is authenticated and for its
 * token. It sends that token as a query parameter and maps the JSON reply into
 * SubscriptionAccountDetails. Failures surface as SubscriptionAccountException with a failure
 * type.
 */
namespace Obnotix.Account {

    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Web;
    using Newtonsoft.Json;

    public class SubscriptionAccountClient : ISubscriptionAccountClient {

        private readonly ISubscriptionAuthenticationManager _subscriptionAuthenticationManager;

        /// <summary>
        /// Prefixed verbatim to the request path, so a trailing slash here gives a double slash in
        /// the URL.
        /// </summary>
        private string _baseUrl;

        
        public SubscriptionAccountClient(ISubscriptionAuthenticationManager subscriptionAuthenticationManager, string baseUrl) {

            _subscriptionAuthenticationManager = subscriptionAuthenticationManager;
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// Blocks the calling thread until the reply is read. Returns null instead of throwing when
        /// no user is authenticated or no authentication details exist.
        /// </summary>
        public SubscriptionAccountDetails GetAccountDetails() {

            if(_subscriptionAuthenticationManager.CurrentStatus != LocalAccountStatus.Authenticated) {
                return null;
            }

            if(_subscriptionAuthenticationManager.AuthenticationDetails == null) {
                return null;
            }

            var authenticationToken = _subscriptionAuthenticationManager.AuthenticationDetails.AuthenticationToken;
            var httpClient = new HttpClient();
            // An empty parsed query collection is used so its ToString URL-encodes the token,
            // giving "access_token=" followed by the encoded token.
            var queryParams = HttpUtility.ParseQueryString(string.Empty);
            queryParams["access_token"] = authenticationToken;
            var url = string.Format("{0}/api/v1/user/details?{1}", _baseUrl, queryParams);
            try {                
                var result = httpClient.GetAsync(url).Result;
                if(result.StatusCode == System.Net.HttpStatusCode.OK) {
                    dynamic json = JsonConvert.DeserializeObject(result.Content.ReadAsStringAsync().Result);
                    string displayName = json.display_name;
                    DateTime expiry = json.subscription_expiry;
                    var featureDynamic = json.features;
                    // The features object is turned back into JSON text and read as a
                    // string-to-string map. A failure here is caught below and reported as
                    // AccountServiceUnreachable.
                    Dictionary<string, string> dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(featureDynamic.ToString());
                    return new SubscriptionAccountDetails() {
                        DisplayName = displayName,
                        ExpiresAt = expiry,
                        AccountFeatures = dictionary 
                    };
                }

                // Any status other than 200, including other 2xx codes, counts as an unexpected
                // response.
                throw new SubscriptionAccountException("Could not retrieve account information", SubscriptionAccountFailureType.AccountServiceUnexpectedResponse);
            } catch(SubscriptionAccountException) {
                // Rethrown unchanged so the non-200 case above keeps its failure type instead of
                // being rewrapped below.
                throw;
            } catch(Exception ex) {
                // Network errors, JSON parse errors and missing or mistyped fields all end up
                // here.
                throw new SubscriptionAccountException("Could not retrieve account information", SubscriptionAccountFailureType.AccountServiceUnreachable, ex);
            }
        }
    }
}
