/*
 * Reads and validates the social media inject's custom data. ValidateCustomData first requires at
 * least one of the five posts to have content. It then checks each post in turn through
 * validatePost, which skips empty posts and reports each missing field of a filled post as its own
 * error, so one post can add several errors.
 */
using Humanizer;
using R3.Avalanche.Common;
using R3.Avalanche.Extensibility;
using R3.Avalanche.Types;
using System.Linq;

namespace R3.Avalanche.Modules.Injects.SocialMedia
{
    public class SocialMediaInjectSupport : IScenarioInjectSupport
    {
        public IScenarioInjectCustomData GetCustomData(ScenarioEvent inject)
        {
            // A null inject returns null instead of throwing.
            return inject?.GetCustomData<SocialMediaInjectData>();
        }

        public void ValidateCustomData(ScenarioInjectValidationContext validation, IScenarioInjectCustomData injectCustomData)
        {
            // Any other data type, or null, passes without errors.
            var customData = injectCustomData as SocialMediaInjectData;

            if (customData != null)
            {
                if (!customData.Posts.Any(post => post.HasContent))
                {
                    validation.AddError($"{validation.InjectLongDescription} needs at least one post with content provided");
                }

                // The post number is only used in the messages; Humanizer's Ordinalize turns 1
                // into "1st" and 3 into "3rd".
                validatePost(validation, customData.PostsPlatform, customData.Post1, 1);
                validatePost(validation, customData.PostsPlatform, customData.Post2, 2);
                validatePost(validation, customData.PostsPlatform, customData.Post3, 3);
                validatePost(validation, customData.PostsPlatform, customData.Post4, 4);
                validatePost(validation, customData.PostsPlatform, customData.Post5, 5);
            }
        }

        private void validatePost(ScenarioInjectValidationContext validation, string postsPlatform, SocialMediaPost post, int postNumber)
        {
            if (post.HasContent)
            {
                if (string.IsNullOrWhiteSpace(post.ProfileName))
                {
                    validation.AddError($"{validation.InjectLongDescription} is missing a profile name in its {postNumber.Ordinalize()} post");
                }

                if (string.IsNullOrWhiteSpace(post.SenderLocation))
                {
                    validation.AddError($"{validation.InjectLongDescription} is missing a sender location in its {postNumber.Ordinalize()} post");
                }

                // HasContent counts an ImageContentId made only of spaces as an image, but this
                // check does not, so such a post still gets this error.
                if (string.IsNullOrWhiteSpace(post.MessageText) && string.IsNullOrWhiteSpace(post.ImageContentId))
                {
                    validation.AddError($"{validation.InjectLongDescription} needs either message text or an image to be provided in its {postNumber.Ordinalize()} post");
                }

                // This applies only to the PlatformInstagram id, compared case-sensitively; the
                // second argument adds a longer explanation to the error.
                if (postsPlatform == SocialMediaInjectConstants.PlatformInstagram && string.IsNullOrWhiteSpace(post.ImageContentId))
                {
                    validation.AddError(
                        $"{validation.InjectLongDescription} has no image attached to its {postNumber.Ordinalize()} post",
                        "Instant Photo Sharing posts require an image. Make sure any of the social media posts that contain a message also have an image provided.");
                }
            }
        }
    }
}
