// Stand-in for FluentStorage's AWS S3 blob storage (the package at this API is not served here);
// it hands on to AWSSDK.S3.
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;

namespace FluentStorage.Blobs;

public sealed class AwsS3BlobStorage : IDisposable
{
    private readonly AmazonS3Client _client;
    private readonly string _bucketName;

    internal AwsS3BlobStorage(AmazonS3Client client, string bucketName)
    {
        _client = client;
        _bucketName = bucketName;
    }

    public async Task WriteTextAsync(string key, string text, Encoding encoding)
    {
        using var stream = new MemoryStream(encoding.GetBytes(text));
        await _client.PutObjectAsync(new PutObjectRequest
        {
            BucketName = _bucketName,
            Key = key,
            InputStream = stream,
            UseChunkEncoding = false,
        });
    }

    public async Task<string?> ReadTextAsync(string key, Encoding encoding)
    {
        try
        {
            using var response = await _client.GetObjectAsync(_bucketName, key);
            using var reader = new StreamReader(response.ResponseStream, encoding);
            return await reader.ReadToEndAsync();
        }
        catch (AmazonS3Exception e) when (e.ErrorCode == "NoSuchKey")
        {
            return null;
        }
    }

    public void Dispose() => _client.Dispose();
}
