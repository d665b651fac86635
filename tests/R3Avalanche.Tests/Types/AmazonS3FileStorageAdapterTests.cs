/*
 * Tests the S3 file adapter's directory operations against a fake client whose bucket is a sorted
 * set of keys. Each test seeds Keys, runs one adapter call on paths built by record, and then
 * compares the whole key set. The fake answers listing, copying and batch deletion from Keys, so
 * those three calls stay in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Types
{
    public class AmazonS3FileStorageAdapterTests
    {
        /// <summary>A bucket kept in memory; a listing that finds nothing has no object list, as the SDK reads one.</summary>
        class InMemoryS3Client : AmazonS3Client
        {
            /// <summary>
            /// Ordinal ordering matches the ordinal prefix test in ListObjects. It also fixes the
            /// order Assert.Equal sees, so each expected array is written in ordinal order.
            /// </summary>
            public readonly SortedSet<string> Keys = new SortedSet<string>(StringComparer.Ordinal);

            /// <summary>
            /// The fixed credentials and region only satisfy the base constructor. The overridden
            /// calls never use them.
            /// </summary>
            public InMemoryS3Client() : base(new BasicAWSCredentials("key", "secret"), RegionEndpoint.USEast1) { }

            public override ListObjectsResponse ListObjects(ListObjectsRequest request)
            {
                var found = Keys.Where(key => key.StartsWith(request.Prefix, StringComparison.Ordinal)).Select(key => new S3Object { Key = key }).ToList();
                return new ListObjectsResponse { S3Objects = found.Count > 0 ? found : null };
            }

            public override CopyObjectResponse CopyObject(CopyObjectRequest request)
            {
                // A missing source fails with NotFound, as the service would. The source key
                // stays, so a move has to delete it separately.
                if (!Keys.Contains(request.SourceKey))
                    throw new AmazonS3Exception("NoSuchKey") { StatusCode = HttpStatusCode.NotFound };
                Keys.Add(request.DestinationKey);
                return new CopyObjectResponse();
            }

            public override DeleteObjectsResponse DeleteObjects(DeleteObjectsRequest request)
            {
                request.Objects.ForEach(key => Keys.Remove(key.Key));
                return new DeleteObjectsResponse();
            }
        }

        static FileStorageRecord record(string path)
        {
            return new FileStorageRecord(FileStorageRecordLocation.AmazonS3, path);
        }

        [Fact]
        public void CopyDirectoryPutsTheFilesUnderTheTarget()
        {
            var client = new InMemoryS3Client();
            client.Keys.UnionWith(new[] { "profiles/1/Files/", "profiles/1/Files/a.txt" });

            new AmazonS3FileStorageAdapter("bucket", client).CopyDirectory(record("profiles/1/Files"), record("profiles/2/Files"));

            // Both the directory marker key with its trailing slash and the file must appear under
            // the target, and the source keys must remain.
            Assert.Equal(new[] { "profiles/1/Files/", "profiles/1/Files/a.txt", "profiles/2/Files/", "profiles/2/Files/a.txt" }, client.Keys);
        }

        [Fact]
        public void DirectoryMoveTakesTheFilesAlong()
        {
            var client = new InMemoryS3Client();
            client.Keys.UnionWith(new[] { "profiles/old/", "profiles/old/a.txt", "profiles/old/sub/b.txt" });

            new AmazonS3FileStorageAdapter("bucket", client).DirectoryMove(record("profiles/old"), record("profiles/new"));

            // Nested keys move too, and nothing under profiles/old/ may remain.
            Assert.Equal(new[] { "profiles/new/", "profiles/new/a.txt", "profiles/new/sub/b.txt" }, client.Keys);
        }

        [Fact]
        public void ADirectoryWithNothingInItDoesNotExist()
        {
            // An empty bucket lists with a null object list, so this also checks that the adapter
            // copes with null rather than an empty list.
            Assert.False(new AmazonS3FileStorageAdapter("bucket", new InMemoryS3Client()).DirectoryExists(record("profiles/none")));
        }

        [Fact]
        public void DirectoryDeleteLeavesADirectoryWhoseNameStartsTheSame()
        {
            var client = new InMemoryS3Client();
            client.Keys.UnionWith(new[] { "profiles/Train/", "profiles/Train/a.txt", "profiles/Training/", "profiles/Training/b.txt" });

            // A bare prefix of profiles/Train would also list the profiles/Training keys. This
            // passes only if the adapter narrows the delete to the Train directory itself.
            new AmazonS3FileStorageAdapter("bucket", client).DirectoryDelete(record("profiles/Train"));

            Assert.Equal(new[] { "profiles/Training/", "profiles/Training/b.txt" }, client.Keys);
        }
    }
}
