using System.Collections.Generic;
using System.IO;
using R3.Avalanche.Types;
using System;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Tracks temporary files that are spawned from an application per feature, so
	/// that they may be deleted when a feature ends. This is useful to ensure no temp
	/// files are left lying around when they are no longer needed.
	/// </summary>
	public class TempFileTracker
	{
		/// <summary>
		/// These two maps mirror each other: feature to files, and file to features. A file
		/// registered by several features is only deleted when its last owner is cleaned up.
		/// </summary>
		private static Dictionary<string, Set<string>> trackedFilesPerFeature = new Dictionary<string, Set<string>>();
		private static Dictionary<string, Set<string>> featureIdsPerTempFile = new Dictionary<string, Set<string>>();

		// special feature identifier that contains all "application persistent" tracked files
		private const string FEATURE_APPLICATION_PERSISTENT = "_persist";

		public static void RegisterTempFile( string featureId, string filename )
		{
			// Files that are not temp files are ignored, so this class never tracks or deletes
			// them.
			if ( !FileUtils.IsTempFile( filename ) ) return;

			// globally per feature
			if ( !trackedFilesPerFeature.ContainsKey( featureId ) )
			{
				trackedFilesPerFeature[ featureId ] = new Set<string>();
			}
			trackedFilesPerFeature[ featureId ].Include( filename );

			// for lookup of features controlling to a temp file
			if ( !featureIdsPerTempFile.ContainsKey( filename ) )
			{
				featureIdsPerTempFile[ filename ] = new Set<string>();
			}
			featureIdsPerTempFile[ filename ].Include( featureId );
		}

		/// <summary>
		/// Use this when the file should remain available for the entirety of a
		/// an Avalanche session - i.e. the application did not spawn it, the
		/// user did, but the application may now try to be 'smart' about deleting it
		/// when it knows they don't need it anymore. This may also be used when
		/// the application itself creates a file that is application scope (e.g. a log file only
		/// deleted on exit)
		/// </summary>
		public static void RegisterPersistentTempFile( string filename )
		{
			RegisterTempFile( FEATURE_APPLICATION_PERSISTENT, filename );
		}

		public static void UnregisterTempFile( string featureId, string filename )
		{
			// Persistent registrations must outlive every feature, so removing one of them
			// individually is refused.
			if ( featureId == FEATURE_APPLICATION_PERSISTENT )
			{
				throw new ArgumentException( "You should never unregister an application persistent temp file" );
			}

			if ( trackedFilesPerFeature.ContainsKey( featureId ) )
			{
				trackedFilesPerFeature[ featureId ].Exclude( filename );
				if ( trackedFilesPerFeature[ featureId ].Count == 0 )
				{
					trackedFilesPerFeature.Remove( featureId );
				}
			}
			// This runs even when the feature has no file set, so the reverse map still drops this
			// owner.
			removeTaskForFilename( featureId, filename );
		}

		/// <summary>
		/// Drops the file's whole entry once no owner remains, so isFileOnlyTrackedForFeature sees
		/// accurate counts.
		/// </summary>
		private static void removeTaskForFilename( string featureId, string filename )
		{
			if ( featureIdsPerTempFile.ContainsKey( filename ) )
			{
				featureIdsPerTempFile[ filename ].Exclude( featureId );
				if ( featureIdsPerTempFile[ filename ].Count == 0 )
				{
					featureIdsPerTempFile.Remove( filename ); // dump the whole key
				}
			}
		}

		public static void DeleteAllTrackedFilesForFeature( string featureId )
		{
			if ( trackedFilesPerFeature.ContainsKey( featureId ) )
			{
				foreach ( string filename in trackedFilesPerFeature[ featureId ] )
				{
					// A file shared with another feature, or also registered as persistent, has
					// two owners and survives. Only this feature's ownership of it is removed.
					if ( isFileOnlyTrackedForFeature( featureId, filename ) )
					{
						// if this feature is the only thing tracking this file - delete it
						try
						{
							File.Delete( filename );
						}
						catch
						{
							// just ignore any errors on the deletion
						}
					}
					// This changes the reverse map, not the set being enumerated, so the foreach
					// stays valid.
					removeTaskForFilename( featureId, filename );
				}
				trackedFilesPerFeature.Remove( featureId );
			}
		}

		private static bool isFileOnlyTrackedForFeature( string featureId, string filename )
		{
			// A count of 1 together with Contains means this feature is the sole owner.
			return featureIdsPerTempFile.ContainsKey( filename ) && featureIdsPerTempFile[ filename ].Count == 1 && featureIdsPerTempFile[ filename ].Contains( featureId );
		}

		public static bool IsFilePersistent( string filename )
		{
			return trackedFilesPerFeature.ContainsKey( FEATURE_APPLICATION_PERSISTENT ) && trackedFilesPerFeature[ FEATURE_APPLICATION_PERSISTENT ].Contains( filename );
		}

		/// <summary>
		/// This may be called at shutdown to prevent cleanup operations trying to delete files listed in here
		/// because they are having their last few gasps, and thus may not complete properly.
		/// </summary>
		public static void ClearTrackedFiles()
		{
			// The files are forgotten, not deleted.
			featureIdsPerTempFile.Clear();
			trackedFilesPerFeature.Clear();
		}
	}

	/// <summary>
	/// Defines an owner of a temporary file (i.e. someone responsible for its cleanup). The name should be a human-readable string
	/// which identifies the originating code area, but it should be invariant and always be the same name if called multiple times,
	/// not locale-specific, and without spaces or other characters that would normally need quotation marks surrounding it.
	/// </summary>
	public class TempFileOwner
	{
		public static string VideoWizard = "VideoWizard";
		public static string MediaComposer = "MediaComposer";
		public static string MediaComposerConversion = "MediaComposerConversion";
		public static string VideoPlayer = "VideoPlayer";
		public static string SlideshowPlayer = "SlideshowPlayer";
	}
}
