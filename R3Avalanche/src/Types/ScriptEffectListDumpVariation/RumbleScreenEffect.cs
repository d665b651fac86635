/*
 * A serializable script effect whose Execute asks the client arena to shake the screen for
 * DurationInSeconds, with or without sound. Equality compares duration, sound flag and the base
 * class. Serialization writes the base class first, then this class's three fields under prefixed
 * keys through the Versioning wrapper. ToStringForDisplay builds the sentence shown for the
 * effect.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types.ScriptEffectListDumpVariation {
    [Serializable]
    public class RumbleScreenEffect : SimEffectBase, ISimScriptClientEffect {
        /// <summary>
        /// This flag is serialized but left out of Equals, so two effects that differ only in this
        /// flag compare equal.
        /// </summary>
        private bool isEffectInitialised = false;

        public bool IsEffectInitialised {
            get { return isEffectInitialised; }
            set { isEffectInitialised = value; }
        }

        /// <summary>
        /// Used by the parameterless constructor, giving three seconds without sound.
        /// </summary>
        public const int DefaultDuration = 3;
        private int durationInSeconds;

        private bool makeRumbleNoise;

        public int DurationInSeconds {
            get { return durationInSeconds; }
            set { durationInSeconds = value; }
        }

        public bool MakeRumbleNoise {
            get
            {
                return makeRumbleNoise;
            }
            set
            {
                makeRumbleNoise = value;
            }
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(this, obj))
                return true;

            var dialog = obj as RumbleScreenEffect;
            if (dialog == null) {return false;}

            // Fields are compared first; base.Equals then decides the result for matching rumble
            // settings.
            if (durationInSeconds != dialog.durationInSeconds) {return false; }

            if (makeRumbleNoise != dialog.makeRumbleNoise) { return false; }

            return base.Equals(obj);
        }

        public RumbleScreenEffect()
            : this(DefaultDuration, false) {
        }
        
        public RumbleScreenEffect(int durationInSeconds, bool makeRumbleNoise) 
            : base() {
            this.makeRumbleNoise = makeRumbleNoise;
            this.durationInSeconds = durationInSeconds;
        }

        public object GetKeyForDisplay() {
            // Returns the Type object itself, so every rumble effect shares one display key.
            return typeof (RumbleScreenEffect);
        }

        /// <summary>
        /// The base fields are read first. The key names carry the class name, so they stay
        /// distinct from keys the base class writes into the same SerializationInfo.
        /// </summary>
        protected RumbleScreenEffect(SerializationInfo original_info, StreamingContext context) : base(original_info, context) {
            var info = (Versioning.GetDeserializer(original_info, context, typeof(RumbleScreenEffect)));
            isEffectInitialised = info.GetBoolean("RumbleScreenEffect_isEffectInitialised");
            durationInSeconds = info.GetInt32("RumbleScreenEffect_durationInSeconds");
            makeRumbleNoise = info.GetBoolean("RumbleScreenEffect_makeRumbleNoise");
        }

        /// <summary>
        /// The base writes first, in the same order the deserializing constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context) {
            base.GetObjectData(original_info, context);
            var info = (Versioning.GetSerializer(original_info, context, typeof(RumbleScreenEffect)));
            info.AddValue("RumbleScreenEffect_isEffectInitialised", isEffectInitialised);
            info.AddValue("RumbleScreenEffect_durationInSeconds", durationInSeconds);
            info.AddValue("RumbleScreenEffect_makeRumbleNoise", makeRumbleNoise);
        }

        public override string[] RequiredParameters {
            // These are type names, "Boolean" then "Int32", in that order, not values.
            get { return new string[] { makeRumbleNoise.GetType().Name, durationInSeconds.GetType().Name }; }
        }

        public void Execute(ISimScriptableClientArena clientArena, ref string failureMessage) {
            // Never sets failureMessage, so a caller sees whatever value it passed in.
            clientArena.RumbleScreen(durationInSeconds, makeRumbleNoise);
        }

        public override string ToStringForDisplay(IScenarioContext scenarioContext) {
            // Duration 3 with sound gives "Rumble the screen with sound for 3 seconds". Without
            // sound it gives "Rumble the screen for 3 seconds".
            return string.Format("Rumble the screen {0}for {1} seconds", makeRumbleNoise ? "with sound " : "", durationInSeconds);
        }
    }
}
