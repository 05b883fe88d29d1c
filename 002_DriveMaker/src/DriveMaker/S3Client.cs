/*
 * Presents one S3 bucket as a drive-like file store through the AWS SDK. Connect builds the client
 * from the settings and checks that the configured bucket exists; every other operation except
 * Disconnect and Dispose first requires that client, and Disconnect and Dispose clear it again.
 * Drive paths are turned into object keys by changing backslashes to '/' and dropping a leading
 * '/', and folders are zero-byte keys ending in '/'. Uploads store the source file's time as UTC
 * ticks under the x-amz-meta-fndate metadata key, SetDate rewrites that key, and GetDirectory
 * reads it back when PreserveFileDate is on. Renames copy each object to its new key and then
 * delete the old one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Amazon.S3.Model;
using Amazon.S3;
using System.Net;
using IChunkWriter = Host.Server.Storage.Remote.IChunkWriter;
using StorageHost = DriveMaker.S3Client;

namespace DriveMaker
{
    /// <summary>
    /// Keeps one SDK client per instance; the instance holds that client in a field and carries
    /// nothing else that is shared between calls.
    /// </summary>
    public class S3Client

    {
        protected AmazonS3Config S3Config;
        /// <summary>
        /// Assigned by Connect and set back to null by Disconnect or Dispose; each operation throws
        /// "Client is disconnected" while it is null.
        /// </summary>
        protected IAmazonS3 Client;

        protected S3Settings Settings;
        protected SiteLogger Log;
        protected StorageHost Host;
        /// <summary>
        /// Recursive and Folder are passed unchanged to every DirectoryListing that GetDirectory
        /// builds.
        /// </summary>
        protected bool Recursive;

        /// <summary>
        /// Copied into the SDK config only inside Connect, so a change takes effect at the next
        /// Connect and not on a client that already exists.
        /// </summary>
        public TimeSpan Timeout = new TimeSpan(0, 1, 0); // one minute

        protected string Folder = "";

        /// <summary>
        /// Only stores its arguments; no request is sent until Connect.
        /// </summary>
        public S3Client(S3Settings storage
          , SiteLogger logger
          , bool recursive
          , string folder
          )
        {
            Log = logger;
            Settings = storage;
            Recursive = recursive;
            Folder = folder;
        }

        /// <summary>
        /// Returns true only when the credentials can list buckets and one of them matches
        /// BucketName, ignoring case. Any exception is logged and reported as false. Client stays
        /// assigned when the listing succeeds but no bucket matches.
        /// </summary>
        public bool Connect()
        {
            bool result = false;
            try
            {
                // With no settings the method returns false and no client is created.
                if (Settings != null)
                {
                    AmazonS3Config config = new AmazonS3Config();
                    bool found_reg = false;
                    // StorageType is compared with each SDK region's system name, for example
                    // "us-east-1"; a match uses that region's standard endpoint and skips all of
                    // the custom-endpoint setup below.
                    foreach (Amazon.RegionEndpoint endpoint in Amazon.RegionEndpoint.EnumerableAllRegions)
                    {
                        if (Settings.StorageType == endpoint.OriginalSystemName)
                        {
                            found_reg = true;
                            config.RegionEndpoint = endpoint;
                            break;
                        }
                    }

                    config.Timeout = Timeout;

                    // Only reached when StorageType names no known region, so it is taken as a
                    // custom endpoint.
                    if (!found_reg)
                    {
                        config.AuthenticationRegion = Settings.AuthRegion;

                        string service = Settings.ServiceUrl;
                        if (Settings.StorageType != "s3compatible")
                        {
                            service = Settings.StorageType.Replace("http://", "").Replace("https://", "").Replace("s3://", "");
                        }
                        else if (Settings.UseSsl)
                        {
                            // The test only looks for an "htt" prefix, so a URL that already
                            // carries http or https keeps its own scheme even when that disagrees
                            // with UseSsl.
                            if (!service.StartsWith("htt"))
                            {
                                service = "https://" + service;
                            }
                        }
                        else
                        {
                            if (!service.StartsWith("htt"))
                            {
                                service = "http://" + service;
                            }
                        }

                        if (Settings.UseSsl)
                        {
                            if (!service.StartsWith("htt"))
                            {
                                service = "https://" + service;
                            }
                        }
                        else
                        {
                            if (!service.StartsWith("htt"))
                            {
                                service = "http://" + service;
                            }
                        }

                        config.ServiceURL = service;
                        // Path style puts the bucket name in the URL path rather than in the host
                        // name.
                        config.ForcePathStyle = Settings.ForcePathStyle;

                        // The older signature version 2 with HMAC-SHA1 is used only for custom
                        // endpoints that have UseV4Signature turned off.
                        if (!Settings.UseV4Signature)
                        {
                            config.SignatureVersion = "2";
                            config.SignatureMethod = Amazon.Runtime.SigningAlgorithm.HmacSHA1;
                        }
                    }

                    // create the connection
                    string key = KeyProtector.Decrypt(Settings.SecretAccessKey);
                    // The stored secret goes through KeyProtector.Decrypt before the SDK receives
                    // it.
                    Client = new AmazonS3Client(Settings.AccessKeyId, key, config);

                    // list all of the buckets (will produce an error if wrong key)
                    ListBucketsResponse response = Client.ListBuckets();
                    // The bucket list also works as the credential check: bad keys throw here and
                    // end up in the catch below.
                    foreach (S3Bucket b in response.Buckets)
                    {
                        if (String.Equals(b.BucketName, Settings.BucketName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The exception is not rethrown, so a caller sees
                // nothing but the false result.
                Log.WriteLine("Error connecting to S3: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns the response body stream for the caller to read and dispose. The result is null
        /// when the status is not OK, and exceptions are logged and then rethrown.
        /// </summary>
        public Stream OpenRead(string path)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }

            Stream result = null;

            // Turns a drive path into a key, so "\docs\a.txt" becomes "docs/a.txt"; only one
            // leading '/' is removed.
            path = path.Replace('\\', '/');
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }

            try
            {
                var response = Client.GetObject(Settings.BucketName, path);
                if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    result = response.ResponseStream;
                }

            }
            catch (Exception ex)
            {
                Log.WriteLine("Error opening: " + path + ": " + ex.Message);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Stream.Null creates an empty object. A stream whose Length can be read goes up in one
        /// PutObject. Any other stream is uploaded in multipart parts of 6 MiB, each of which
        /// passes through file.WriteChunk. The input stream is returned and is not closed.
        /// </summary>
        public Stream WriteStream(IChunkWriter file, string path, Stream stream, long filesize, DateTime dt)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }
            path = path.Replace('\\', '/');
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            if (stream != Stream.Null)
            {

                bool seekable = false;

                // Whether the stream can be sought is tested by reading Length; any exception
                // counts as not seekable.
                try
                {
                    var ss = stream.Length;
                    seekable = true;
                }
                catch
                {
                    seekable = false;
                }

                if (!seekable)
                {
                    Log.WriteLine("Uploading: " + path);

                    var initRequest = new Amazon.S3.Model.InitiateMultipartUploadRequest()
                    {
                        BucketName = Settings.BucketName,
                        Key = path
                    };
                    // The file time is stored as UTC ticks in decimal, the same format that
                    // SetDate writes and GetDirectory parses.
                    initRequest.Metadata.Add("x-amz-meta-fndate", dt.ToUniversalTime().Ticks.ToString());
                    // StorageClass is looked up by name from the settings string, and AES256
                    // server-side encryption is requested only when the setting is on.
                    initRequest.StorageClass = Amazon.S3.S3StorageClass.FindValue(Settings.StorageClass);
                    if (Settings.ServerSideEncryption) { initRequest.ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256; }

                    bool fail = false;
                    InitiateMultipartUploadResponse initResponse = Client.InitiateMultipartUpload(initRequest);

                    if (initResponse.HttpStatusCode == System.Net.HttpStatusCode.OK)
                    {
                        // must be at least 5mb
                        long num_bytes = 6291456;

                        long total_bytes = 0;
                        // One buffer is reused for every part; each pass overwrites it from offset
                        // 0.
                        byte[] pUnalignedBuffer = new byte[num_bytes];
                        // upload each one
                        int pcount = 1;
                        var pETags = new List<PartETag>();
                        int total_read = 0;
                        do
                        {
                            var uploadRequest = new Amazon.S3.Model.UploadPartRequest
                            {
                                BucketName = Settings.BucketName,
                                Key = path,
                                UploadId = initResponse.UploadId,
                                CalculateContentMD5Header = true
                            };

                            // A new MemoryStream for each part. It is filled by file.WriteChunk,
                            // which receives the buffer and the count of bytes read, and the part
                            // size is whatever ms holds after that call, not total_read.
                            MemoryStream ms = new MemoryStream((int)num_bytes);

                            int num_read = 0;
                            total_read = 0;
                            // Keeps reading until the buffer is full or Read returns 0, because
                            // one Read may return fewer bytes; with 64 KiB reads a full part takes
                            // 96 calls.
                            do
                            {
                                num_read = stream.Read(pUnalignedBuffer, total_read, pUnalignedBuffer.Length - total_read);
                                total_read += num_read;
                            } while ((num_read != 0) && (total_read != pUnalignedBuffer.Length) && !(num_read <= 0 || total_read >= pUnalignedBuffer.Length));

                            file.WriteChunk(ms, pUnalignedBuffer, total_read);

                            ms.Flush();
                            // Rewinds so that the SDK sends the part from its first byte.
                            ms.Position = 0;

                            // total_bytes counts the bytes that were sent, as measured by ms, and
                            // is used only for the progress log.
                            total_bytes += ms.Length;

                            uploadRequest.InputStream = ms;

                            Log.WriteLine(String.Format("Uploading at: {0:N0} bytes", total_bytes));

                            uploadRequest.PartSize = ms.Length;
                            // Part numbers start at 1 and go up by one for each part; the ETag
                            // recorded with each number is needed to complete the upload.
                            uploadRequest.PartNumber = pcount;

                            // Upload part and add response to our list.
                            Amazon.S3.Model.UploadPartResponse uploadResponse = Client.UploadPart(uploadRequest);
                            if (uploadResponse.HttpStatusCode != System.Net.HttpStatusCode.OK)
                            {
                                fail = true;
                                break;
                            }

                            pETags.Add(new PartETag(pcount, uploadResponse.ETag));
                            pcount++;

                        } while (total_read >= pUnalignedBuffer.Length);
                        // A failed part aborts the multipart upload so that no unfinished parts
                        // stay stored, then throws whatever the abort returned.
                        if (fail)
                        {
                            var abortMPURequest = new AbortMultipartUploadRequest()
                            {
                                BucketName = Settings.BucketName,
                                Key = path,
                                UploadId = initResponse.UploadId
                            };
                            AbortMultipartUploadResponse abresponse = Client.AbortMultipartUpload(abortMPURequest);
                            fail = (abresponse.HttpStatusCode != System.Net.HttpStatusCode.OK);

                            throw new Exception("Upload to S3 failed");
                        }

                        // The object appears under its key only after this call, which joins the
                        // listed parts in order.
                        var compRequest = new CompleteMultipartUploadRequest()
                        {
                            BucketName = Settings.BucketName,
                            Key = path,
                            UploadId = initResponse.UploadId,
                            PartETags = pETags
                        };
                        CompleteMultipartUploadResponse comresponse = Client.CompleteMultipartUpload(compRequest);
                        fail = (comresponse.HttpStatusCode != System.Net.HttpStatusCode.OK);
                    }
                    else
                    {
                        fail = true;
                    }

                    if (fail)
                    {
                        throw new Exception("Upload error");
                    }
                }
                else
                {
                    // This path sets no date metadata, storage class or encryption, unlike the
                    // multipart path.
                    PutObjectRequest request = new PutObjectRequest();
                    request.BucketName = Settings.BucketName;
                    request.Key = path;
                    request.InputStream = stream;

                    PutObjectResponse response = Client.PutObject(request);
                    if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
                    {
                    }
                }
            }
            else
            {
                // An empty object for an empty input; it has no fndate metadata.
                Client.UploadObjectFromStream(Settings.BucketName, path, Stream.Null, null);
            }
            return stream;
        }

        /// <summary>
        /// Creates a zero-byte object whose key ends in '/', so "a\b" becomes the key "a/b/"; a
        /// status other than OK throws.
        /// </summary>
        public void CreateDirectory(string path)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }

            path = path.Replace('\\', '/');
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            if (!path.EndsWith("/"))
            {
                path += "/";
            }

            Log.WriteLine("Creating folder: " + path);

            using (MemoryStream ms = new MemoryStream())
            {
                // set the stream data
                PutObjectRequest request = new PutObjectRequest();
                request.BucketName = Settings.BucketName;
                request.Key = path;
                request.InputStream = ms;

                var response = Client.PutObject(request);
                if (response.HttpStatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception("Create folder failed");
                }
            }
        }

        public void DeleteFile(string path)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }

            path = path.Replace('\\', '/');
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }

            Log.WriteLine("Deleting file: " + path);

            // The delete response is not checked.
            Client.DeleteObject(Settings.BucketName, path);
        }

        /// <summary>
        /// Deletes every key under the folder prefix and then the folder's own marker. The added
        /// trailing '/' keeps "a/b" from also matching keys under "a/bc/".
        /// </summary>
        public void DeleteDirectory(string path)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }

            path = path.Replace('\\', '/');
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            if (!path.EndsWith("/"))
            {
                path += "/";
            }

            // first delete child items
            var lstRequest = new ListObjectsV2Request();
            lstRequest.BucketName = Settings.BucketName;
            lstRequest.Prefix = path;
            // The service caps how many keys one page holds, so the continuation token is what
            // actually reaches every key.
            lstRequest.MaxKeys = 9999;

            ListObjectsV2Response lstResponse = null;
            do
            {
                lstResponse = Client.ListObjectsV2(lstRequest);

                foreach (S3Object obj in lstResponse.S3Objects)
                {
                    // The prefix also matches the marker key itself, so the marker is normally
                    // deleted in this loop.
                    Client.DeleteObject(Settings.BucketName, obj.Key);
                }
                lstRequest.ContinuationToken = lstResponse.NextContinuationToken;
            } while (lstResponse.IsTruncated);


            // The metadata call checks that the marker still exists before it is deleted; any
            // exception, including not found, is ignored.
            try
            {
                Client.GetObjectMetadata(Settings.BucketName, path);
                Client.DeleteObject(Settings.BucketName, path);
            }
            catch { }
        }

        /// <summary>
        /// The copy runs first, so a failed copy throws before the delete and the source key stays.
        /// The move is not atomic: a failure after the copy leaves both keys.
        /// </summary>
        public void RenameFile(string path, string dest)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }

            path = path.Replace('\\', '/');
            dest = dest.Replace('\\', '/');
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            if (dest.StartsWith("/"))
            {
                dest = dest.Substring(1);
            }

            Log.WriteLine("Renaming " + path + " to " + dest);

            CopyObjectRequest request = new CopyObjectRequest();
            request.DestinationKey = dest;
            request.DestinationBucket = Settings.BucketName;
            request.SourceBucket = Settings.BucketName;
            request.SourceKey = path;
            Client.CopyObject(request);

            Client.DeleteObject(Settings.BucketName, path);
        }

        /// <summary>
        /// Moves every key under the source prefix to the same relative key under dest; with path
        /// "a/" and dest "b/", the key "a/x/y.txt" becomes "b/x/y.txt".
        /// </summary>
        public void RenameDirectory(string path, string dest)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }

            path = path.Replace('\\', '/');
            dest = dest.Replace('\\', '/');
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            if (!path.EndsWith("/"))
            {
                path += "/";
            }
            if (dest.StartsWith("/"))
            {
                dest = dest.Substring(1);
            }
            if (!dest.EndsWith("/"))
            {
                dest += "/";
            }

            var lstRequest = new ListObjectsV2Request();
            lstRequest.BucketName = Settings.BucketName;
            lstRequest.Prefix = path;
            lstRequest.MaxKeys = 9999;
            // The key's length once '/' is appended, used to cut the source prefix off each listed
            // key.
            int pathlen = path.Length;

            ListObjectsV2Response lstResponse = null;
            do
            {
                lstResponse = Client.ListObjectsV2(lstRequest);

                foreach (S3Object obj in lstResponse.S3Objects)
                {
                    // create the new name
                    string np = dest + obj.Key.Substring(pathlen);

                    Log.WriteLine("Renaming " + obj.Key + " to " + np);

                    // Each key is retried on its own. A 404 means the object is already gone and
                    // it is skipped, a 409 waits one second and tries again, and any other error
                    // throws.
                    bool retry = false;
                    int retry_count = 0;
                    do
                    {
                        try
                        {
                            retry = false;
                            Client.CopyObject(Settings.BucketName, obj.Key, Settings.BucketName, np);

                            Client.DeleteObject(Settings.BucketName, obj.Key);
                        }
                        catch (AmazonS3Exception amz)
                        {
                            if (amz.StatusCode == HttpStatusCode.NotFound)
                            {
                                break;
                            }
                            else if (amz.StatusCode == HttpStatusCode.Conflict)
                            {
                                System.Threading.Thread.Sleep(1000);
                                // retry_count goes 0, 1, 2 on the first three conflicts, each of
                                // which allows another attempt; the fourth conflict rethrows, so
                                // there are at most four attempts.
                                retry = retry_count < 3;
                                retry_count++;
                                if (!retry)
                                {
                                    throw;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    } while (retry);
                }
                // Paging goes on with the token from the previous response while keys are being
                // deleted under the same prefix.
                lstRequest.ContinuationToken = lstResponse.NextContinuationToken;
            } while (lstResponse.IsTruncated);


            // Moves the folder marker if it still exists. The prefix listing above normally moved
            // it already, so the metadata call usually throws NotFound, which the outer catch
            // ignores.
            try
            {
                Client.GetObjectMetadata(Settings.BucketName, path);

                // create the new name
                string np = dest + path.Substring(path.Length);

                Log.WriteLine("Renaming " + path + " to " + np);

                bool retry = false;
                int retry_count = 0;
                do
                {
                    try
                    {
                        retry = false;
                        Client.CopyObject(Settings.BucketName, path, Settings.BucketName, np);

                        Client.DeleteObject(Settings.BucketName, path);
                    }
                    catch (AmazonS3Exception amz)
                    {
                        if (amz.StatusCode == HttpStatusCode.NotFound)
                        {
                            break;
                        }
                        else if (amz.StatusCode == HttpStatusCode.Conflict)
                        {
                            System.Threading.Thread.Sleep(1000);
                            retry = retry_count < 3;
                            retry_count++;
                            if (!retry)
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                } while (retry);
            }
            catch (AmazonS3Exception amz) when (amz.StatusCode == HttpStatusCode.NotFound) { }
        }

        /// <summary>
        /// An object's metadata can only be changed by copying the object onto itself with REPLACE.
        /// That replaces all of its user metadata, leaving only the date key; the storage class and
        /// server-side encryption are given again as an upload gives them. Nothing happens when
        /// the PreserveFileDate setting is off.
        /// </summary>
        public void SetDate(string path, DateTime dt)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }

            if (Settings.PreserveFileDate)
            {
                path = path.Replace('\\', '/');
                if (path.StartsWith("/"))
                {
                    path = path.Substring(1);
                }

                CopyObjectRequest request = new CopyObjectRequest();
                request.MetadataDirective = S3MetadataDirective.REPLACE;
                request.SourceBucket = Settings.BucketName;
                request.SourceKey = path;
                request.DestinationKey = path;
                request.DestinationBucket = Settings.BucketName;
                request.Metadata.Add("x-amz-meta-fndate", dt.ToUniversalTime().Ticks.ToString());
                request.StorageClass = Amazon.S3.S3StorageClass.FindValue(Settings.StorageClass);
                if (Settings.ServerSideEncryption) { request.ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256; }
                Client.CopyObject(request);
            }
        }

        /// <summary>
        /// Uploads a local file from disk, always by multipart, with its last write time as the
        /// fndate metadata. Only backslashes are changed in targetPath; a leading '/' is not
        /// removed here, unlike the other methods.
        /// </summary>
        public void UploadFile(string fileName, string targetPath)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }

            targetPath = targetPath.Replace('\\', '/');

            // The time is already UTC, so the later ToUniversalTime leaves it unchanged.
            DateTime dt = System.IO.File.GetLastWriteTimeUtc(fileName);

            using (Stream st = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The length is read once and used to size the parts.
                long st_length = new System.IO.FileInfo(fileName).Length;

                var initRequest = new Amazon.S3.Model.InitiateMultipartUploadRequest()
                {
                    BucketName = Settings.BucketName,
                    Key = targetPath
                };
                initRequest.Metadata.Add("x-amz-meta-fndate", dt.ToUniversalTime().Ticks.ToString());
                initRequest.StorageClass = Amazon.S3.S3StorageClass.FindValue(Settings.StorageClass);
                if (Settings.ServerSideEncryption) { initRequest.ServerSideEncryptionMethod = ServerSideEncryptionMethod.AES256; }


                InitiateMultipartUploadResponse initResponse = Client.InitiateMultipartUpload(initRequest);


                if (initResponse.HttpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    bool fail = false;
                    int pcount = 1;
                    var pETags = new List<PartETag>();
                    do
                    {
                        // PartSize is the length divided by 10000 and rounded up, but never under
                        // 5242880, which keeps the count within 10000 parts; a 20,000,000-byte
                        // file gets 5242880-byte parts, four of them, and a 100,000,000,000-byte
                        // file gets 10,000,000-byte parts. Every part reads from the shared stream
                        // st.
                        var uploadRequest = new Amazon.S3.Model.UploadPartRequest
                        {
                            BucketName = Settings.BucketName,
                            Key = targetPath,
                            UploadId = initResponse.UploadId,
                            InputStream = st,
                            PartSize = Math.Max(5242880, st_length % 10000 > 0 ? 1 + st_length / 10000 : st_length / 10000),
                            PartNumber = pcount
                        };

                        // Upload part and add response to our list.
                        Amazon.S3.Model.UploadPartResponse uploadResponse = Client.UploadPart(uploadRequest);
                        if (uploadResponse.HttpStatusCode != System.Net.HttpStatusCode.OK)
                        {
                            fail = true;
                            break;
                        }

                        pETags.Add(new PartETag(pcount, uploadResponse.ETag));
                        pcount++;

                    } while (st.Position < st.Length);
                    // As in WriteStream, a failed part aborts the upload and throws no matter what
                    // the abort returned.
                    if (fail)
                    {
                        var abortMPURequest = new AbortMultipartUploadRequest()
                        {
                            BucketName = Settings.BucketName,
                            Key = targetPath,
                            UploadId = initResponse.UploadId
                        };
                        AbortMultipartUploadResponse abresponse = Client.AbortMultipartUpload(abortMPURequest);
                        fail = (abresponse.HttpStatusCode != System.Net.HttpStatusCode.OK);

                        throw new Exception("Upload to S3 failed");
                    }

                    var compRequest = new CompleteMultipartUploadRequest()
                    {
                        BucketName = Settings.BucketName,
                        Key = targetPath,
                        UploadId = initResponse.UploadId,
                        PartETags = pETags
                    };
                    CompleteMultipartUploadResponse comresponse = Client.CompleteMultipartUpload(compRequest);
                    fail = (comresponse.HttpStatusCode != System.Net.HttpStatusCode.OK);
                    if (fail)
                    {
                        throw new Exception("Upload error");
                    }
                }
                else
                {
                    throw new Exception("Upload error");
                }
            }
        }

        /// <summary>
        /// Disposes and clears the client, so later operations throw "Client is disconnected"; a
        /// second call finds Client null and does nothing.
        /// </summary>
        public bool Disconnect()
        {
            bool result = false;
            try
            {
                if (Client != null)
                {
                    Client.Dispose();
                    Client = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Error disconnecting S3: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Does the same as Disconnect and logs under a different message; the class does not
        /// implement IDisposable, so this is only an ordinary method call.
        /// </summary>
        public bool Dispose()
        {
            bool result = false;
            try
            {
                if (Client != null)
                {
                    Client.Dispose();
                    Client = null;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Error disposing S3: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Lists one folder level. Keys right under the prefix become file entries, and deeper keys
        /// are folded into one directory entry per first path segment. The listing is not
        /// recursive; the Recursive flag goes only to DirectoryListing.
        /// </summary>
        public DirectoryListing GetDirectory(string path)
        {
            if (Client == null) { throw new Exception("Client is disconnected"); }

            DirectoryListing dir = new DirectoryListing(Host, Recursive, Folder);

            // get contents
            var lstRequest = new Amazon.S3.Model.ListObjectsV2Request();
            lstRequest.BucketName = Settings.BucketName;

            path = path.Replace('\\', '/');
            // "/" and "" both mean the bucket root, which is listed with an empty prefix.
            if (path == "/")
            {
                path = "";
            }
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }
            // A non-root folder gets a trailing '/', so "\docs" lists the prefix "docs/" and not
            // "docs2/".
            if ((path.Length > 0) && (!path.EndsWith("/")))
            {
                path += "/";
            }

            lstRequest.Prefix = path;
            lstRequest.MaxKeys = 9999;
            int pathlen = path.Length;

            Amazon.S3.Model.ListObjectsV2Response lstResponse = null;
            // Records folder names already added, ignoring case, so many keys under "a/" or "A/"
            // give a single directory entry.
            var pathhash = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            do
            {
                lstResponse = Client.ListObjectsV2(lstRequest);

                foreach (Amazon.S3.Model.S3Object obj in lstResponse.S3Objects)
                {
                    // convert to windows path style
                    string rname = obj.Key.Replace('/', '\\').Substring(pathlen);
                    // The folder's own marker key equals the prefix, leaves an empty rname and is
                    // skipped.
                    if (rname.Length > 0)
                    {
                        // A name with no backslash is a direct child. A marker such as "docs/a/"
                        // gives "a\", so it is handled by the subfolder branch below.
                        if (!rname.Contains("\\"))
                        {
                            bool dir_obj = false;
                            if (rname.EndsWith("\\"))
                            {
                                // remove trailing slash and make the type a directory
                                rname = rname.Substring(0, rname.Length - 1);
                                dir_obj = true;
                            }

                            DriveEntryInfo entry = new DriveEntryInfo(Host);
                            entry.SetType((dir_obj ? DriveEntryInfo.EntryKind.Directory : DriveEntryInfo.EntryKind.File));
                            entry.SetName(rname);
                            // Path
                            string p = "";
                            // The entry path is the key up to its last '/', still using '/', so
                            // "docs/b.txt" gives "docs" and a root key gives "".
                            if (obj.Key.LastIndexOf('/') >= 0)
                            {
                                p = obj.Key.Substring(0, obj.Key.LastIndexOf('/'));
                            }
                            entry.SetPath(p);

                            // Size
                            entry.SetSize(obj.Size);

                            // Date: the object's own, replaced by the stored file date when PreserveFileDate is on
                            entry.SetDate(obj.LastModified);
                            // Costs one extra metadata request for each file entry. A value that
                            // is not an integer makes Int64.Parse throw out of the whole listing.
                            if (Settings.PreserveFileDate)
                            {
                                bool set_date = false;
                                var md = Client.GetObjectMetadata(Settings.BucketName, obj.Key);
                                if (md.Metadata.Keys.Contains("x-amz-meta-fndate"))
                                {
                                    string s = md.Metadata["x-amz-meta-fndate"];
                                    if (!String.IsNullOrEmpty(s))
                                    {
                                        // The stored ticks are read back as a UTC time, matching
                                        // the format written by the uploads and by SetDate.
                                        DateTime dt = new DateTime(Int64.Parse(s), DateTimeKind.Utc);
                                        entry.SetDate(dt);
                                        set_date = true;
                                    }
                                }
                                // With no stored date, the entry keeps the object's LastModified
                                // time.
                                if (!set_date)
                                {
                                    entry.SetDate(obj.LastModified);
                                }
                            }

                            dir.Add(entry);
                        }
                        else
                        {
                            // must be in a subfolder, get folder name only
                            string folderName = rname.Substring(0, rname.IndexOf('\\'));
                            if ((folderName.Length > 0) && (!pathhash.ContainsKey(folderName)))
                            {
                                pathhash.Add(folderName, null);

                                DriveEntryInfo entry = new DriveEntryInfo(Host);
                                entry.SetType(DriveEntryInfo.EntryKind.Directory);
                                entry.SetName(folderName);
                                // Path
                                // The folder lies in the listed prefix, taken without its trailing
                                // '/'; folderName itself holds backslashes only, never '/'.
                                string p = path.TrimEnd('/');
                                if (folderName.LastIndexOf('/') >= 0)
                                {
                                    p = folderName.Substring(0, folderName.LastIndexOf('/'));
                                }
                                entry.SetPath(p);

                                // Size
                                entry.SetSize(obj.Size);

                                // Date
                                entry.SetDate(obj.LastModified);

                                dir.Add(entry);
                            }
                        }
                    }
                }
                // Paging continues with the continuation token until the listing is no longer
                // truncated.
                lstRequest.ContinuationToken = lstResponse.NextContinuationToken;
            } while (lstResponse.IsTruncated);

            return dir;
        }
    }
}
