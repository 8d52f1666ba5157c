/*
 * The requests that the plug-in hands to a PACS integration: the exam to open or close, and the
 * user to log in.
 */
namespace Plugin.Client.Common.Models
{
    public class ExamContext
    {
        public string Org { get; set; }
        public string MRN { get; set; }
        public string Accession { get; set; }
    }

    public class LoginRequest
    {
        public string UserName { get; set; }
        public string Domain { get; set; }
    }
}
