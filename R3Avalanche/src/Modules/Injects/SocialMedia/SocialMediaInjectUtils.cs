/*
 * Builds random social-media style profile names: a prefix is drawn from a fixed list, recased
 * according to a CaseMode, and followed by a random number from 100 to 1799. All randomness comes
 * from one static Random, which the public generator and the mixed-case helper share, so every
 * call advances the same sequence. The parameterless overload forwards with MixedRandom. The mixed
 * mode lowercases the prefix and then raises a random subset of its letters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace R3.Avalanche.Modules.Injects.SocialMedia {
    public static class SocialMediaInjectUtils {
        /// <summary>
        /// Created once and reused for every draw, so repeated calls continue one sequence instead
        /// of building a new generator each time.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Entries are picked by position with equal odds, so a word listed twice, such as Eclipse,
        /// comes up twice as often as the others.
        /// </summary>
        private static readonly List<string> _profileNamePrefixes = new List<string> {
            "Blaze",
            "Myth",
            "Scar",
            "Brainiac",
            "Alibi",
            "Catfight",
            "Sentinel",
            "Anarchy",
            "Beast",
            "Chameleon",
            "Trinity",
            "Fawn",
            "Braindead",
            "Circuit",
            "Jim",
            "Morticia",
            "Cameo",
            "Exodus",
            "Alchemist",
            "Axis",
            "Bewitch",
            "Awesome",
            "Dragon",
            "Eclipse",
            "Eternity",
            "Iris",
            "Brutal",
            "Gatekeeper",
            "Vengeance",
            "Electric",
            "Angus",
            "Elsa",
            "Jezz",
            "Kimmy",
            "Wazza",
            "Thorn",
            "Eclipse",
            "Vision",
            "Othello",
            "Caster",
            "Braveheart",
            "Stranger",
            "Petra",
            "Coral",
            "Overkill",
            "Danger",
            "Venus",
            "Jupiter",
            "Mercury",
            "Mars",
            "Saturn",
            "Neptune",
            "Pluto",
            "Hitchhiker",
            "Blanca",
            "Wolf",
            "Wanderer",
            "Ivory",
            "Brandy",
            "Whiskey",
            "Apollo",
            "Zeus",
            "Poet",
            "Hanna",
            "Notorious",
            "Blackheart",
            "Sparrow",
            "Pegasus",
            "Vanish",
            "Psyche",
            "Oblivion",
            "Keeper",
            "Relic",
            "Aura",
            "Equinox",
            "Ebony",
            "Seeker",
            "Neurosis",
            "Magnum",
            "Freakshow",
            "Capricorn",
            "Aquarius",
            "Pisces",
            "Aries",
            "Taurus",
            "Gemini",
            "Cancer",
            "Leo",
            "Ken",
            "Virgo",
            "Libra",
            "Scorpio",
            "Saggitarius",
            "Godfather",
            "Livid",
            "Spawn",
            "Frankie",
            "Bec",
            "Rick",
            "Mike",
            "Tony",
            "Deb",
            "Baz",
            "Daz",
            "Kel",
            "Ella"
        };

        public static string GenerateRandomProfileName() {
            return GenerateRandomProfileName(CaseMode.MixedRandom);
        }

        /// <summary>
        /// Example: prefix Wolf with AllUpper and a drawn suffix of 742 gives WOLF742. Next(100,
        /// 1800) excludes its upper bound, so the suffix always has three or four digits. The catch
        /// also receives the exception thrown for an undefined CaseMode, so such a value yields the
        /// prefix as listed, with no number.
        /// </summary>
        public static string GenerateRandomProfileName(CaseMode caseMode) {
            var prefix = _profileNamePrefixes[random.Next(_profileNamePrefixes.Count)];

            try {
                switch (caseMode) {
                    case CaseMode.AllUpper:
                        prefix = prefix.ToUpper();
                        break;
                    case CaseMode.AllLower:
                        prefix = prefix.ToLower();
                        break;
                    case CaseMode.MixedRandom:
                        prefix = toggleRandomLetters(prefix);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(caseMode), caseMode, null);
                }

                var suffix = random.Next(100, 1800);
                var finalName = $"{prefix}{suffix}";

                return finalName;
            } catch {
                return prefix;
            }
        }

        /// <summary>
        /// Lowercases every letter, then uppercases positions chosen at random. The number of draws
        /// is itself random, from zero to one less than the length. Draws may repeat, so fewer
        /// positions can end up raised. A count of zero returns the name fully lowercase. Example:
        /// Leo with two draws landing on 0 and 2 gives LeO.
        /// </summary>
        private static string toggleRandomLetters(string name) {
            // list of indexes that will be set as uppercase letters
            var randomIndex = random.Next(name.Length);
            var indexState = new BitArray(name.Length);

            for (var index = 0; index < randomIndex; index++) {
                indexState[random.Next(name.Length)] = true;
            }

            var final = "";
            var nameChars = name.ToCharArray();

            for (var index = 0; index < name.Length; index++) {
                final += (indexState[index] ? Char.ToUpper(nameChars[index]) : Char.ToLower(nameChars[index])).ToString();
            }

            return final;
        }

        public enum CaseMode {
            AllUpper,
            AllLower,
            MixedRandom
        }
    }
}
