/*
 * Result of an upload: the full server path of the saved file and its byte count as a decimal
 * string.
 */
using System.Runtime.Serialization;

namespace InshoreMailService.Models
{
    [DataContract]
    public class UploadFile
    {
        [DataMember]
        public string FilePath { get; set; }
        [DataMember]
        public string FileLength { get; set; }
        [DataMember]
        public string FileName { get; set; }
    }
}
