/*
 * Works out seat counts and per-feature license answers from LicenseInfo, which is reached through
 * the static import of LicenseService. ConfigureFeatures must run first for ClientSeats and
 * GroupParticipantSeats to hold anything but zero, while IsFeatureLicensed reads the license again
 * on each call and keeps no state. A license lookup that throws turns into zero seats or a false
 * answer rather than an exception, but the setup and unknown service modes do throw.
 */
using System;
using static R3.Avalanche.Licensing.LicenseService;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class AvalancheFeatures:IAvalancheFeatures
    {
        /// <summary>
        /// Both counts start at zero and keep their last value whenever ConfigureFeatures finds
        /// nothing to set.
        /// </summary>
        private int clientSeats = 0;
        private int groupParticipantSeats = 0;
        
        public void ConfigureFeatures(CompanyServiceMode serviceMode)
        {           
            switch (serviceMode)
            {
                case CompanyServiceMode.Standalone: //standlone no participants running remote client
                    // Without a standalone entry the seats are left as they were, which is zero on
                    // a fresh instance.
                    if (LicenseInfo.ContainsLicenseEntry(LicenceKey.Standalone))
                    {
                        clientSeats = 1;
                    }
                    break;
                case CompanyServiceMode.Network: //network server running BL and Gui Arena
                    try
                    {
                        string clientSeatCount = LicenseInfo.GetLicenseEntry(LicenceKey.NumberOfSeats);
                        string participantCount = LicenseInfo.GetLicenseEntry(LicenceKey.MaxGroupSize);

                        int cSeats, pSeats;
                        // Both entries must parse before either is stored. If one is missing or
                        // not a number, e.g. "10" and "abc", both counts keep their previous
                        // values.
                        if (int.TryParse(clientSeatCount, out cSeats) && int.TryParse(participantCount, out pSeats))
                        {
                            clientSeats = cSeats;
                            groupParticipantSeats = pSeats;
                        }
                    }
                    catch
                    {
                        // A lookup that throws resets both counts to zero, unlike a failed parse,
                        // which leaves them untouched.
                        clientSeats = 0;
                        groupParticipantSeats = 0;
                    }                 
                    break;               
                // Setup mode is refused outright, so callers must not configure features in that
                // mode.
                case CompanyServiceMode.Setup://for time being we do not need issense here in setup mode
                    throw new ArgumentException("Avalanche features should not be configured in setup mode");
                default:
                    throw new ArgumentOutOfRangeException("serviceMode", serviceMode, "unknown service mode");               
            }          
        }
        
        public int ClientSeats
        {
            get
            {
                return clientSeats;
            }            
        }

        public int GroupParticipantSeats
        {
            get
            {
                return groupParticipantSeats;
            }
        }
        
        public bool IsFeatureLicensed(AvalancheFeature feature)
        {
            // Any exception from a lookup is caught below, including the default case's
            // ArgumentOutOfRangeException, so an unlisted feature gives false instead of throwing.
            try
            {
                switch (feature)
                {
                    case AvalancheFeature.Standalone:
                        // These cases only ask whether the entry exists, whatever its value.
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.Standalone);
                    case AvalancheFeature.Server:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.Server);
                    case AvalancheFeature.Client:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.Client);
                    case AvalancheFeature.GroupParticipants:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.GroupParticipants);
                    case AvalancheFeature.EditingGroupSessions:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.EditingGroupSessions);
                    case AvalancheFeature.ComplianceModule:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.ComplianceModule);
                    case AvalancheFeature.DesignerModule:
                        String designerModuleLicenseEntry = LicenseInfo.GetLicenseEntry(LicenceKey.DesignerModule);
                            // Only the Basic or Advanced value counts. A missing entry compares as
                            // null and gives false.
                            return designerModuleLicenseEntry == LicenceValues.Basic.ToString() ||
                                   designerModuleLicenseEntry == LicenceValues.Advanced.ToString();
                    case AvalancheFeature.PlayerModule:
                        String playerModuleLicenseEntry = LicenseInfo.GetLicenseEntry(LicenceKey.PlayerModule);
                        // A missing player entry counts as licensed, and only a present entry with
                        // some other value gives false.
                        if (playerModuleLicenseEntry == null)
                            return true;
                        return playerModuleLicenseEntry == LicenceValues.Basic.ToString() ||
                                   playerModuleLicenseEntry == LicenceValues.Advanced.ToString();
                    case AvalancheFeature.AdvancedDesignerModule:
                        // Only Advanced qualifies; Basic or no entry gives false.
                        return LicenseInfo.GetLicenseEntry(LicenceKey.DesignerModule) == LicenceValues.Advanced.ToString();
                    case AvalancheFeature.ReviewModule:
                        string reviewModuleLicenseEntry = LicenseInfo.GetLicenseEntry(LicenceKey.ReviewModule);
                        // As with the player module, no entry means licensed.
                        if (reviewModuleLicenseEntry == null)
                            return true;
                        return reviewModuleLicenseEntry == LicenceValues.Basic.ToString() ||
                               reviewModuleLicenseEntry == LicenceValues.Advanced.ToString();

                    case AvalancheFeature.AdvancedReviewModule:
                        // No entry or Advanced passes, so when there is no review entry both the
                        // basic and the advanced review checks return true.
                        return LicenseInfo.GetLicenseEntry(LicenceKey.ReviewModule) == null || LicenseInfo.GetLicenseEntry(LicenceKey.ReviewModule) == LicenceValues.Advanced.ToString();
                    case AvalancheFeature.DebriefModule:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.DebriefModule);
                    case AvalancheFeature.ReportingModule:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.ReportingModule);
                    case AvalancheFeature.FacilitatorControlPanel:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.FacilitatorControlPanel);
                    case AvalancheFeature.BlueBoxModule:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.BlueBoxModule);
                    case AvalancheFeature.SupportsFunctionalExercises:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.FunctionalExercises);
                    case AvalancheFeature.SupportsTabletopExercises:
                        return LicenseInfo.ContainsLicenseEntry(LicenceKey.TabletopExercises);
                    default:
                        throw new ArgumentOutOfRangeException("Invalid Avalanche Features");
                }
            }
            catch
            {
                return false;
            }
        }
    }   
}
