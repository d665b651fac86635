/*
 * Holds one warning raised during a simulation: its type, a one-line synopsis, free-text details
 * that can grow line by line, and an optional string map of extra info. The extra-info field is
 * marked optional for serialization, so serialized data without it can still be read, leaving the
 * map null. The two Update methods rewrite the synopsis or the details through ExceptionUtils when
 * a user lookup is given.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class SimulationWarning // wrapper for faulting behavior
    {
        SimulationWarningType warningType;
        string synopsis;
        string additionalDetails;
        [System.Runtime.Serialization.OptionalField()]
        Dictionary<string, string> warningAdditionalInfo;
        
        public SimulationWarning(SimulationWarningType warningType, string synopsis)
            : this(warningType, synopsis, "")
        {
        }

        public SimulationWarning(SimulationWarningType warningType, string synopsis, string additionalDetails)
            : this(warningType, synopsis, additionalDetails, new Dictionary<string, string>())
        {
        }
        
        public SimulationWarning(SimulationWarningType warningType, string synopsis, string additionalDetails, Dictionary<string, string> warningAdditionalInfo)
        {
            this.warningType = warningType;
            this.synopsis    = synopsis;
            this.additionalDetails = additionalDetails;
            this.warningAdditionalInfo = warningAdditionalInfo;
        }

        /// <summary>
        /// The copy takes the same dictionary instance as the reference, so adding extra info to
        /// one warning also shows in the other.
        /// </summary>
        public SimulationWarning(SimulationWarning reference)
            : this(reference.warningType, reference.synopsis, reference.additionalDetails, reference.warningAdditionalInfo)
        {
        }

        /// <summary>
        /// Null details become the line itself; any other value gets a newline and then the line.
        /// Details of "", which the shorter constructors set, therefore become "\nline".
        /// </summary>
        public void AddDetailsLine(string textLine)
        {
            if (additionalDetails == null){
                additionalDetails = textLine;
            }
            else{
                additionalDetails += string.Format("\n{0}", textLine);
            }
        }

        public SimulationWarningType WarningType => warningType;

        public string IconNickname => TimelineIconIds.SimulationWarning;

        public string Synopsis => synopsis;

        public string AdditionalDetails => additionalDetails;

        public Dictionary<string, string> WarningAdditionalInfo => warningAdditionalInfo;

        public void UpdateSynopsisWithCorrectUsername(IUserDetailsSource userDetailsLookup)
        {
			// A null lookup leaves the text unchanged; the same holds in the details method below.
			if (userDetailsLookup != null)
				synopsis = ExceptionUtils.ParseExceptionMessage(synopsis, userDetailsLookup);
		}
		
		public void UpdateAdditionaDetailsWithCorrectUsername(IUserDetailsSource userDetailsLookup)
		{
			if (userDetailsLookup != null)
				additionalDetails = ExceptionUtils.ParseExceptionMessage(additionalDetails, userDetailsLookup);
        }
    }
}
