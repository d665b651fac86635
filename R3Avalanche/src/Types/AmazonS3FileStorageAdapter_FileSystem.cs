/*
 * Maps file-system operations onto one S3 bucket: each record's DirPath is used as an object key,
 * and a "directory" is a key prefix ending in '/', optionally marked by an empty object that
 * CreateDirectory writes. The listing helpers return the objects from a single ListObjects call,
 * and the directory methods use them to check, copy, delete or size directories; DirectoryMove
 * chains CopyDirectory and DirectoryDelete. GetFile downloads to a temp file and can reuse or fill
 * a machine cache keyed by file name, ETag and length. Transfer tickets carry presigned URLs that
 * expire after three minutes, plus a CloudFront URL when the bucket has an alias. The bucket name,
 * client and cache manager are set once in the constructor and shared by every method.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using R3.Avalanche.Utils;

#endregion


namespace R3.Avalanche.Types {

	/// <summary>
	/// 
	/// </summary>
	public partial class AmazonS3FileStorageAdapter : IFileStorageAdapter {

		#region Private Variables

		/// <summary>
		/// Every request targets this bucket; copies use it as both source and destination, and
		/// GetDownloadTransferParameter looks it up in the CloudFront alias table.
		/// </summary>
		private string bucketName;
		private AmazonS3Client s3Client;
		/// <summary>
		/// Created in the constructor under a fixed name; only GetFile reads from or writes to it.
		/// </summary>
		private MachineCacheManager cacheManager;

		#endregion

		#region Constructor

		/// <summary>
		/// 
		/// </summary>
		/// <param name="bucketName"></param>
		/// <param name="s3client"></param>
		public AmazonS3FileStorageAdapter(string bucketName, AmazonS3Client s3client) {
			this.bucketName = bucketName;
			this.s3Client = s3client;

			cacheManager = new MachineCacheManager("S3FileManagerCache");
		}

		#endregion

		#region Public Members

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public bool FileExists(FileStorageRecord record) {
			// Existence is probed with a metadata request, so no body is fetched; a NotFound
			// status maps to false, and any other S3 error is rethrown to the caller.
			try {
				getObjectMetadata(record.DirPath);
				return true;
			}
			catch (AmazonS3Exception e) {
				if (e.StatusCode == HttpStatusCode.NotFound) {
					return false;
				}
				else {
					throw;
				}
			}
		}

		private GetObjectMetadataResponse getObjectMetadata(string object_key) {
			GetObjectMetadataRequest request = new GetObjectMetadataRequest {
				BucketName = bucketName,
				Key = object_key
			};
			return s3Client.GetObjectMetadata(request);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public bool DirectoryExists(FileStorageRecord record) {
			// Normalizing to exactly one trailing slash makes "a/b" and "a/b/" both become the
			// prefix "a/b/", so a sibling key such as "a/bc" is not matched; any object under the
			// prefix, including the marker, counts as existence.
			string directoryKey = record.DirPath.TrimEnd('/') + "/";
			return (getAllObjectsAtDirectory(directoryKey).Count > 0);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public bool IsDirectoryEmpty(FileStorageRecord record) {
			string directoryKey = record.DirPath.TrimEnd('/') + "/";
			// Exactly one object under the prefix is taken to mean empty, on the rule that the
			// only key left is the "dir/" marker object written by CreateDirectory.
			return (getAllObjectsAtDirectory(directoryKey).Count == 1);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public void DirectoryDelete(FileStorageRecord record) {
			// The listing includes the directory marker itself, so the marker is deleted along
			// with its contents.
			List<string> filepaths = getAllObjectsAtDirectory(record.DirPath.TrimEnd('/') + "/").ConvertAll(obj => obj.Key);

			// Reverse sort by longest filename
			filepaths.Sort(sortByLongestFilename);

			// Don't work on nothing.
			if (filepaths.Count == 0)
				return;

			// All keys go into a single batch request; after the longest-first sort, nested keys
			// such as "d/sub/f.txt" come before the "d/" marker.
			DeleteObjectsRequest deleteRequest = new DeleteObjectsRequest();
			deleteRequest.BucketName = bucketName;
			filepaths.Foreach(deleteRequest.AddKey);

			s3Client.DeleteObjects(deleteRequest);
		}

		/// <summary>
		/// A null S3Objects list is replaced by an empty list so that callers can read Count
		/// without a null check.
		/// </summary>
		private List<S3Object> getAllObjectsAtDirectory(string path) {
			ListObjectsRequest request = new ListObjectsRequest() {
				BucketName = this.bucketName,
				Prefix = path
			};
			ListObjectsResponse response = s3Client.ListObjects(request);
			return response.S3Objects ?? new List<S3Object>();
		}

		/// <summary>
		/// The result is positive when the second key is longer, which places longer keys first;
		/// for "d/a/b" against "d/" it returns 2 - 5 = -3, so "d/a/b" sorts ahead.
		/// </summary>
		private static int sortByLongestFilename(string filename1, string filename2) {
			return filename2.Length - filename1.Length;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fromRecord"></param>
		/// <param name="toRecord"></param>
		/// <returns></returns>
		public void DirectoryMove(FileStorageRecord fromRecord, FileStorageRecord toRecord) {
			// The copy runs before the delete, so if CopyDirectory throws, the source directory is
			// left in place.
			CopyDirectory(fromRecord, toRecord);

			DirectoryDelete(fromRecord);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public void CreateEmptyFile(FileStorageRecord record) {
			// A zero-length local file is created and uploaded through FilePath, so the resulting
			// object has an empty body.
			string tempFile = FileUtils.GetTempFileName();
			using (File.Open(tempFile, FileMode.Create)) { }

			PutObjectRequest s3Request = new PutObjectRequest() {
				BucketName = bucketName,
				Key = record.DirPath,
				FilePath = tempFile
			};

			s3Client.PutObject(s3Request);

			tempFile.FileDelete();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <param name="consumablePluginFile"></param>
		public void SaveFile(FileStorageRecord record, string consumablePluginFile) {
			// The upload goes through TransferUtility using the caller's local file path as the
			// source.
			TransferUtilityUploadRequest request = new TransferUtilityUploadRequest() {
				BucketName = bucketName,
				FilePath = consumablePluginFile,
				Key = (record.DirPath)
			};

			// This assignment changes the process-wide default proxy for every later WebRequest,
			// not only this upload.
			WebRequest.DefaultWebProxy = null;
			TransferUtility transferUtility = new TransferUtility(s3Client);
			transferUtility.Upload(request);

			// The caller's local file is deleted once the upload returns, so callers must not rely
			// on it afterwards.
			consumablePluginFile.FileDelete();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <param name="useCache"></param>
		/// <returns></returns>
		public string GetFile(FileStorageRecord record, bool useCache) {

			string filepath;
			GetObjectRequest request = new GetObjectRequest() {
				BucketName = bucketName,
				Key = record.DirPath
			};

			GetObjectResponse response = null;
			try {
				// The profiler times only the GetObject call, not the cache lookup or the stream
				// write.
				using (new SpeedProfiler("AmazonS3FileStorageAdapter.GetFile() - Getting file from Amazon")) {
					response = s3Client.GetObject(request);
				}

				long byteLength = response.ContentLength;
				// S3 returns the ETag wrapped in double quotes, so they are stripped before the
				// value is used in the cache key.
				string eTagMD5 = response.ETag.Trim('"');
				string fileName = response.Key.TrimEnd('/');

				// The cache name is the last path segment after any trailing slash is trimmed; for
				// example, "plugins/x/app.zip" gives "app.zip" and "a/b/" gives "b".
				MachineCacheKey cacheKey = new MachineCacheKey(fileName.Substring(fileName.LastIndexOf('/') + 1), eTagMD5, byteLength);

				// Check our cache

				string cacheFile = null;
				// The cache is only consulted when useCache is set; otherwise cacheFile stays
				// null.
				if (useCache) {
					cacheFile = cacheManager.GetCacheFile(cacheKey);
				}

				filepath = FileUtils.GetTempFileName();

				// On a hit the cached copy is duplicated into a fresh temp path, so the caller
				// owns its file and the cache entry is never handed out directly; the response
				// body is left unread.
				if (FileUtils.FileExists(cacheFile)) {
					File.Copy(cacheFile, filepath, true);
					cacheFile.CopyTimeDetails(filepath);
				}
				else {
					// On a miss the object body is streamed to the temp file, and that file is
					// registered in the cache only if caching was requested.
					response.WriteResponseStreamToFile(filepath);

					if (useCache) {
						cacheManager.SetCacheFile(cacheKey, filepath);
					}
				}
			}
			finally {
				// The response is disposed whether the download succeeds or throws; the returned
				// temp path belongs to the caller.
				if (response != null) {
					response.Dispose();
					response = null;
				}
			}

			return filepath;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public long GetFileLength(FileStorageRecord record) {
			// Only metadata is requested, so the length comes from the object's headers without
			// downloading its body.
			GetObjectMetadataRequest request = new GetObjectMetadataRequest() {
				BucketName = bucketName,
				Key = record.DirPath
			};

			return s3Client.GetObjectMetadata(request).ContentLength;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fromRecord"></param>
		/// <param name="toRecord"></param>
		/// <returns></returns>
		public void CopyFile(FileStorageRecord fromRecord, FileStorageRecord toRecord) {
			string path_from = fromRecord.DirPath;
			string path_to = toRecord.DirPath;

			copyFile(path_from, path_to);
		}

		/// <summary>
		/// The copy runs server side within the same bucket, so no data passes through this
		/// machine.
		/// </summary>
		private void copyFile(string s3_path_from, string s3_path_to) {
			CopyObjectRequest request = new CopyObjectRequest();
			request.SourceBucket = bucketName;
			request.SourceKey = s3_path_from;
			request.DestinationBucket = bucketName;
			request.DestinationKey = s3_path_to;

			s3Client.CopyObject(request);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public void DeleteFile(FileStorageRecord record) {
			string path = record.DirPath;

			DeleteObjectRequest request = new DeleteObjectRequest() {
				BucketName = bucketName,
				Key = path
			};

			s3Client.DeleteObject(request);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public StorageTransferTicket GetUploadTransferParameter(FileStorageRecord record) {
			// The presigned PUT URL is built from the same three-minute request helper and stored
			// under S3_PreSignedURL.
			GetPreSignedUrlRequest presignRequest = createPresignedURLRequest(record.DirPath, HttpVerb.PUT);
			string presignedURI = s3Client.GetPreSignedURL(presignRequest);

			StorageTransferTicket ticket = new StorageTransferTicket(TransferDirectionType.Upload, FileStorageRecordLocation.AmazonS3);
			ticket.Parameters[StorageTransferParameterKey.S3_PreSignedURL] = presignedURI;

			return ticket;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public StorageTransferTicket GetDownloadTransferParameter(FileStorageRecord record) {
			StorageTransferTicket ticket = new StorageTransferTicket(TransferDirectionType.Download, FileStorageRecordLocation.AmazonS3);

			// The null-coalescing keeps the alias lookup from receiving a null bucket name.
			if (ObnotixAmazonS3CloudFrontAlias.CloudFrontURLPerBucketName.ContainsKey(this.bucketName ?? "")) {
				string cloudFrontURLBase = ObnotixAmazonS3CloudFrontAlias.CloudFrontURLPerBucketName[this.bucketName].TrimEnd('/');
				string dirPath = record.DirPath.TrimStart('/');
				// Slashes are trimmed on both sides so exactly one separator joins them; a base of
				// "h/" and a path of "/a/b.zip" become "h" and "a/b.zip".
				string cloudFrontURL = string.Format("http://{0}/{1}", cloudFrontURLBase, dirPath);

				ticket.Parameters[StorageTransferParameterKey.CloudFront_URL] = cloudFrontURL;
			}

			// We still always generate a backup presigned URL from S3, since all URLs must be able to be fetched within the server's IP
			GetPreSignedUrlRequest presignRequest = createPresignedURLRequest(record.DirPath, HttpVerb.GET);
			string presignedURI = s3Client.GetPreSignedURL(presignRequest);
			ticket.Parameters[StorageTransferParameterKey.S3_PreSignedURL] = presignedURI;

			return ticket;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public void CreateDirectory(FileStorageRecord record) {
			// The marker key always ends in one slash; it is this empty object that
			// IsDirectoryEmpty counts as the single entry.
			string dirname = record.DirPath.TrimEnd('/') + "/";

			PutObjectRequest request = new PutObjectRequest() {
				BucketName = this.bucketName,
				Key = dirname,
				ContentBody = string.Empty, // Only the '/' is used for reference
				StorageClass = S3StorageClass.Standard,
				ServerSideEncryptionMethod = ServerSideEncryptionMethod.None
			};

			s3Client.PutObject(request);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fromDirectory"></param>
		/// <param name="targetLocation"></param>
		public void CopyDirectory(FileStorageRecord fromDirectory, FileStorageRecord targetLocation) {
			// The relative part is cut using the raw DirPath length, so from "src/" the key
			// "src/a/f.txt" yields "a/f.txt", which is written to "dst/a/f.txt"; both records
			// therefore need the same trailing-slash form, and the marker "src/" itself copies to
			// "dst/".
			foreach (S3Object obj in getAllObjects(fromDirectory)) {
				string part = obj.Key.Substring(fromDirectory.DirPath.Length);
				string sourceKey = targetLocation.DirPath + part;

				copyFile(obj.Key, sourceKey);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public async Task<long> GetDirectorySizeAsync(FileStorageRecord record) {
			// The sizes of all listed objects are summed, with a null Size counted as 0; empty
			// directory markers add nothing.
			long totalFileSize = 0;

			ListObjectsRequest request = new ListObjectsRequest() {
				Prefix = record.DirPath.TrimEnd('/') + "/",
				BucketName = bucketName
			};
			ListObjectsResponse response = await s3Client.ListObjectsAsync(request);
			foreach (S3Object obj in response.S3Objects ?? new List<S3Object>()) {
				totalFileSize += obj.Size ?? 0;
			}
			return totalFileSize;
		}

		/// <summary>
		/// This applies the same normalized prefix rule as the other directory methods and returns
		/// the objects from a single listing.
		/// </summary>
		private IEnumerable<S3Object> getAllObjects(FileStorageRecord fromDirectory) {
			ListObjectsRequest request = new ListObjectsRequest() {
				Prefix = fromDirectory.DirPath.TrimEnd('/') + "/",
				BucketName = bucketName
			};
			ListObjectsResponse response = s3Client.ListObjects(request);
			return response.S3Objects ?? new List<S3Object>();
		}

		/// <summary>
		/// Expiry is the local current time plus three minutes; after that, both upload and
		/// download presigned URLs are rejected.
		/// </summary>
		private GetPreSignedUrlRequest createPresignedURLRequest(string s3Path, HttpVerb verb) {
			GetPreSignedUrlRequest request = new GetPreSignedUrlRequest() {
				BucketName = bucketName,
				Key = s3Path,
				Expires = DateTime.Now.AddMinutes(3),
				Verb = verb
			};

			return request;
		}

		#endregion

	}

}
