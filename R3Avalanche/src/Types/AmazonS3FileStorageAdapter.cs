/*
 * Holds S3ClientState, which pairs an AmazonS3Client with a start time. It also holds part of
 * AmazonS3FileStorageAdapter, whose nested static class maps an S3 bucket name to the CloudFront
 * host name that serves it.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Timers;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using R3.Avalanche.Utils;

#endregion

namespace R3.Avalanche.Types {
	/// <summary>
	/// 
	/// </summary>
	internal class S3ClientState {
		/// <summary>
		/// 
		/// </summary>
		public AmazonS3Client Client {
			get;
			set;
		}
		/// <summary>
		/// 
		/// </summary>
		public DateTime StartTime {
			get;
			set;
		}
	}


	/// <summary>
	/// 
	/// </summary>
	public partial class AmazonS3FileStorageAdapter : IFileStorageAdapter {

		#region Obnotix Amazon CloudFront Alias

		private static class ObnotixAmazonS3CloudFrontAlias {
			public static Dictionary<string,string> CloudFrontURLPerBucketName {
				get {
					// A new dictionary is built on every read, so a caller that changes its copy
					// does not affect later lookups.
					return new Dictionary<string, string>() {
						{ "avalanche-cloud-public", "cdn1.content-mirror.example"}
					};
				}
			}
		}

		#endregion
	}
}
