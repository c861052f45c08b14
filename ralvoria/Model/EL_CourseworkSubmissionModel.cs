/*
 * Holds one student's coursework submission: the document name, submission time, comments and the
 * student's name.
 */
using System;

namespace ralvoria.Model
{
   public class EL_CourseworkSubmissionModel
    {
       public int id { get; set; }
       public int cid { get; set; }
       public string stud_reg_no { get; set; }
       public string doc_name { get; set; }
       public DateTime date_submitted { get; set; }
       public string doc_comments { get; set; }
       public string stud_name { get; set; }
    }
}
