/*
 * Request body for the join-mail operation: subject and HTML body, plus two file paths that are
 * resolved relative to the Image folder before they are attached.
 */
using System.Runtime.Serialization;

namespace InshoreMailService.Models
{
    [DataContract]
    public class MailJoinUs
    {
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public string HtmlBody { get; set; }
        [DataMember]
        public string FilePathCV { get; set; }
        [DataMember]
        public string FilePathCoverLetter { get; set; }
    }
}
