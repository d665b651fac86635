using R3.Avalanche.Types;

namespace R3.Avalanche.Client
{
	/// <summary>
	/// Parameters to pass to an uplaod content thread.
	/// </summary>
	public class UploadRequest
	{   
        /// <summary>
        /// All three values are fixed at construction by private setters. The upload worker passes
        /// FileDetailsInfo and DataFile on to the upload manager.
        /// </summary>
        public UploadRequest(UploadType uploadType, FileDetailsInfo fileDetailsInfo, string dataFile)
		{
			UploadType = uploadType;
			FileDetailsInfo = fileDetailsInfo;
			DataFile = dataFile;
		}

		/// <summary>
        /// Access to the upload type of this upload request since it will get passed
		/// to a different part of the system.
		/// </summary>
        public UploadType UploadType { get; private set; }

		/// <summary>
		/// Access to the FileDetailsInfo of this upload request since it will get passed
		/// to a different part of the system.
		/// </summary>
		public FileDetailsInfo FileDetailsInfo { get; private set; }

		public string DataFile { get; private set; }
	}
}
