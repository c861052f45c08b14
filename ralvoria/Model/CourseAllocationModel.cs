/*
 * Carries one allocation row and has no logic. The year of study and the semester are integers,
 * while the academic year, session and credit units are kept as text exactly as set.
 */
namespace ralvoria.Model
{
    /// <summary>
    /// A course allocated to a lecturer for a period.
    /// </summary>
    public class CourseAllocationModel
    {
        public string course_id { get; set; }
        public string course_name { get; set; }
        public string progname { get; set; }
        public string prog_id { get; set; }
        public int cyear { get; set; }
        public int sem { get; set; }
        public string acad_year { get; set; }
        public string lecturerID { get; set; }
        public string empname { get; set; }
        public string lect_session { get; set; }
        public string CreditUnits { get; set; }
    }
}
