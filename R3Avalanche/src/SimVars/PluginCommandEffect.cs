/*
 * Wraps an AppCommand as a serializable script effect that can run on either the server arena or a
 * client arena. Both Execute overloads hand the whole effect back to the arena's
 * ExecutePluginCommand rather than acting themselves. Serialization lets the base class write its
 * own data first, then stores the command through a Versioning serializer scoped to this type.
 * Equality combines the command with the base effect's Equals, and Clone goes through the copy
 * constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.SimVars
{
    /// <summary>
    /// Simple command effect that can be used to implement
    /// system-specific behavior.  
    /// </summary>
    [Serializable]
    public class PluginCommandEffect : SimEffectBase, ISimScriptServerEffect, ISimScriptClientEffect
    {
        AppCommand command;
        public PluginCommandEffect(AppCommand command)
        {
            this.Provider = typeof(PluginCommandEffect).Name;
            this.command = command;
        }

        public PluginCommandEffect(PluginCommandEffect other)
            : base(other)
        {
            this.Provider = typeof(PluginCommandEffect).Name;
            // Clone relies on this constructor; a new AppCommand is built from the other's, so the
            // copy holds its own command object instead of the source's instance.
            this.command = new AppCommand(other.command);
        }

        public override object GetKeyForDisplay()
        {
            // Unlike the sim-variable changes, which return their own type, this returns
            // typeof(SimEffectBase) as its display key.
            return typeof(SimEffectBase);
        }

        protected PluginCommandEffect(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
            var info = Versioning.GetDeserializer(original_info, context, typeof(PluginCommandEffect));

            // The key must match the one written in GetObjectData, or saved effects will not read
            // back.
            this.command = (AppCommand)info.GetValue("SimpleCommandEffect_command", typeof(AppCommand));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            base.GetObjectData(original_info, context);
            var info = Versioning.GetSerializer(original_info, context, typeof(PluginCommandEffect));

            info.AddValue("SimpleCommandEffect_command", this.command);
        }

        public AppCommand Command
        {
            get
            {
                return command;
            }
        }

        public override string ToStringForDisplay(IScenarioContext scenarioContext)
        {
            return command.ToString();
        }

        public override string ToString()
        {
            return command.ToString();
        }

        public void Execute(ISimScriptableClientArena clientArena, ref string failureMessage)
        {
            // The arena, not this effect, carries out the command; failureMessage is never set
            // here.
            clientArena.ExecutePluginCommand(this);
        }

        public void Execute(TrackReference relatedTrack, string[] relatedUsers, ISimulationScriptableArena scriptableArena, ref string failureMessage)
        {
            scriptableArena.ExecutePluginCommand(this);
        }

        #region Other
        public override int GetHashCode()
        {
            // Calls command.GetHashCode(), so the command must be non-null whenever a hash is
            // taken.
            return typeof(PluginCommandEffect).GetHashCode() * command.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            PluginCommandEffect other = obj as PluginCommandEffect;
            if (other == null) return false;

            // Object.Equals treats two null commands as equal before it calls AppCommand.Equals;
            // base.Equals is checked last.
            if (!Object.Equals(this.command, other.command)) return false;

            return base.Equals(obj);
        }

        #endregion

        #region ICloneable Members

        public ISimEffect Clone()
        {
            return new PluginCommandEffect(this);
        }

        #endregion

    }
}
