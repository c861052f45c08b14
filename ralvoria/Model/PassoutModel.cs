/*
 * Carries one passout row and has no logic of its own. ExitDate and ExpectedReturnDate are
 * DateTime values, while ReturnDate is a plain string. disp_stat is a boolean flag kept beside the
 * text PassoutStatus.
 */
using System;

namespace ralvoria.Model
{
    /// <summary>
    /// A student's passout (permission to leave campus) and its processing state.
    /// </summary>
    public class PassoutModel
    {
        public int _id { get; set; }
        public string acadyear { get; set; }
        public int semester { get; set; }
        public string PassoutStatus { get; set; }
        public bool disp_stat { get; set; }
        public string ExitPeriod { get; set; }
        public DateTime ExitDate { get; set; }
        public DateTime ExpectedReturnDate { get; set; }
        public string ReturnDate { get; set; }
        public string reason { get; set; }
        public string PassoutComments { get; set; }
        public string stud_reg_no { get; set; }
        public string stud_name { get; set; }
        public string photolink { get; set; }
        public string usr_roles { get; set; }
    }
}
