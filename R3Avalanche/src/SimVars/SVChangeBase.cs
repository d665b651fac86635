/*
 * Shared base for sim-variable changes. It holds the name of the target variable, serializes that
 * name under its own versioned key, and provides the server-side Execute that the subclasses
 * inherit. Execute passes the change to the arena's SimArena.ApplyChange, where the target
 * variable validates and applies it, and turns any exception into a failure message. Equality
 * chains the base effect's Equals with a comparison of the variable name, and each subclass chains
 * onto this in turn.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.SimVars
{
    [Serializable]
    public abstract class SVChangeBase : SimEffectBase, ISimVarChange, ISimScriptServerEffect
    {
        private string varName;

        protected SVChangeBase() { }

        public override object GetKeyForDisplay()
        {
            return typeof(SVChangeBase);
        }

        protected SVChangeBase(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            var info = Versioning.GetDeserializer(original_info, context, typeof(SVChangeBase));

            // Uses the same key that GetObjectData writes; the chained base constructor has
            // already restored the base class state.
            varName = info.GetString("SVChangeBase_varName");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            var info = Versioning.GetSerializer(original_info, context, typeof(SVChangeBase));

            info.AddValue("SVChangeBase_varName", varName);
        }

        public string VarName
        {
            get { return varName; }
            set { varName = value; }
        }

        #region ISimScriptServerEffect Members

        /// <summary>
        /// Execute this change locally for the arena in which it resides
        /// </summary>
        /// <param name="scriptableArena">The arena that will evaluate this change</param>
        /// <param name="failureMessage">If the change is not valid for the arena and variable, this parameter will be set to the error message</param>
        public void Execute(TrackReference relatedTrack, string[] relatedUsers, ISimulationScriptableArena scriptableArena, ref String failureMessage)
        {
            try
            {
                // Variables reject a change by throwing, for example SimVarException for a change
                // of the wrong type or a numeric result out of range, so the call is wrapped.
                scriptableArena.SimArena.ApplyChange(this);
            }
            catch (Exception e)
            {
                // Only the message text is kept and the exception is not rethrown, so callers must
                // check failureMessage to find out that a change was rejected.
                failureMessage = "Cannot execute simulation command: " + e.Message;
            }

        }

        #endregion

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
				return false;

			var c = obj as SVChangeBase;

			if (c == null)
				return false;

			// The string comparison is by content, and two null names count as equal.
			if (varName != c.varName)
				return false;

			return true;
		}
    }
}
