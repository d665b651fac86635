/*
 * Holds a set of Amazon credentials, two bucket names and a region name, reports from them which
 * Amazon services can be used, and builds the S3 and EC2 clients on first access and reuses them
 * afterwards. The key, secret and bucket properties are only set in the constructor, so a cached
 * client never goes stale against them.
 */
using System;
using System.Linq;
using Amazon;
using Amazon.EC2;
using Amazon.S3;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Provides an implementation of the ICapabilityProvider interface. This class should not be 
    /// inherited from nor used directly in production - it only provides a ballbox implementation for
    /// testing purposes.
    /// </summary>
    [Serializable]
    public class CapabilityProvider : ICapabilityProvider
    {
        public string Amazon_RegionName { get; private set; }

        public string Amazon_AccessKey { get; private set; }
        public string Amazon_SecretKey { get; private set; }

        public string Amazon_S3BucketName { get; private set; }
        public string Amazon_S3LogBucketName { get; private set; }

        /// <summary>
        /// Marked non-serialized so a deserialized copy starts with no clients; the getters below
        /// then build fresh ones from the serialized keys on first use.
        /// </summary>
        [NonSerialized]
        private IAmazonS3 cachedS3Client;
        [NonSerialized]
        private IAmazonEC2 cachedEC2Client;

        /// <summary>
        /// Empty keys and bucket names make every usability flag below false.
        /// </summary>
        public CapabilityProvider()
            :this("", "", "", "", RegionEndpoint.USEast1.SystemName)
        {
            
        }

        public CapabilityProvider(string accessKey,
                                  string secretKey, 
                                  string s3BucketName,
                                  string s3LogBucketName,
                                  string amazonRegionName)
        {
            // Null arguments become empty strings so the string.IsNullOrEmpty checks treat null
            // and empty alike; the region name is stored as given.
            Amazon_AccessKey = accessKey ?? "";
            Amazon_SecretKey = secretKey ?? "";
            Amazon_S3BucketName = s3BucketName ?? "";
            Amazon_S3LogBucketName = s3LogBucketName ?? "";
            Amazon_RegionName = amazonRegionName;
        }

        #region ICapabilityProvider Members

        /// <summary>
        /// Both the access key and the secret key must be non-empty; the EC2 and key flags rest on
        /// this alone, while S3 also needs a bucket name.
        /// </summary>
        private bool isAmazonKeyAccessExists
        {
            get
            {
                return !string.IsNullOrEmpty(Amazon_AccessKey) && !string.IsNullOrEmpty(Amazon_SecretKey);
            }
        }
        public bool IsAmazonEC2Usable
        {
            get { return isAmazonKeyAccessExists; }
        }

        public bool IsAmazonKeyExists
        {
            get { return isAmazonKeyAccessExists; }
        }

        public bool IsAmazonS3Usable
        {
            get { return isAmazonKeyAccessExists && !string.IsNullOrEmpty(Amazon_S3BucketName); }
        }

        public IAmazonS3 Amazon_S3Client
        {
            get
            {
                if (cachedS3Client == null)
                {
                    // The S3 client is configured with the USEast1 endpoint whatever
                    // Amazon_RegionName holds; only the EC2 client below uses the stored region.
                    AmazonS3Config config = new AmazonS3Config
                        {
                            ServiceURL = "s3.amazon.com", 
                            RegionEndpoint = RegionEndpoint.USEast1
                        };

                    cachedS3Client = new AmazonS3Client(Amazon_AccessKey, Amazon_SecretKey, config);
                }

                return cachedS3Client;
            }
        }

        public IAmazonEC2 Amazon_EC2Client
        {
            get
            {
                if (cachedEC2Client == null)
                {
                    cachedEC2Client = new AmazonEC2Client(Amazon_AccessKey, Amazon_SecretKey, AmazonEC2Utils.GetRegionByName(Amazon_RegionName));
                }

                return cachedEC2Client;
            }
        }
        #endregion
    }
}
