/*
 * Holds one uploaded applicant document with its name and file name.
 */
namespace ralvoria.Model
{
   public class ApplicantDocumentModel 
    {
        public int DOCID { get; set; }
        public string doc_name { get; set; }
        public string file_name { get; set; }
        public int formNo { get; set; }

    }
}
