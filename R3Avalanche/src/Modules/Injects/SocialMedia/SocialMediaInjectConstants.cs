/*
 * Holds the fixed identifiers for the social media inject: platform ids, attachment type names,
 * and the per-post field names for image and video content. KNOWN_PLATFORMS pairs each platform id
 * with the label shown to designers, and GetPlatform looks up an entry by id.
 */
using System.Collections.Generic;
using System.Linq;

namespace R3.Avalanche.Modules.Injects.SocialMedia
{
    public class SocialMediaInjectConstants
    {
        public const string PlatformTwitter = "Twitter";
        public const string PlatformFacebook = "Facebook";
        public const string PlatformInstagram = "Instagram";

        /// <summary>
        /// GetPlatform returns the first entry whose id matches, so if an id appears twice the
        /// earlier entry wins.
        /// </summary>
        public static List<SocialMediaPlatformInfo> KNOWN_PLATFORMS = new List<SocialMediaPlatformInfo>
        {
            new SocialMediaPlatformInfo
            {
                PlatformId = PlatformFacebook,
                DisplayName = "The Social Network",
            },
            new SocialMediaPlatformInfo
            {
                PlatformId = PlatformTwitter,
                DisplayName = "Short Tweets",
            },
            new SocialMediaPlatformInfo
            {
                PlatformId = PlatformInstagram,
                DisplayName = "Instant Photo Sharing",
            },
        };

        public static SocialMediaPlatformInfo GetPlatform(string platformId)
        {
            // The string comparison is ordinal and case-sensitive, and an unknown id returns null
            // rather than throwing.
            return KNOWN_PLATFORMS.FirstOrDefault(p => p.PlatformId == platformId);
        }

        public const string AttachmentTypeVideo = "video";
        public const string AttachmentTypeImage = "image";

        /// <summary>
        /// ApplyContentIdSubstitution passes these as the field key for each post's image, with
        /// post N using the Nth name.
        /// </summary>
        public const string POST1_IMAGE_FIELD_NAME = "Post1_ImageField";
        public const string POST2_IMAGE_FIELD_NAME = "Post2_ImageField";
        public const string POST3_IMAGE_FIELD_NAME = "Post3_ImageField";
        public const string POST4_IMAGE_FIELD_NAME = "Post4_ImageField";
        public const string POST5_IMAGE_FIELD_NAME = "Post5_ImageField";
        
        public const string POST1_VIDEO_FIELD_NAME = "Post1_VideoField";
        public const string POST2_VIDEO_FIELD_NAME = "Post2_VideoField";
        public const string POST3_VIDEO_FIELD_NAME = "Post3_VideoField";
        public const string POST4_VIDEO_FIELD_NAME = "Post4_VideoField";
        public const string POST5_VIDEO_FIELD_NAME = "Post5_VideoField";
    }
}
