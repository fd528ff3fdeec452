using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace SelveVik.Classes
{
    public class FTPClass21
    {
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

        // false when the server answers 550 (no such file)
        public bool CheckFileIsFound(string fileName, string folder)
        {
            try
            {
                using (Request(folder + "/" + fileName, WebRequestMethods.Ftp.GetFileSize).GetResponse()) { }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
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
            try
            {
                using (Request(path + "/", WebRequestMethods.Ftp.ListDirectory).GetResponse()) { }
                return true;
            }
            catch (WebException)
            {
                return false;
            }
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
                using (Stream stream = request.GetRequestStream())
                {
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
