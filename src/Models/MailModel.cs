/*
 * Request body for the plain mail operation, carrying only subject and HTML body.
 */
using System.Web;
using System.Runtime.Serialization;

namespace InshoreMailService.Models
{
    [DataContract]
    public class MailModel
    {
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public string HtmlBody{ get; set; }
    }
}
