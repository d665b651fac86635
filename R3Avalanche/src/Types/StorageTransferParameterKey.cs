namespace R3.Avalanche.Types
{
    /// <summary>
    /// Grouped by prefix: one S3 key, one CloudFront key and four LocalTransferServer keys.
    /// </summary>
    public enum StorageTransferParameterKey
    {
        S3_PreSignedURL,

        CloudFront_URL,

        LocalTransferServer_FileExtension,

        LocalTransferServer_TransferId,

        LocalTransferServer_Port,

        LocalTransferServer_SecurityKey,

        // The names the launcher reads the bootstrapper service's download ticket by: the file's
        // name, then the TransferClient's transfer id, port and key.
        FileStorageRecordName = LocalTransferServer_FileExtension,
        BootstrapperServiceFileToken = LocalTransferServer_TransferId,
        BootstrapperServicePort = LocalTransferServer_Port,
        BootstrapperServiceDisclosedPassword = LocalTransferServer_SecurityKey,
    }
}
