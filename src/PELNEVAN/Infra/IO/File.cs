/*
 * Moves files over FTP and HTTP and offers a file-hash helper, all as static methods built on
 * System.Net web requests. The FTP path is layered: UploadFileFTP creates each folder level
 * through MakeDirectoryFTP, which first checks existence with DirectoryExistsFTP, and then streams
 * the file to the final path. HTTP upload sends the whole file in one PUT, and HTTP download
 * copies the stream that GetURLStream returns into a local file. Failures surface in different
 * ways: status codes, exceptions, or a null stream.
 */
using System;
using System.IO;
using System.Net;


namespace PELNEVAN.Infra.IO
{
    public class File
    {
        #region FTP File methods
        /// <summary>
        /// Checks existence by asking the server to list the directory. An "unavailable" reply
        /// means false, and any other error is rethrown.
        /// </summary>
        public static bool DirectoryExistsFTP(string ftpurl, string userName, string password)
        {
            FtpWebResponse ftpStream = null;

            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpurl);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(userName, password);
                ftpStream = (FtpWebResponse)request.GetResponse();

                ftpStream.Close();

                // The status is read after Close. Only the data-connection codes DataAlreadyOpen
                // and ClosingData count as a directory that exists.
                return ((ftpStream.StatusCode == FtpStatusCode.DataAlreadyOpen || ftpStream.StatusCode == FtpStatusCode.ClosingData));
            }
            catch (WebException webException)
            {
                var response = webException.Response as FtpWebResponse;

                if ((response != null) &&
                    (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable))
                {
                    return false;
                }

                throw webException;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns PathnameCreated when the directory already exists, so callers treat "created"
        /// and "already there" the same way. Any exception, including a rethrow from the existence
        /// check, becomes FtpStatusCode.Undefined.
        /// </summary>
        public static FtpStatusCode MakeDirectoryFTP(string ftpurl, string userName, string password)
        {
            try
            {
                if (!DirectoryExistsFTP(ftpurl, userName, password))
                {
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpurl);
                    request.Method = WebRequestMethods.Ftp.MakeDirectory;
                    request.Credentials = new NetworkCredential(userName, password);
                    FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                    response.Close();


                    return response.StatusCode;
                }

                return FtpStatusCode.PathnameCreated;
            }
            catch (Exception)
            {
                return FtpStatusCode.Undefined;
            }
        }

        public static FtpStatusCode UploadFileFTP(string baseUrl, string folder, string newFileName, string fileToUpload, string userName, string password)
        {
            string[] dirs = folder.Split('/');

            string path = baseUrl;
            foreach (string dir in dirs)
            {
                path += "/" + dir;
                FtpStatusCode retCode = MakeDirectoryFTP(path, userName, password);

                // Any level that is neither newly created nor already present stops the upload
                // with an exception.
                if (retCode != FtpStatusCode.PathnameCreated)
                {
                    throw new Exception("Could not create dir '" + path + "'");
                }
            }

            path += "/" + newFileName;
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(path);
            request.Method = WebRequestMethods.Ftp.UploadFile; ;

            request.Credentials = new NetworkCredential(userName, password);

            FileStream fs = System.IO.File.OpenRead(fileToUpload);
            // Declares the full file size up front, then copies the file into the request in
            // 1024-byte chunks.
            request.ContentLength = fs.Length;
            Stream s = request.GetRequestStream();

            byte[] buffer = new byte[1024];
            int b = 0;
            while ((b = fs.Read(buffer, 0, 1024)) > 0)
            {
                s.Write(buffer, 0, b);
            }
            fs.Close();
            fs.Dispose();
            s.Close();
            s.Dispose();

            // The server's final status arrives only after the request stream is closed, so
            // GetResponse must come after the copy loop.
            FtpWebResponse ftpRes = (FtpWebResponse)request.GetResponse();
            ftpRes.Close();

            return ftpRes.StatusCode;
        }

        #endregion
        /// <summary>
        /// Reads the whole file into memory and sends it as one PUT with chunked transfer and a
        /// 10-second timeout; errors are thrown to the caller.
        /// </summary>
        public static void UploadFileHttp(string filePath, string urlFilePath)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(urlFilePath);
            BinaryReader reader = new BinaryReader(System.IO.File.OpenRead(filePath));
            byte[] buffer = reader.ReadBytes((int)reader.BaseStream.Length);
            reader.Close();

            req.Method = "PUT";
            req.ContentType = "application/x-www-form-urlencoded";

            req.SendChunked = true;
            req.Timeout = 10000;

            req.ContentLength = buffer.Length;
            req.KeepAlive = true;
            Stream stream = req.GetRequestStream();
            stream.Write(buffer, 0, buffer.Length);
            stream.Close();

            HttpWebResponse response = (HttpWebResponse)req.GetResponse();
            response.Close();
        }

        /// <summary>
        /// Returns true on success, and otherwise throws. The target file is created or truncated
        /// before the download starts, so it exists even when fetching fails.
        /// </summary>
        public static bool DownloadFileHttp(string fileUrl, string newFilePath)
        {
            System.IO.Stream stream = null;
            FileStream fileStream = null;

            try
            {
                fileStream = new FileStream(newFilePath, FileMode.Create);
                stream = GetURLStream(fileUrl);

                if (stream != null)
                {
                    byte[] buffer = new byte[1024];
                    int b = 0;
                    while ((b = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, b);
                    }
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                    stream.Close();
                    stream.Dispose();
                    stream = null;

                    return true;
                }

                // A null stream from GetURLStream is turned into an exception here, which the
                // catch below writes to debug output and rethrows.
                throw new ApplicationException("Could not get file '" + fileUrl + "'");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Error: " + ex.Message);
                throw ex;
            }
            finally
            {
                // Closes whatever the success path did not already close; that path sets both
                // fields to null after closing.
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
        }

        /// <summary>
        /// Returns the open response stream, which the caller must close, or null on any failure,
        /// including a URL that does not yield an HttpWebRequest.
        /// </summary>
        private static Stream GetURLStream(string strURL)
        {
            System.Net.WebRequest wrFileRequest;
            System.Net.WebResponse wrFileResponse = null;

            try
            {
                wrFileRequest = System.Net.WebRequest.Create(strURL);
                // The timeout of 10000 milliseconds covers getting the response.
                wrFileRequest.Timeout = 10000;
                ((HttpWebRequest)wrFileRequest).UserAgent = "PELNEVAN-SolutionsRobot/1.0 (compatible; https://www.vendor.example)";

                wrFileResponse = wrFileRequest.GetResponse();
                return wrFileResponse.GetResponseStream();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                if (wrFileResponse != null)
                    wrFileResponse.Close(); // blocking the download if download was unsuccessful. 
            }

            return null;
        }

        /// <summary>
        /// Delegates to DTHasher.GetFileMD5Hash with the given path.
        /// </summary>
        public static string GetMD5Hash(string path)
        {
            return DTHasher.GetFileMD5Hash(path);
        }
	}
}
