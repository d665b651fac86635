/*
 * Combines sign-in state, online account lookups and the offline grace rules into one view of the
 * user's subscription. Authentication changes start a one-shot 50 ms timer, and so do network
 * changes while offline access is granted. When the timer fires, the current status decides the
 * next step: fetch details online, request offline access from the grace rules, or clear the
 * details. Listeners are then told that the status changed. An online success stores the details
 * and resets the grace counters, while each fall back to offline uses up one counted use.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security;
using System.Threading.Tasks;
using System.Timers;

namespace Obnotix.Account
{
    public class SubscriptionManager : ISubscriptionManager
    {
        #region Events
        public event Action OnSubscriptionAccountDetailsChanged;
        public event Action OnAuthenticationStatusChanged;
        #endregion

        private readonly ISubscriptionAuthenticationManager _authenticationManager;
        private readonly ISubscriptionAccountClient _subscriptionAccountClient;
        private readonly Timer _fetchTimer = new Timer();
        private ISubscriptionLocalStorage _subscriptionLocalStorage;
        private readonly object _syncLock = new object();
        private R3.Avalanche.Account.ISubscriptionGracePeriodRules _gracePeriodRules;

        // ++ The botched ISubscriptionManager that we have presumes there is only ever one subscription account - so we only keep track 
        //    of one subscription associated with this machine. These are combined or overwritten to return a single response for all
        //    details - in thti case the online details dominate the offline details

        private SubscriptionAccountDetails _onlineAccountDetails;
        /// <summary>
        /// These are the details cached from storage when offline access was last granted. They are
        /// set to null on refusal or clearing.
        /// </summary>
        private SubscriptionAccountDetails _offlineAccountDetails;

        private bool _isOfflineAccessGranted;
        private string _offlineAccessWarning;
        private string _offlineFailureReason;
        /// <summary>
        /// These fields hold the last outcome of switchToOfflineUsage. The public getters read them
        /// without taking the lock.
        /// </summary>
        private int _offlineAccessRemainingUses;
        
        public SubscriptionManager(ISubscriptionAuthenticationManager authenticationManager, ISubscriptionAccountClient subscriptionAccountClient, ISubscriptionLocalStorage subscriptionLocalStorage, R3.Avalanche.Account.ISubscriptionGracePeriodRules gracePeriodRules)
        {
            _authenticationManager = authenticationManager;
            _authenticationManager.OnAuthenticationDetailsChanged += _authenticationManager_OnAuthenticationDetailsChanged;
            _authenticationManager.OnCurrentStatusChanged += _authenticationManager_CurrentStatusChanged;

            _subscriptionAccountClient = subscriptionAccountClient;

            _subscriptionLocalStorage = subscriptionLocalStorage;
            _gracePeriodRules = gracePeriodRules;
 
            _fetchTimer = new Timer();
            // Because AutoReset is false, each started countdown fires once. The fetch then runs
            // on a timer thread, not on the thread that triggered it.
            _fetchTimer.AutoReset = false;
            _fetchTimer.Interval = 50;
            _fetchTimer.Elapsed += fetchTimer_Elapsed;

            // A network address change only leads to a refetch while offline access is granted;
            // see refetchAccountDetailsIfStaleOrUnavailable.
            NetworkChange.NetworkAddressChanged += handleNetworkAvailabilityChanged;
        }

        private void handleNetworkAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            // This runs on the thread pool so the network event handler does not wait on
            // _syncLock.
            Task.Run(() => refetchAccountDetailsIfStaleOrUnavailable());
        }

        private void fetchTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_syncLock)
            {
                // The whole fetch, network call included, runs under _syncLock. Getters that take
                // the lock wait until it finishes.
                fetchLatestAccountDetails();
            }
        }

        private void fetchLatestAccountDetails()
        {
            // A status other than the ones handled below changes nothing, but the status event is
            // still raised.
            var authenticationStatus = _authenticationManager.CurrentStatus;
            if (authenticationStatus == LocalAccountStatus.Authenticated)
            {
                fetchAccountDetails();
            }
            else if (authenticationStatus == LocalAccountStatus.AuthenticationUnavailable)
            {
                switchToOfflineUsage();
            }
            else if (authenticationStatus == LocalAccountStatus.LoggedOut || authenticationStatus == LocalAccountStatus.AttemptingLogout)
            {
                clearAccountDetails();
            }

            // The event is raised on a pool thread, so the timer callback does not wait for the
            // handlers.
            Task.Run(() => fireAuthenticationStatusChanged());
        }

        private void fireAuthenticationStatusChanged()
        {
            if(OnAuthenticationStatusChanged != null)
            {
                OnAuthenticationStatusChanged();
            }
        }

        void _authenticationManager_CurrentStatusChanged()
        {
            triggerRefreshAccountDetails();
        }

        void _authenticationManager_OnAuthenticationDetailsChanged(bool authorisedScopesChanged)
        {
            triggerRefreshAccountDetails();
        }

        private void triggerRefreshAccountDetails()
        {
            _fetchTimer.Start();
        }

        public SubscriptionAccountDetails OfflineAccountDetails
        {
            get
            {
                lock (_syncLock)
                {
                    if (_isOfflineAccessGranted)
                    {
                        // If offline access is granted but nothing was ever stored, an empty
                        // details object is returned. A null result therefore means only that
                        // offline access is not granted.
                        return _subscriptionLocalStorage.LastKnownAccountDetails ?? new SubscriptionAccountDetails();
                    }
                    return null;
                }
            }
        }

        public string ForgotPasswordUrl
        {
            get
            {
                return _authenticationManager.ForgotPasswordUrl;
            }
        }

        private void clearAccountDetails()
        {
            lock (_syncLock)
            {
                _isOfflineAccessGranted = false;
                _offlineAccountDetails = null;
                _onlineAccountDetails = null;
                // Handlers run synchronously here, before LastKnownAccountDetails in storage is
                // cleared.
                fireSubscriptionDetailsChanged();

                // ++ delete any local subscription details
                _subscriptionLocalStorage.LastKnownAccountDetails = null;
            }
        }

        private void fetchAccountDetails()
        {
            try
            {
                // If the account is invalid, everything is cleared. Any other failure, including
                // other SubscriptionAccountException types, falls back to offline use.
                var freshDetails = _subscriptionAccountClient.GetAccountDetails();

                // The expiry test is inclusive, matching the paid stage in the grace rules.
                if (DateTime.UtcNow <= freshDetails.ExpiresAt)
                {
                    // fetched details are current
                    switchToOnlineUsage(freshDetails);
                }
                else
                {
                    // fetched details have expired - offline account time
                    _subscriptionLocalStorage.LastKnownAccountDetails = freshDetails;
                    // The grace rules are not notified here. Their counters keep running, and the
                    // details they hold stay as they were until the next online success.
                    switchToOfflineUsage();
                }
            }
            catch (SubscriptionAccountException subsEx)
            {
                if (subsEx.FailureType == SubscriptionAccountFailureType.AccountInvalid)
                {
                    // credentials do not represent a valid account - log out of any subscription operations
                    clearAccountDetails();
                }
                else
                {
                    // failed to connect - offline account time
                    switchToOfflineUsage();
                }
            }
            catch (Exception ex)
            {
                // failed to connect - offline account time
                R3.Avalanche.Utils.Devel.DebuggerBreak();
                R3.Avalanche.Utils.Devel.LogError(ex, "Account details could not be retrieved");
                switchToOfflineUsage();
            }
        }

        private void refetchAccountDetailsIfStaleOrUnavailable()
        {
            lock (_syncLock)
            {
                // Only the offline-granted state refetches. In the online and refused states,
                // network changes are ignored.
                if (_isOfflineAccessGranted)
                {
                    triggerRefreshAccountDetails();
                }
            }
        }

        private void switchToOnlineUsage(SubscriptionAccountDetails subscriptionAccountDetails)
        {
            _isOfflineAccessGranted = false;
            // Notifying the rules first resets every offline counter; the fresh details are stored
            // after that.
            _gracePeriodRules.NotifySuccessfulSubscriptionAccess(subscriptionAccountDetails);
            _onlineAccountDetails = subscriptionAccountDetails;
            _subscriptionLocalStorage.LastKnownAccountDetails = subscriptionAccountDetails;
            fireSubscriptionDetailsChanged();
        }

        private void switchToOfflineUsage()
        {
            string reasonWhyNot, accessWarning;
            int remainingUses;
            // Each grant uses up one count in the current stage. Every fetch that falls back to
            // offline counts, not only each program start.
            if (_gracePeriodRules.RequestOfflineSoftwareAccess(out reasonWhyNot, out accessWarning, out remainingUses))
            {
                _isOfflineAccessGranted = true;
                _offlineAccessWarning = accessWarning;
                _offlineAccountDetails = _subscriptionLocalStorage.LastKnownAccountDetails;
                _offlineAccessRemainingUses = remainingUses;
                fireSubscriptionDetailsChanged();
            }
            else
            {
                // ++ Try to ensure that the user is asked for their details if the account/subscription/machine availability have changed
                _authenticationManager.ResetToFirstLogin();
                _isOfflineAccessGranted = false;
                _offlineFailureReason = reasonWhyNot;
                _offlineAccountDetails = null;
                _offlineAccessRemainingUses = 0;
                fireSubscriptionDetailsChanged();
            }
        }

        private SubscriptionAccountDetails getActiveAccountDetails()
        {
            // The choice between online and offline details depends only on
            // _isOfflineAccessGranted.
            if (!_isOfflineAccessGranted)
            {
                return _onlineAccountDetails;
            }

            return _offlineAccountDetails;
        }

        public string OfflineAccessWarning
        {
            get
            {
                return _offlineAccessWarning;
            }
        }

        public bool IsOfflineAccessGranted
        {
            get
            {
                return _isOfflineAccessGranted;
            }
        }

        public string OfflineAccessFailureReason
        {
            get
            {
                return _offlineFailureReason;
            }
        }

        public int OfflineAccessRemainingUses
        {
            get
            {
                return _offlineAccessRemainingUses;
            }
        }

        private void fireSubscriptionDetailsChanged()
        {
            if (OnSubscriptionAccountDetailsChanged != null)
            {
                OnSubscriptionAccountDetailsChanged();
            }
        }

        public string DisplayName
        {
            get
            {
                lock (_syncLock)
                {
                    var activeDetails = getActiveAccountDetails();
                    // "User" is shown when no details are available.
                    return activeDetails != null ? activeDetails.DisplayName : "User";
                }
            }
        }

        public Dictionary<string, string> AccountFeatures
        {
            get
            {
                lock (_syncLock)
                {
                    var activeDetails = getActiveAccountDetails();
                    return activeDetails != null ? activeDetails.AccountFeatures : null;
                }
            }
        }

        public DateTime SubscriptionExpiry
        {
            get
            {
                lock (_syncLock)
                {
                    var activeDetails = getActiveAccountDetails();
                    // DateTime.MinValue stands for no details.
                    return activeDetails != null ? activeDetails.ExpiresAt : DateTime.MinValue;
                }
            }
        }

        public LocalAccountStatus AuthenticationStatus
        {
            get
            {
                lock (_syncLock)
                {
                    return _authenticationManager.CurrentStatus;
                }
            }
        }
        
        public void Start()
        {
            lock (_syncLock)
            {
                _authenticationManager.Start();
            }
        }

        public void Login(string userLogin, SecureString password)
        {
            lock (_syncLock)
            {
                _authenticationManager.Login(userLogin, password);
            }
        }

        public void Logout()
        {
            lock (_syncLock)
            {
                _authenticationManager.Logout();
            }
        }

        public bool CanLogin()
        {
            lock (_syncLock)
            {
                var authenticationStatus = _authenticationManager.CurrentStatus;
                // Login is allowed in these four statuses only. Authenticated,
                // AuthenticationUnavailable and any other status return false.
                return authenticationStatus == LocalAccountStatus.FirstLogin ||
                       authenticationStatus == LocalAccountStatus.LoggedOut ||
                       authenticationStatus == LocalAccountStatus.AuthenticationFailed ||
                       authenticationStatus == LocalAccountStatus.AuthenticationExpired;
            }
        }

        public bool CanLogout()
        {
            lock (_syncLock)
            {
                var authenticationStatus = _authenticationManager.CurrentStatus;
                return authenticationStatus == LocalAccountStatus.Authenticated;
            }
        }

        public bool ShouldShowLoginUI()
        {
            lock (_syncLock)
            {
                // no login prompt while grace period access is granted
                if (_authenticationManager.CurrentStatus == LocalAccountStatus.AuthenticationUnavailable && _isOfflineAccessGranted)
                {
                    return false;
                }
                // In every other case, whether to prompt is left to the authentication manager.
                return _authenticationManager.ShouldShowLoginUI();
            }
        }
    }
}
