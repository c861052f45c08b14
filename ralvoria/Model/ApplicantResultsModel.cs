/*
 * Holds one subject result of an applicant: the level, the subject name, the grade and a subject
 * count.
 */
namespace ralvoria.Model
{
    public class ApplicantResultsModel
    {
        public int ID { get; set; }
        public string stud_entry_no { get; set; }
        public string sub_level { get; set; }
        public string sub_name { get; set; }
        public string grade { get; set; }
        public string sub_count { get; set; }

    }
}
