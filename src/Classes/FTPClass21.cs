/*
 * Checks, downloads and uploads files and creates folders on the FTP server and account named in
 * the app settings. Each public method builds a fresh request through Request and sends one FTP
 * command. A refusal surfaces as WebException: the probes turn it into false, DownloadFile into
 * null and UploadFileMemoryStream into false, but CreateFolder lets it reach the caller.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace SelveVik.Classes
{
    public class FTPClass21
    {
        /// <summary>
        /// Must be an absolute URI, and paths resolve against it by Uri rules, so unless it ends in
        /// a slash its last segment is replaced: with a base ending in /root, the path a/b drops
        /// root.
        /// </summary>
        private readonly string _server = ConfigurationManager.AppSettings["FtpServer"];
        private readonly NetworkCredential _credential = new NetworkCredential(
            ConfigurationManager.AppSettings["FtpUser"], ConfigurationManager.AppSettings["FtpPassword"]);

        private FtpWebRequest Request(string path, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(new Uri(_server), path));
            request.Method = method;
            request.Credentials = _credential;
            request.UsePassive = true;
            return request;
        }

        // false when the server refuses the request, as it does with 550 for a missing file or folder
        private bool Answers(string path, string method)
        {
            try
            {
                // The response is disposed at once; only whether GetResponse throws matters.
                using (Request(path, method).GetResponse()) { }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        public bool CheckFileIsFound(string fileName, string folder)
        {
            // The SIZE command serves as an existence probe for the file.
            return Answers(folder + "/" + fileName, WebRequestMethods.Ftp.GetFileSize);
        }

        // null when the file is missing
        public byte[] DownloadFile(string fileName, string folder)
        {
            try
            {
                using (WebResponse response = Request(folder + "/" + fileName, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (MemoryStream file = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(file);
                    return file.ToArray();
                }
            }
            catch (WebException)
            {
                return null;
            }
        }

        public bool DoesFtpDirectoryExist(string path)
        {
            return Answers(path + "/", WebRequestMethods.Ftp.ListDirectory);
        }

        public void CreateFolder(string path)
        {
            using (Request(path, WebRequestMethods.Ftp.MakeDirectory).GetResponse()) { }
        }

        public bool UploadFileMemoryStream(string folder, byte[] file, string fileName)
        {
            try
            {
                FtpWebRequest request = Request(folder + "/" + fileName, WebRequestMethods.Ftp.UploadFile);
                // The request stream must be closed before GetResponse, which completes the upload
                // and reports the server's answer.
                using (Stream stream = request.GetRequestStream())
                {
                    // A null file throws NullReferenceException, which the catch below does not
                    // take.
                    stream.Write(file, 0, file.Length);
                }
                using (request.GetResponse()) { }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
