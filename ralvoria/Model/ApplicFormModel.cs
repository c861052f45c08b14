/*
 * Holds a full application form: personal details, sponsor, entry qualifications, intake,
 * programme choices, status and photo. It also gives two read-only display values computed from
 * the stored fields.
 */
using System;

namespace ralvoria.Model
{
    public class ApplicFormModel
    {
        public string firmNo { get; set; }
        public string stud_name{ get; set; }
        public string stud_sex { get; set; }
        public string stud_nationality { get; set; }
        public string stud_religion { get; set; }
        public string stud_entry_method { get; set; }
        public string stud_sponsor { get; set; }
        public string sponsor_contact { get; set; }
        public string stud_entry_year { get; set; }
        /// <summary>
        /// Nullable, so a form can exist with no birth date recorded.
        /// </summary>
        public Nullable<DateTime> stud_birthdate { get; set; }
        public string stud_phone { get; set; }
        public string stud_phy_address { get; set; }
        public string stud_email { get; set; }
        public string stud_mar_stat { get; set; }
        public string stud_campus { get; set; }
        public string residence_country { get; set; }
        public string olevel_index { get; set; }
        public string olevel_year { get; set; }
        public string alevel_index { get; set; }
        public string alevel_year { get; set; }
        public string health_comments { get; set; }
        public string home_district { get; set; }
        public string stud_occupation { get; set; }
        public string stud_intake { get; set; }
        public string physicalDisability { get; set; }
        public string user_name { get; set; }
        public string applic_status { get; set; }
        public string prog_id { get; set; }
        public string choices { get; set; }
        public string photofile { get; set; }
        public string prog_session { get; set; }
        public string statusName { get; set; }
        public string stud_reg_no { get; set; }
        /// <summary>
        /// Joins the name and registration number with two spaces and square brackets. For example,
        /// "Jane Doe" and "R/01" give "Jane Doe  [R/01]"; a null registration number gives "Jane
        /// Doe  []".
        /// </summary>
        public string stud_details { get { return stud_name + "  [" + stud_reg_no+ "]"; } }
        /// <summary>
        /// Only an exact, case-sensitive "F" yields "FEMALE". Any other value, including "f", an
        /// empty string or null, yields "MALE".
        /// </summary>
        public string gender { get { if (stud_sex == "F") return "FEMALE"; else return "MALE"; } }


    }
}
