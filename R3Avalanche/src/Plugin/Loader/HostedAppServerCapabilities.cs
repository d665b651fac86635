/*
 * Stands between a plugin and the host's IAppServerCapabilities. Scenario time, the people
 * involved, user lookup and state-change events pass straight through. Both storages are wrapped
 * in HostedPluginStorage, bound to the plugin host object. When the wrapped capabilities are also
 * a SponsoredMarshalByRefObject, the constructor gives them this object's Sponsor, so both share
 * one lifetime sponsor.
 */
using System;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Types;
using R3.Avalanche.Apps;
using R3.Avalanche.Windows;
using Ionic.Zip;
using System.Data.SqlClient;
using System.Runtime.Remoting.Lifetime;
using System.Net.Mime;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Forms;

namespace R3.Avalanche.Plugin.Loader {
    public class HostedAppServerCapabilities : R3.Avalanche.Types.SponsoredMarshalByRefObject, IAppServerCapabilities, IAppCommonCapabilities {
        private IAppServerCapabilities capabilities;
        private HostedAvalanchePluginInAppDomain custom;
       
        public HostedAppServerCapabilities(ISponsor sponsor, HostedAvalanchePluginInAppDomain custom, IAppServerCapabilities capabilities) {
            this.Sponsor = sponsor;
            this.custom = custom;
            this.capabilities = capabilities;
            if (capabilities is R3.Avalanche.Types.SponsoredMarshalByRefObject)
                ((R3.Avalanche.Types.SponsoredMarshalByRefObject)capabilities).Sponsor = sponsor;
        }

        #region IAppServerCapabilities Members

        public DateTime ScenarioTime {
            get { return capabilities.ScenarioTime; }
        }

        public Set<string> PeopleInvolved {
            get { return capabilities.PeopleInvolved; }
        }

        public UserInfo GetUserInfo(string login) {
            return capabilities.GetUserInfo(login);
        }

        public IPluginStorage SharedStorage {
            // Each read builds a new HostedPluginStorage. The underlying storage must implement
            // IInternalPluginStorage, or the cast throws.
            get { return new HostedPluginStorage(base.Sponsor, custom, (IInternalPluginStorage)capabilities.SharedStorage); }
        }

        public IPluginStorage LocalStorage {
            get { return new HostedPluginStorage(base.Sponsor, custom, (IInternalPluginStorage)capabilities.LocalStorage); }
        }


        public void FireAppStateChanged(AppStateChange change) {
            capabilities.FireAppStateChanged(change);
        }

        #endregion
    }
}
