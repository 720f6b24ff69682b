// Stand-in for FluentStorage's AWS S3 blob storage (the package at this API is not served here);
// it hands on to AWSSDK.S3.
using Amazon;
using Amazon.Runtime;
using Amazon.S3;

namespace FluentStorage.Blobs;

public sealed class BlobStorageFactory
{
    public AwsS3BlobStorage AwsS3(string accessKey, string secretKey, string sessionToken,
        string bucketName, string region, string serviceUrl)
    {
        AWSCredentials credentials = string.IsNullOrEmpty(sessionToken)
            ? new BasicAWSCredentials(accessKey, secretKey)
            : new SessionAWSCredentials(accessKey, secretKey, sessionToken);
        var config = new AmazonS3Config
        {
            RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED,
            ResponseChecksumValidation = ResponseChecksumValidation.WHEN_REQUIRED,
        };
        if (!string.IsNullOrEmpty(serviceUrl))
        {
            config.ServiceURL = serviceUrl;
            config.ForcePathStyle = true;
            config.AuthenticationRegion = region;
        }
        else
        {
            config.RegionEndpoint = RegionEndpoint.GetBySystemName(region);
        }
        return new AwsS3BlobStorage(new AmazonS3Client(credentials, config), bucketName);
    }
}
