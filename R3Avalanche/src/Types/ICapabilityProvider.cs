/*
 * Exposes Amazon S3 and EC2 clients along with the region, credential strings and bucket names.
 * Flags report whether S3 and EC2 are usable and whether an access key exists.
 */
using Amazon.EC2;
using Amazon.S3;

namespace R3.Avalanche.Types
{
    public interface ICapabilityProvider
    {
        IAmazonS3 Amazon_S3Client { get; }
        IAmazonEC2 Amazon_EC2Client { get; }
        string Amazon_RegionName { get; }
        string Amazon_AccessKey { get; }
        string Amazon_SecretKey { get; }
        string Amazon_S3BucketName { get; }
        string Amazon_S3LogBucketName { get; }
        bool IsAmazonS3Usable { get; }
        bool IsAmazonEC2Usable { get; }
        bool IsAmazonKeyExists { get; }
    }

}
