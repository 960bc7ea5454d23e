/*
 * The two send methods build a form-encoded POST with basic auth to the configured mail endpoint,
 * taking sender, recipient, URL and key from app settings and only subject and HTML body from the
 * caller. The upload methods copy the request stream into a new GUID-named file under the
 * application's Image folder. The join method attaches two files from that folder, so it depends
 * on earlier uploads.
 */
using InshoreMailService.Models;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace InshoreMailService
{
    public class MailServiceInshore : IMailServiceInshore
    {
        public string SendEmailFromMailGunServer(MailModel model)
        {
            try
            {
                RestClient client = new RestClient();
                // A missing app setting returns null, so ToString throws here and the catch turns
                // that into "false".
                client.BaseUrl = new Uri(ConfigurationManager.AppSettings["MailGunUrl"].ToString());
                client.Authenticator =
                        new HttpBasicAuthenticator("api",
                        ConfigurationManager.AppSettings["APiKey"].ToString());
                RestRequest request = new RestRequest();
                // The URL segment fills {domain} in Resource, giving a path of domain/messages
                // under the base URL.
                request.AddParameter("domain", "mail.example", ParameterType.UrlSegment);
                request.Resource = "{domain}/messages";
                // Sender and recipient come only from configuration; the caller cannot choose
                // them.
                request.AddParameter("from", "Inshore<" + ConfigurationManager.AppSettings["FromMail"].ToString() + ">");
                request.AddParameter("to", ConfigurationManager.AppSettings["ToMail"].ToString());
                request.AddParameter("subject", model.Subject);
                request.AddParameter("html", model.HtmlBody);
                request.Method = Method.POST;
                // IsSuccessful requires a completed response with a 2xx status, so HTTP error
                // responses also yield "false".
                return client.Execute(request).IsSuccessful ? "true" : "false";
            }
            catch (Exception ex)
            {
                return "false";
            }
        }

        public UploadFile UploadCV(Stream Uploading)
        {
            // Copies in 8 KB chunks until Read returns 0, so the whole body is never held in
            // memory; an empty body gives a zero-length file and FileLength "0".
            const int bufferLen = 8192;
            // A new GUID per call keeps file names distinct, so FileMode.Create does not overwrite
            // earlier uploads.
            UploadFile uploadFile = new UploadFile
            {
                FilePath = Path.Combine(Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "Image"), System.Guid.NewGuid().ToString() + ".jpeg")
            };
            int totalLength = 0;
            using (FileStream outfs = new FileStream(uploadFile.FilePath, FileMode.Create))
            {
                byte[] buffer = new byte[bufferLen];

                while (true)
                {
                    int readLen = Uploading.Read(buffer, 0, buffer.Length);
                    if (readLen == 0)
                        break;
                    outfs.Write(buffer, 0, readLen);
                    totalLength += readLen;
                }
            }
            uploadFile.FileLength = totalLength.ToString();
            return uploadFile;
        }

        public UploadFile UploadCoverLetter(Stream Uploading)
        {
            const int bufferLen = 8192;
            UploadFile uploadFile = new UploadFile
            {
                FilePath = Path.Combine(Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "Image"), System.Guid.NewGuid().ToString() + ".jpeg")
            };
            int totalLength = 0;
            using (FileStream outfs = new FileStream(uploadFile.FilePath, FileMode.Create))
            {
                byte[] buffer = new byte[bufferLen];

                while (true)
                {
                    int readLen = Uploading.Read(buffer, 0, buffer.Length);
                    if (readLen == 0)
                        break;
                    outfs.Write(buffer, 0, readLen);
                    totalLength += readLen;
                }
            }
            uploadFile.FileLength = totalLength.ToString();
            return uploadFile;
        }

        public string SendEmailFromMailGunServerJoin(MailJoinUs model)
        {
            try
            {
                RestClient client = new RestClient();
                client.BaseUrl = new Uri(ConfigurationManager.AppSettings["MailGunUrl"].ToString());
                client.Authenticator =
                        new HttpBasicAuthenticator("api",
                        ConfigurationManager.AppSettings["APiKey"].ToString());
                RestRequest request = new RestRequest();
                request.AddParameter("domain", "mail.example", ParameterType.UrlSegment);
                request.Resource = "{domain}/messages";
                request.AddParameter("from", "Inshore<" + ConfigurationManager.AppSettings["FromMail"].ToString() + ">");
                request.AddParameter("to", ConfigurationManager.AppSettings["ToMail"].ToString());
                request.AddParameter("subject", model.Subject);
                request.AddParameter("html", model.HtmlBody);
                // Each path goes through ResolveUploadPath; a path outside the folder, or a null
                // one, throws before the request is sent, and the method returns "false".
                request.AddFile("attachment", ResolveUploadPath(model.FilePathCV));
                request.AddFile("attachment", ResolveUploadPath(model.FilePathCoverLetter));
                request.Method = Method.POST;
                return client.Execute(request).IsSuccessful ? "true" : "false";
            }
            catch (Exception ex)
            {
                return "false";
            }
        }

        /// <summary>
        /// Maps a caller-supplied path to a full path inside the Image folder. GetFullPath
        /// collapses segments such as "..", and the prefix check rejects anything outside; for
        /// example, "../Web.config" resolves to the application root and throws. An absolute path
        /// replaces the base in Path.Combine, so it passes only if it already lies inside the
        /// folder.
        /// </summary>
        private static string ResolveUploadPath(string path)
        {
            string baseDir = Path.GetFullPath(Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "Image"));
            // The trailing separator stops a sibling folder such as ImageOld from matching the
            // prefix.
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, path));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException();
            return fullPath;
        }
    }
}
