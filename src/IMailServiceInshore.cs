/*
 * Declares the web service contract: two JSON POST operations send an email and return the string
 * "true" or "false", and two raw-body POST operations save an uploaded stream to disk and return
 * its path and size. Paths returned by the uploads can then be passed to the join-mail operation
 * as attachments.
 */
using InshoreMailService.Models;
using RestSharp;
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace InshoreMailService
{
    [ServiceContract]
    public interface IMailServiceInshore
    {
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, UriTemplate = "SendEmailFromMailGunServer", ResponseFormat = WebMessageFormat.Json)]
        string SendEmailFromMailGunServer(MailModel model);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, UriTemplate = "SendEmailFromMailGunServerJoin", ResponseFormat = WebMessageFormat.Json)]
        string SendEmailFromMailGunServerJoin(MailJoinUs model);

        /// <summary>
        /// Bare body style hands the whole request body to the method as an unparsed Stream.
        /// </summary>
        [OperationContract(Name = "UploadCV")]
        [DataContractFormat]
        [WebInvoke(UriTemplate = "UploadCV", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        UploadFile UploadCV(Stream Uploading);

        [OperationContract(Name = "UploadCoverLetter")]
        [DataContractFormat]
        [WebInvoke(UriTemplate = "UploadCoverLetter", Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        UploadFile UploadCoverLetter(Stream Uploading);
    }
}
