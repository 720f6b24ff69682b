// Stand-in for FluentStorage's AWS S3 blob storage (the package at this API is not served here);
// it hands on to AWSSDK.S3.
using FluentStorage.Blobs;

namespace FluentStorage;

public static class StorageFactory
{
    public static BlobStorageFactory Blobs { get; } = new();
}
