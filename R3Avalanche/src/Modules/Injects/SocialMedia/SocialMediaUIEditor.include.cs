/*
 * Defines the data model edited for a social media inject: a platform choice plus five fixed post
 * slots, each a SocialMediaPost. SocialMediaInjectData exposes the posts through Posts for
 * validation, gathers their image content ids, and rewrites those ids when content is substituted
 * for an owner. SocialMediaPost works out its content flags and a short likes label from its own
 * fields, and keeps those flags out of JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using GalaSoft.MvvmLight;
using Humanizer;
using KellermanSoftware.CompareNetObjects;
using Newtonsoft.Json;
using R3.Avalanche.Common;
using R3.Avalanche.Extensibility;
using R3.Avalanche.Timeline;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Modules.Injects.SocialMedia {
    public class SocialMediaPlatformInfo
    {
        public string PlatformId { get; set; }

        public string DisplayName { get; set; }

        // For the sake of WPF combo boxes, I need to return the display name from this method
        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Class is for storing imagined Social Media platform posts that should be injected during a scenario. 
    /// </summary>
    public class SocialMediaInjectData : ViewModelBase, IScenarioInjectCustomData
    {
        /// <summary>
        /// All five slots start filled, so on a new instance Posts and the substitution methods can
        /// read each post's properties directly.
        /// </summary>
        public SocialMediaInjectData() {
            Post1 = new SocialMediaPost();
            Post2 = new SocialMediaPost();
            Post3 = new SocialMediaPost();
            Post4 = new SocialMediaPost();
            Post5 = new SocialMediaPost();
        }

        /// <summary>
        /// This is compared against the platform id constants, such as PlatformInstagram during
        /// validation, and never against the display names.
        /// </summary>
        public string PostsPlatform { get; set; }
        public SocialMediaPost Post1 { get; set; }
        public SocialMediaPost Post2 { get; set; }
        public SocialMediaPost Post3 { get; set; }
        public SocialMediaPost Post4 { get; set; }
        public SocialMediaPost Post5 { get; set; }

        [JsonIgnore]
        public List<SocialMediaPost> Posts
        {
            get
            {
                // A new list is built on each read, so adding to or removing from it does not
                // change the slots, though the posts inside are the same objects.
                return new List<SocialMediaPost>
                {
                    Post1,
                    Post2,
                    Post3,
                    Post4,
                    Post5,
                };
            }
        }

        public string[] GetAllUsedContentIds()
        {
            // Because this is a set, an image shared by several posts is listed once, and null ids
            // are skipped.
            var allUsedContentIds = new Set<string>();

            allUsedContentIds.AddNonNull(Post1.ImageContentId);
            allUsedContentIds.AddNonNull(Post2.ImageContentId);
            allUsedContentIds.AddNonNull(Post3.ImageContentId);
            allUsedContentIds.AddNonNull(Post4.ImageContentId);
            allUsedContentIds.AddNonNull(Post5.ImageContentId);

            return allUsedContentIds.ToArray();
        }

        public void ApplyGuidSubstitution(ILifetimeScope lifetimeScope, GuidSubstitutor guidSubstitutor)
        {
            // Function unused in SocialMediaPost, deprecated parameters
        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor, Guid ownerId)
        {
            // Each post's id goes through the substitutor with the owner id and that slot's field
            // name, and the returned value replaces the stored id.
            Post1.ImageContentId = contentIdSubstitutor.GetNewSubstitution(Post1?.ImageContentId, ownerId.ToString(), SocialMediaInjectConstants.POST1_IMAGE_FIELD_NAME);
            Post2.ImageContentId = contentIdSubstitutor.GetNewSubstitution(Post2?.ImageContentId, ownerId.ToString(), SocialMediaInjectConstants.POST2_IMAGE_FIELD_NAME);
            Post3.ImageContentId = contentIdSubstitutor.GetNewSubstitution(Post3?.ImageContentId, ownerId.ToString(), SocialMediaInjectConstants.POST3_IMAGE_FIELD_NAME);
            Post4.ImageContentId = contentIdSubstitutor.GetNewSubstitution(Post4?.ImageContentId, ownerId.ToString(), SocialMediaInjectConstants.POST4_IMAGE_FIELD_NAME);
            Post5.ImageContentId = contentIdSubstitutor.GetNewSubstitution(Post5?.ImageContentId, ownerId.ToString(), SocialMediaInjectConstants.POST5_IMAGE_FIELD_NAME);
        }

        public void ApplyRegionNameSubstitution(string oldRegionName, string newRegionName)
        {
            // Function unused in SocialMediaInjectData, deprecated parameters
        }

        public bool IsChangeInvisibleToDesignerPreview(IScenarioInjectCustomData nextState, ScenarioEventType injectType)
        {
            var comparer = new CompareLogic();
            // CompareNetObjects walks both objects member by member; the method returns true only
            // when it finds no difference, and injectType is not consulted.
            var result = comparer.Compare(this, nextState);
            return result.AreEqual;
        }
    }

    /// <summary>
    /// Store the data for a single imagined Social Media Post (on a given ScenarioEvent)
    /// </summary>
    public class SocialMediaPost : ViewModelBase
    {
        public SocialMediaPost() {
            PostAttachmentType = "Image";
        } 

        public string ProfileName { get; set; }
        public string SenderLocation { get; set; }
        public string MessageText { get; set; }
        public string ImageContentId { get; set; }
        public string VideoContentId { get; set; }
        public string PostAttachmentType { get; set; }
        public int Likes { get; set; }

        /// <summary>
        /// A post has content if it contains message text or an image
        /// </summary>
        [JsonIgnore]
        public bool HasContent {
            get { return HasMessageText || HasImage; }
        }

        [JsonIgnore]
        public bool HasMessageText {
            get { return !string.IsNullOrWhiteSpace(MessageText); }
        }

        [JsonIgnore]
        public bool HasImage {
            // This uses IsNullOrEmpty, not IsNullOrWhiteSpace, so an id made of spaces counts as
            // an image.
            get { return !string.IsNullOrEmpty(ImageContentId); }
        }

        [JsonIgnore]
        public bool HasSenderLocation {
            get { return !string.IsNullOrWhiteSpace(SenderLocation); }
        }

        /// <summary>
        /// See https://github.com/Humanizr/Humanizer
        /// </summary>
        public string LikesHumanized
        {
            get
            {
                // Below one million the exact count is shown with the current culture's group
                // separators, for example 999999 as "999,999" under an English culture.
                if (Likes < 1000000) {
                    return $"{Likes:n0}";
                }
                // From one million up, the count is rounded to one decimal place of millions and
                // Humanizer's ToMetric adds the suffix: 1234567 becomes 1.2, then 1200000, shown
                // as "1.2M". Math.Round rounds midpoints to even, so 1250000 also gives 1.2.
                return (Math.Round(Likes/1000000.0, 1) * 1000000).ToMetric();
            }
        }
    }
}
