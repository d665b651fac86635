/*
 * Keeps a user signed in to the subscription service and publishes the sign-in state. Start
 * restores the saved tokens and the machine identity, then a background task either asks for a
 * first login or refreshes the token. Login, Logout and refresh run on pool threads under one
 * lock; each sets the status and then passes its result to saveAndApplyAuthenticationDetails. That
 * method stores or clears the tokens, persists them, raises the details event and, while
 * Authenticated, arms a single-shot timer for the next refresh.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Threading.Tasks;
using System.Timers;

namespace Obnotix.Account
{
    public class SubscriptionAuthenticationManager : ISubscriptionAuthenticationManager
    {
        /// <summary>
        /// Default refresh floor; each instance copies it when constructed, so later changes affect
        /// only managers created afterwards.
        /// </summary>
        public static TimeSpan DEFAULT_MINIMUM_AUTHENTICATION_REFRESH_PERIOD = TimeSpan.FromMinutes(30);

        public event Action OnCurrentStatusChanged;
        public event Action<bool> OnAuthenticationDetailsChanged;

        #region Fields

        /// <summary>
        /// Guards Start only; Stop does not clear it, so the body of Start runs at most once per
        /// instance.
        /// </summary>
        private bool _isRunning = false;
        /// <summary>
        /// Guards the tokens, details and status. Client calls for login, logout and refresh are
        /// made while holding it, so they run one at a time. Monitor reentrancy lets locked code
        /// call setCurrentStatus.
        /// </summary>
        private readonly object _syncLock = new object();

        private TimeSpan _minimumAuthenticationRefreshInterval = DEFAULT_MINIMUM_AUTHENTICATION_REFRESH_PERIOD;
        /// <summary>
        /// Single-shot refresh timer, armed only while Authenticated; Stop sets it to null.
        /// </summary>
        private Timer _authenticationRefreshTimer = null;

        #region Services

        private readonly IMachineIdentityProvider _machineIdentityProvider;
        private readonly ISubscriptionAuthenticationClient _subscriptionAuthenticationClient;
        private readonly ISubscriptionLocalStorage _subscriptionLocalStorage;

        #endregion

        #region State

        private string _userLogin;
        private string _authenticationToken;
        private string _refreshToken;

        private string _hardwareId;
        private string _machineName;
        private LocalAccountStatus _currentStatus = LocalAccountStatus.Initialising;
        /// <summary>
        /// Start does not restore this, so it stays null until a login or refresh succeeds.
        /// </summary>
        private AuthenticationDetails _authenticationDetails = null;

        #endregion

        #endregion

        public SubscriptionAuthenticationManager(IMachineIdentityProvider machineIdentityProvider, ISubscriptionAuthenticationClient subscriptionAuthenticationClient, ISubscriptionLocalStorage subscriptionLocalStorage)
        {
            // AutoReset false gives one Elapsed per Start, so each refresh is scheduled only by a
            // successful save.
            _authenticationRefreshTimer = new Timer()
            {
                AutoReset = false,
                Interval = _minimumAuthenticationRefreshInterval.TotalMilliseconds,
                Enabled = false
            };
            _authenticationRefreshTimer.Elapsed += _authenticationRefreshTimer_Elapsed;

            _machineIdentityProvider = machineIdentityProvider;
            _subscriptionAuthenticationClient = subscriptionAuthenticationClient;
            _subscriptionLocalStorage = subscriptionLocalStorage;

            NetworkChange.NetworkAddressChanged += handleNetworkAvailabilityChanged;
        }

        private void handleNetworkAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            Task.Run(() => { reauthenticateIfStaleOrUnavailable(); });
        }

        private void reauthenticateIfStaleOrUnavailable()
        {
            lock (_syncLock)
            {
                // Only an unreachable server leads to this status. That path keeps the tokens but
                // does not rearm the timer, so a network change is what retries.
                if (_currentStatus == LocalAccountStatus.AuthenticationUnavailable)
                {
                    Task.Run(() => { refreshAuthentication(); });
                }
            }
        }

        #region Properties

        public TimeSpan MinimumAuthenticationRefreshInterval
        {
            get => _minimumAuthenticationRefreshInterval;
            set
            {
                _minimumAuthenticationRefreshInterval = value;
                // Applies to the timer at once and becomes the floor used in
                // saveAndApplyAuthenticationDetails.
                _authenticationRefreshTimer.Interval = _minimumAuthenticationRefreshInterval.TotalMilliseconds;
            }
        }

        private void _authenticationRefreshTimer_Elapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            refreshAuthentication();
        }

        public LocalAccountStatus CurrentStatus => _currentStatus;

        public AuthenticationDetails AuthenticationDetails
        {
            get
            {
                lock (_syncLock)
                {
                    return _authenticationDetails;
                }
            }
        }

        public string ForgotPasswordUrl { get => _subscriptionAuthenticationClient.ForgotPasswordUrl; }

        #endregion

        #region Lifecycle

        public void Start()
        {
            if (_isRunning) return;
            _isRunning = true;

            // Null means nothing was saved, so startup finds no refresh token and goes to
            // FirstLogin.
            var lastAuthentication = _subscriptionLocalStorage.LastKnownAuthentication;
            if (lastAuthentication != null)
            {
                _userLogin = lastAuthentication.UserLogin;
                _authenticationToken = lastAuthentication.AuthenticationToken;
                _refreshToken = lastAuthentication.RefreshToken;
            }

            _hardwareId = _machineIdentityProvider.GetMachineIdentity();
            _machineName = _machineIdentityProvider.GetMachineName();

            Task.Run(() => { performStartupAction(); });
        }

        public void Stop()
        {
            lock (_syncLock)
            {
                if (_authenticationRefreshTimer != null)
                {
                    _authenticationRefreshTimer.Stop();
                    _authenticationRefreshTimer.Dispose();
                    _authenticationRefreshTimer = null;
                }
            }
        }

        #endregion

        #region Actions

        public void Login(string userLogin, SecureString password)
        {
            // Set on the caller's thread so listeners learn of the attempt before the network
            // call.
            setCurrentStatus(LocalAccountStatus.AttemptingLogin);
            Task.Run(() => {
                lock (_syncLock)
                {
                    try
                    {
                        var authentication = _subscriptionAuthenticationClient.AttemptLogin(userLogin, _hardwareId, _machineName, password);
                        // Recorded only on success; a failed attempt keeps the previous login.
                        _userLogin = userLogin;

                        // Must come before the save, which arms the refresh timer only when the
                        // status is Authenticated.
                        setCurrentStatus(LocalAccountStatus.Authenticated);

                        saveAndApplyAuthenticationDetails(authentication);
                    }
                    catch (SubscriptionAuthenticationFailedException)
                    {
                        // Clears the details, tokens and storage, so the next Start finds no
                        // refresh token and asks for a first login.
                        setCurrentStatus(LocalAccountStatus.AuthenticationFailed);
                        saveAndApplyAuthenticationDetails(null);
                    }
                    catch (SubscriptionAuthenticationExpiredException)
                    {
                        setCurrentStatus(LocalAccountStatus.AuthenticationExpired);
                        saveAndApplyAuthenticationDetails(null);
                    }
                }
            });
        }

        public void Logout()
        {
            // There is nothing to end unless a login is known and details have been applied.
            if (_userLogin == null) return;
            if (_authenticationDetails == null) return;

            setCurrentStatus(LocalAccountStatus.AttemptingLogout);
            Task.Run(() => {
                lock (_syncLock)
                {
                    try
                    {
                        _subscriptionAuthenticationClient.Logout(_userLogin, _hardwareId, _machineName, _authenticationToken);
                        _userLogin = null;

                        setCurrentStatus(LocalAccountStatus.LoggedOut);
                        saveAndApplyAuthenticationDetails(null);
                    }
                    catch (Exception)
                    {
                        // Any exception attempting to logout won't be significant, as we are discarding the information anyway.
                        setCurrentStatus(LocalAccountStatus.LoggedOut);
                        saveAndApplyAuthenticationDetails(null);
                    }
                }
            });
        }

        public void ResetToFirstLogin()
        {
            lock (_syncLock)
            {
                // Status changes first so the save does not rearm the timer; unlike Login and
                // Logout, this runs synchronously.
                setCurrentStatus(LocalAccountStatus.FirstLogin);
                saveAndApplyAuthenticationDetails(null);
            }
        }

        #endregion

        #region Helpers

        public bool ShouldShowLoginUI()
        {
            lock (_syncLock)
            {
                // False only for AttemptingRefreshAuthentication, Authenticated and
                // AttemptingLogout; Initialising and AuthenticationUnavailable also show the login
                // UI.
                return
                    _currentStatus == LocalAccountStatus.Initialising ||
                    _currentStatus == LocalAccountStatus.FirstLogin ||
                    _currentStatus == LocalAccountStatus.AttemptingLogin ||
                    _currentStatus == LocalAccountStatus.AuthenticationExpired ||
                    _currentStatus == LocalAccountStatus.AuthenticationFailed || 
                    _currentStatus == LocalAccountStatus.AuthenticationUnavailable ||
                    _currentStatus == LocalAccountStatus.LoggedOut;
            }
        }

        private void performStartupAction()
        {
            lock (_syncLock)
            {
                if (_refreshToken == null)
                {
                    setCurrentStatus(LocalAccountStatus.FirstLogin);
                    return;
                }

                // Queued rather than called directly, so this method releases the lock before the
                // network call.
                Task.Run(() => { refreshAuthentication(); });
            }
        }

        private void refreshAuthentication()
        {
            lock (_syncLock)
            {
                // Returns with the status unchanged once a failure has cleared the tokens.
                if (_refreshToken == null)
                {
                    return;
                }

                try
                {
                    // Whatever tokens the response carries replace the stored ones in
                    // saveAndApplyAuthenticationDetails, including a null refresh token.
                    var authentication = _subscriptionAuthenticationClient.RefreshAuthentication(_userLogin, _hardwareId, _machineName, _refreshToken);

                    setCurrentStatus(LocalAccountStatus.Authenticated);

                    saveAndApplyAuthenticationDetails(authentication);
                }
                catch (SubscriptionAuthenticationFailedException exception)
                {
                    switch (exception.FailureType)
                    {
                        // The only failure that keeps the details and tokens, leaving them for a
                        // retry on a network change.
                        case SubscriptionAuthenticationFailureType.AuthenticationServerUnreachable:
                            setCurrentStatus(LocalAccountStatus.AuthenticationUnavailable);
                            break;
                        // Any other failure type, such as an invalid refresh token, clears the
                        // tokens and storage.
                        default:
                            setCurrentStatus(LocalAccountStatus.AuthenticationFailed);
                            saveAndApplyAuthenticationDetails(null);
                            break;
                    }
                }
                catch (SubscriptionAuthenticationExpiredException)
                {
                    setCurrentStatus(LocalAccountStatus.AuthenticationExpired);
                    saveAndApplyAuthenticationDetails(null);
                }
            }
        }

        private void saveAndApplyAuthenticationDetails(AuthenticationDetails newAuthentication)
        {
            // Stays false unless the details are replaced below; a call that changes nothing still
            // reports false.
            bool authenticatedScopesChanged = false;

            // This is a reference comparison. Passing null when the details and tokens are already
            // null skips the storage write, but the event below still fires.
            if (_authenticationDetails != newAuthentication || (newAuthentication == null && (_refreshToken != null || _authenticationToken != null)))
            {
                // Checked before the fields are overwritten, since it needs the old details.
                // Example: Start loaded tokens, the details are still null, and the first refresh
                // fails. The call with null still clears the tokens and storage, and this check
                // reports no change.
                if (isAuthenticatedScopeChanged(_authenticationDetails, newAuthentication))
                {
                    authenticatedScopesChanged = true;
                }

                _authenticationDetails = newAuthentication;
                _authenticationToken = newAuthentication?.AuthenticationToken;
                _refreshToken = newAuthentication?.RefreshToken;

                _subscriptionLocalStorage.LastKnownAuthentication = newAuthentication;
            }

            // Queued separately from the status event, so the two may reach listeners in either
            // order.
            Task.Run(() => { fireAuthenticationDetailsChanged(authenticatedScopesChanged); });

            // Every caller sets the status first and passes null only after leaving Authenticated,
            // so the details read below are non-null.
            if (_currentStatus == LocalAccountStatus.Authenticated)
            {
                // Three quarters of the token lifetime, floored at the minimum. A 60-minute expiry
                // gives 45 minutes; a 20-minute expiry gives 15, which is raised to the 30-minute
                // default.
                var refreshInterval = TimeSpan.FromSeconds(_authenticationDetails.AuthenticationExpiry.TotalSeconds * 3 / 4d);
                if (refreshInterval < _minimumAuthenticationRefreshInterval)
                {
                    refreshInterval = _minimumAuthenticationRefreshInterval;
                }

                _authenticationRefreshTimer.Interval = refreshInterval.TotalMilliseconds;
                _authenticationRefreshTimer.Start();
            }
        }

        /// <summary>
        /// Returns true when exactly one side is null at the details or scopes level; otherwise the
        /// scopes are compared in order.
        /// </summary>
        private bool isAuthenticatedScopeChanged(AuthenticationDetails before, AuthenticationDetails after)
        {
            if (before == null && after == null)
            {
                return false;
            }

            if (before == null)
            {
                return true;
            }

            if (after == null)
            {
                return true;
            }

            if (before.AuthorisedScopes == null && after.AuthorisedScopes == null)
            {
                return false;
            }

            if (before.AuthorisedScopes == null)
            {
                return true;
            }

            if (after.AuthorisedScopes == null)
            {
                return true;
            }

            // Order-sensitive: scopes [a, b] before and [b, a] after count as a change.
            return !before.AuthorisedScopes.SequenceEqual(after.AuthorisedScopes);
        }

        private void fireAuthenticationDetailsChanged(bool authenticatedScopesChanged)
        {
            // Runs on a pool thread that does not hold _syncLock, so reading AuthenticationDetails
            // here may wait until the saving thread releases it.
            if (OnAuthenticationDetailsChanged != null)
            {
                OnAuthenticationDetailsChanged(authenticatedScopesChanged);
            }
        }

        private void setCurrentStatus(LocalAccountStatus newStatus)
        {
            lock (_syncLock)
            {
                // Repeating the current status raises nothing; a refresh that stays Authenticated
                // fires no status event, though the details event still fires.
                if (newStatus != _currentStatus)
                {
                    _currentStatus = newStatus;
                    Task.Run(() => { fireCurrentStatusChanged(); });
                }
            }
        }

        private void fireCurrentStatusChanged()
        {
            if (OnCurrentStatusChanged != null)
            {
                OnCurrentStatusChanged();
            }
        }

        #endregion
    }
}
