/*
 * Holds one staff teaching allocation: programme, academic year, semester, course, hours, study
 * system, year, stream and intake.
 */
using System;

namespace ralvoria.Model
{
    public class EL_StaffAllocationModel
    {
        public string SID { get; set; }
        public string staff_code { get; set; }
        public string prog_name { get; set; }
        public string acad_year { get; set; }
        public string semester { get; set; }
        public string course_id { get; set; }
        public string course_name { get; set; }
        public string hours { get; set; }
        public string study_system { get; set; }
        public string c_year { get; set; }
        public string staff_name { get; set; }
        public string stream { get; set; }
        public string intake { get; set; }
        /// <summary>
        /// Joins the id and name with " - ", so "CS101" and "Algorithms" give "CS101 - Algorithms".
        /// </summary>
        public string course_data { get { return course_id + " - " + course_name; } }
        /// <summary>
        /// Uppercases the staff name for display. A null name throws on access.
        /// </summary>
        public string staff_data { get { return staff_name.ToUpper(); } }
    }
}
