namespace R3.Avalanche.Types
{
	/// <summary>
	/// Constants for various subdirectories that exist within of CmsPath.MyDocuments. Use AvalancheData.Directories.DataDirectory
	/// to determine the absolute path for the data directories.
	/// </summary>
	public class PathConstants
	{
		/// <summary>
		/// Folder names only, relative to the data directory. Renaming one changes where existing
		/// data is looked for.
		/// </summary>
		public const string DEFAULT_SCENARIO_DESIGN_PATH_SUBDIRECTORY = "Scenario Design";
		public const string DEFAULT_SESSION_SETTING_SUBDIRECTORY = "Session Setting";		
		public const string DEFAULT_PLUGINS_SUBDIRECTORY = "Plugins";
		public const string DEFAULT_SPEECH_SUBDIRECTORY = "Speech";
		public const string DEFAULT_HELP_SUBDIRECTORY = "Help";
        public const string DEFAULT_CONTENT_SUBDIRECTORY = "Content";
        public const string DEFAULT_RECORDINGS_SUBDIRECTORY = "Recordings";
        public const string DEFAULT_CACHE_SUBDIRECTORY = "Cache";
        public const string DEFAULT_SUBMISSION_UPLOAD_SUBDIRECTORY = "SubmissionUpload";
        public const string DEFAULT_CONTENT_UPLOAD_SUBDIRECTORY = "ContentUpload";
	}
}
