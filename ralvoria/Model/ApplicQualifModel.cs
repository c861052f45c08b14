/*
 * Holds one prior qualification of an applicant: the award, the institution, the duration and the
 * class of award.
 */
namespace ralvoria.Model
{
   public class ApplicQualifModel
    {
        public string stud_entry_no { get; set; }
        public string qualif { get; set; }
        public string institution { get; set; }
        public string duration { get; set; }
        public string awardclass { get; set; }
        public int ID { get; set; }
    }
}
