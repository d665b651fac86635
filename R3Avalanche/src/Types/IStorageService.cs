using System.ServiceModel;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// A service for reading and writing ContentF's from and to local or R3 'cloud' storage services.
	/// </summary>
	public interface IStorageService : IAvalancheServiceInternal, IAvailabilityTestable, IStorageServiceWCF
	{
		/// <summary>
		/// Declared outside IStorageServiceWCF, so it is not a service operation. It can only be
		/// read or set on the local object, never over the network contract.
		/// </summary>
		TransferServer TransferServer { get; set; }

	}

	/// <summary>
	/// Implement contract over network
	/// </summary>
	[ServiceContract]
	public interface IStorageServiceWCF
	{
		/// <summary>
		/// Get an authenticated identification string that can be used to access the resource on a remote storage location.
		/// </summary>
		[OperationContract]
		string Remote_DownloadFromStorage(string login, ContentFileStorageLocation storageLocation);

		/// <summary>
		/// Get an authenticated identification string that can be used to access the resource on a remote storage location.
		/// </summary>
		[OperationContract]
		string Remote_UploadToStorage(string login, ContentFileStorageLocation storageLocation);

		/// <summary>
		/// Upload the file to some sort of storage service, using and deleting the given file, and
		/// return a hastily sQLLified identifier that can be used later to segregate resource instances.
		/// </summary>
		[OperationContract]
		void LocalOnly_Upload(string login, ContentFileStorageLocation storageLocation, string consumableLocalFile);

		/// <summary>
		/// Download a resource from the local area to a local file (IN THE TEMP INBOX ALWAYS) and give back its filename
		/// </summary>
		[OperationContract]
		string LocalOnly_Download(string login, ContentFileStorageLocation storageLocation);

		/// <summary>
		/// Copy the content from source to destination.
		/// </summary>
		/// <param name="source">source location to copy from</param>
		/// <param name="destination">destination location to copy to</param>
		[OperationContract]
		void CopyContent(ContentFileStorageLocation source, ContentFileStorageLocation destination);

		/// <summary>
		/// Delete the directory contents:
		/// 
		/// Example:
		/// GetDirectory(ContentType.Exercise, "Scenario_Folder/Resource Group/my-upload-page")
		/// gets everything in the my-upload-page, i.e. resource directory.
		/// </summary>
		[OperationContract]
		void DeleteContent(ContentFileStorageLocation storageLocation);

		/// <summary>
		/// BEWARE!!! THIS IS A STAND-ALONE METHOD!!!
		/// CALLS TO THIS WILL BREAK IN CLIENT-SERVER NETWORKS!!!
		/// 
		/// When running in client-server, it's here to write a a file that has been locked on the
		/// outside but is to be moved later.
		/// </summary>
		[OperationContract]
		void StandaloneOnly_SetContent(ContentFileStorageLocation storageLocation, string consumableLocalFile);

		/// <summary>
		/// BEWARE!!! THIS IS A STAND-ALONE METHOD!!!
		/// CALLS TO THIS WILL BREAK IN CLIENT-SERVER NETWORKS!!!
		/// 
		/// When used on Exercise content, the filename should begin with one of the
		/// backslash prefixed folder headers, like "\media\" or "\document\",
		/// so that the system knows which area the content file lives in.
		/// 
		/// Within the workspace, files are locked by the workspace for reading
		/// if workspace documents reference them, so that the UI doesn't change out
		/// from underneath the user.
		/// 
		/// When running in client-server, it's here to copy a file out of a locked workspace
		/// into a local file area.
		/// 
		/// The returned filename is the local user's resource file. This filename
		/// will not be stored anywhere - it is the caller's responsibility to keep track of
		/// this value for a bit, since it's the mechanism for getting at the temporary file
		/// until the next exercise session comes along. In the case where one is only around,
		/// your application can just cache this returned value.
		/// 
		/// An embedded editor calls this with overrideFilename as "\media\story.flow" which might be what's shown in the UI
		/// as a full local path ending in "\media\story.flow" ...but at runtime, that file
		/// won't be there since the exercise content has been zipped in a .exe file...so this function will go ahead and look
		/// down in the .exe file to fetch the content for use during the editor session. This is cool because it allows us to provide
		/// default content without slowing down the layers simulation app to fish around the raw disk for and deploy the default files,
		/// and also solves the multi-layer inheritence challenges.
		/// 
		/// In the client it's REQUIRED that you call this with a current package service session WITHIN A REQUIRED SCENARIO ID CONTEXT
		/// appropriate; in stand-alone, if the entry is not in the zip and is not in the Operations area, this throws FileNotFoundException
		/// in both cases.
		/// 
		/// When not running in client-server, this method just returns the actual current value of the 'filename'
		/// argument.
		/// </summary>
		/// <param name="storageLocation">The folder location of the content including name (e.g. \media\file.flow)</param>
		[OperationContract]
		string StandaloneOnly_GetContent(ContentFileStorageLocation storageLocation);

		/// <summary>
		/// Tell whether a specific content file exists in our BCP project space.
		/// </summary>
		[OperationContract]
		bool IsContentExists(ContentFileStorageLocation fileStorageLocation);

		/// <summary>
		/// Generate a composite credential bundle that can be shipped to the remote party, to use in the 'Remote' storage service calls.
		/// </summary>
		[OperationContract]
		StorageTransferTicket GetUploadTicket(ContentFileStorageLocation storageLocation);

		/// <summary>
		/// Generate a composite credential bundle that can be shipped to the remote party, to use in the 'Remote' storage service calls.
		/// </summary>
		[OperationContract]
		StorageTransferTicket GetDownloadTicket(ContentFileStorageLocation storageLocation);
	}
}
