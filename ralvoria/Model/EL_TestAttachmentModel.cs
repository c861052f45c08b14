/*
 * Holds one attachment on a test, with a document name and comments.
 */
namespace ralvoria.Model
{
    public class EL_TestAttachmentModel
    {
        public string id { get; set; }
        public string cid { get; set; }
        public string docname { get; set; }
        public string doc_comments { get; set; }
    }
}
