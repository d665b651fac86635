/*
 * Maps old content ids to newly generated ones for one owner version, and remembers each mapping
 * so repeated requests for an old id return the same new id. New ids come from SimFileUtils, built
 * from owner id, owner version, field name and file type. The file type comes from the matching
 * entry in knownContents, or from the old id read as a file name. GetExistingSubstitutionOnly only
 * reads mappings that GetNewSubstitution already made, so it must be called afterwards.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils {
    public class ContentIdSubstitutor {
        /// <summary>
        /// Keyed by old content id; the first generated value is kept for good.
        /// </summary>
        readonly Dictionary<string, string> substitutions;
        readonly List<FileDetailsInfo> knownContents;
        readonly int ownerVersion;

        public ContentIdSubstitutor(int ownerVersion, List<FileDetailsInfo> knownContents) {
            this.substitutions = new Dictionary<string, string>();
            this.knownContents = knownContents;
            this.ownerVersion = ownerVersion;
        }

        /// <summary>
        /// Returns an already generated substitution; fails when none exists for the given id.
        /// </summary>
        public string GetExistingSubstitutionOnly(string oldContentId) {
            // Null passes through as null. An empty string is never stored by GetNewSubstitution,
            // so it throws here.
            if (oldContentId == null) {
                return null;
            }

            if (!substitutions.ContainsKey(oldContentId)) {
                throw new ArgumentException("The existing oldContentId doesn't exists.");
            }

            return substitutions[oldContentId];
        }

        public string GetNewSubstitution(string oldContentId, string ownerId, string fieldName) {
            if (string.IsNullOrEmpty(oldContentId)) {
                return oldContentId;
            }

            if (!substitutions.ContainsKey(oldContentId)) {
                // Later calls for the same old id get the cached id whatever ownerId and fieldName
                // they pass.
                substitutions[oldContentId] = generateNewContentName(oldContentId, ownerId, fieldName ?? "");
            }

            return substitutions[oldContentId];
        }

        string generateNewContentName(string oldContentId, string ownerId, string fieldName) {
            FileDetailsInfo details = getFileDetailsRelatedTo(oldContentId);
            // Unknown ids get fallback details, and only their Type is used below.
            if (details.IsNull) {
                details = new FileDetailsInfo { Id = oldContentId, Type = SimFileUtils.GetFileTypeFromFilename(oldContentId), Category = "General" };
            }

            return SimFileUtils.GenerateContentIDForInjectSpecificContent(ownerId, ownerVersion, fieldName, new FileType?(details.Type));
        }

        /// <summary>
        /// A linear search that returns the first entry whose Id matches.
        /// </summary>
        private FileDetailsInfo getFileDetailsRelatedTo(string oldContentId) {
            if (knownContents != null) {
                foreach (FileDetailsInfo info in knownContents) {
                    if (info.Id == oldContentId) {
                        return info;
                    }
                }
            }

            return FileDetailsInfo.Null;
        }
    }
}
