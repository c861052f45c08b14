/*
 * Holds one student enrolled in a class, with enrolment and login status and contact details, plus
 * a photo address.
 */
using System;

namespace ralvoria.Model
{
    public class EL_StudentModel
    {
        public int id { get; set; }
        public string class_id { get; set; }
        public string stud_reg_no { get; set; }
        public string enrolment_stat { get; set; }
        public DateTime date_enrolled { get; set; }
        public string login_status { get; set; }
        public string stud_name { get; set; }
        public string stud_status { get; set; }
        public string stud_phone { get; set; }
        public string stud_email { get; set; }
        public string photolink
        {
            get
            {
                // The fallback campus here is "-", not the "Main Campus" used by the other models.
                // A device with no stored campus therefore passes "-" to the address lookup.
                string campus = Xamarin.Essentials.Preferences.Get("campus", "-");
                // Always uses the student photo address, whatever the student's status.
                return Libraries.MobileConfig.GetPhotoAddress(campus) + stud_reg_no + "_photo.jpg"; 
            }
        }
    }
}
