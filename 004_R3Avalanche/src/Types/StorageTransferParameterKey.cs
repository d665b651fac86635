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
    }
}
