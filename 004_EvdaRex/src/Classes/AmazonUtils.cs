using System;
using System.Collections.Generic;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;

namespace EvdaRex.Classes
{
    /// <summary>
    /// Reads and writes the files that the cloud signing jobs work on, in one S3 bucket. A folder
    /// such as "IN" or "OUT" is the key prefix "IN/" in that bucket, and a file is named by its key
    /// inside the folder.
    /// </summary>
    public class AmazonUtils
    {
        /// <summary>
        /// The names of the files ListFiles found, without the folder; null until ListFiles runs.
        /// </summary>
        public List<string> files = null;

        private readonly AmazonS3Client client;
        private readonly string bucketName;

        public AmazonUtils(Settings settings)
        {
            // Path-style addresses (endpoint/bucket/key) work with Amazon and with any
            // S3-compatible server that the endpoint setting names.
            AmazonS3Config config = new AmazonS3Config();
            config.ServiceURL = settings.AmazonServiceUrl;
            config.ForcePathStyle = true;
            client = new AmazonS3Client(settings.AmazonAccessKey, settings.AmazonSecretKey, config);
            bucketName = settings.AmazonBucketName;
        }

        /// <summary>
        /// Fills files with the names of the files directly inside folder. The empty object that
        /// marks the folder itself and the files of sub folders are left out.
        /// </summary>
        public void ListFiles(string folder)
        {
            List<string> result = new List<string>();
            ListObjectsV2Request request = new ListObjectsV2Request();
            request.BucketName = bucketName;
            request.Prefix = folder + "/";
            request.Delimiter = "/";
            ListObjectsV2Response response;
            do
            {
                response = client.ListObjectsV2(request);
                foreach (S3Object s3Object in response.S3Objects)
                    if (s3Object.Key.Length > request.Prefix.Length)
                        result.Add(s3Object.Key.Substring(request.Prefix.Length));
                request.ContinuationToken = response.NextContinuationToken;
            }
            while (response.IsTruncated);
            files = result;
        }

        /// <summary>
        /// A folder exists when any key starts with it: its marker or a file inside it.
        /// </summary>
        public bool FolderExists(string folder)
        {
            ListObjectsV2Request request = new ListObjectsV2Request();
            request.BucketName = bucketName;
            request.Prefix = folder + "/";
            request.MaxKeys = 1;
            return client.ListObjectsV2(request).KeyCount > 0;
        }

        /// <summary>
        /// Creates folder as an empty object named "folder/", as the S3 console does.
        /// </summary>
        public void CreateFolder(string folder)
        {
            PutObjectRequest request = new PutObjectRequest();
            request.BucketName = bucketName;
            request.Key = folder + "/";
            request.ContentBody = string.Empty;
            client.PutObject(request);
        }

        public void DeleteFile(string folder, string key)
        {
            client.DeleteObject(bucketName, folder + "/" + key);
        }

        public void DownloadFile(string folder, string key, string filePath)
        {
            Download(bucketName, folder + "/" + key, filePath);
        }

        public void UploadFile(string folder, string key, string filePath)
        {
            Upload(bucketName, folder + "/" + key, filePath);
        }

        /// <summary>
        /// Downloads the object that url names (an invoice's image link) to filePath.
        /// </summary>
        public void DownloadFile(string url, string filePath)
        {
            string bucket, key;
            SplitUrl(url, out bucket, out key);
            Download(bucket, key, filePath);
        }

        /// <summary>
        /// Uploads filePath to the object that url names (an invoice's return link).
        /// </summary>
        public void UploadFile(string url, string filePath)
        {
            string bucket, key;
            SplitUrl(url, out bucket, out key);
            Upload(bucket, key, filePath);
        }

        private void Download(string bucket, string key, string filePath)
        {
            using (GetObjectResponse response = client.GetObject(bucket, key))
                response.WriteResponseStreamToFile(filePath);
        }

        private void Upload(string bucket, string key, string filePath)
        {
            PutObjectRequest request = new PutObjectRequest();
            request.BucketName = bucket;
            request.Key = key;
            request.FilePath = filePath;
            client.PutObject(request);
        }

        /// <summary>
        /// Takes the bucket and key from an Amazon address in either style. Any other address is
        /// read path-style (http://host/bucket/key) and goes to the endpoint of the settings.
        /// </summary>
        private static void SplitUrl(string url, out string bucket, out string key)
        {
            Uri uri = new Uri(url);
            AmazonS3Uri s3Uri;
            if (AmazonS3Uri.TryParseAmazonS3Uri(uri, out s3Uri))
            {
                bucket = s3Uri.Bucket;
                key = s3Uri.Key;
                return;
            }
            string path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            int slash = path.IndexOf('/');
            bucket = path.Substring(0, slash);
            key = path.Substring(slash + 1);
        }
    }
}
