/*
 * Holds one student's test submission with document details, marking comments and a score.
 */
using System;

namespace ralvoria.Model
{
   public class EL_TestSubmissionModel
    {
        public int id { get; set; }
        public int cid { get; set; }
        public string stud_reg_no { get; set; }
        public string doc_name { get; set; }
        public DateTime date_submitted { get; set; }
        public string doc_comments { get; set; }
        public string stud_name { get; set; }
        public string mark_comments { get; set; }
        /// <summary>
        /// Nullable, so a submission can exist with no score value at all.
        /// </summary>
        public double? score { get; set; }
    }
}
