/*
 * Supplies per-installation settings: a company name read from the licensing service, plus
 * competency option and marking label lists that callers set or take from a prebuilt default.
 */
using System;
using R3.Avalanche.Licensing;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Holds canned information specific to this R3 installation.
    /// </summary>
    [global::System.Serializable]
    public class CompanyConfig 
    {
        #region public members

        public string CompanyName
        {
            get
            {
                // Nothing is cached or kept in a field, so every read asks the license service
                // again.
                return LicenseService.GetLicensedFeatureValue(LicenceKey.CompanyName);
            }
        }

        public string[] CompetencyOptions
        {
            get
            {
                return competencyOptions;
            }
            set
            {
                competencyOptions = value;
            }
        }

        public string[] MarkingLabelPresets
        {
            get
            {
                return markingLabelPresets;
            }
            set
            {
                markingLabelPresets = value;
            }
        }

        /// <summary>
        /// Builds a new instance on every access, so changes a caller makes to the returned arrays
        /// stay with that instance.
        /// </summary>
        public static CompanyConfig Default
        {
            get
            {
                CompanyConfig result = new CompanyConfig();

                result.CompetencyOptions = new string[] { "Competent", "Not Yet Competent", "Not Applicable"};
                result.MarkingLabelPresets = new string[] { "GOOD", "BAD", "CRUCIAL", "IMPORTANT", "FATAL", "LATE RESPONSE" };

                return result;
            }
        }
        #endregion

        #region protected members
        /// <summary>
        /// Both arrays stay null on an instance made with new until they are assigned.
        /// </summary>
        private string[] competencyOptions;
        private string[] markingLabelPresets;
        #endregion
    }
}
