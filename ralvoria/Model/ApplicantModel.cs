/*
 * Holds an applicant account: login name, password, contact details, account status, creation
 * date, full names, nationality and photo.
 */
using System;

namespace ralvoria.Model
{
    public class ApplicantModel
    {
        public string username { get; set; }
        public string userpasswword { get; set; }
        public string phone_no { get; set; }
        public string email { get; set; }
        public string account_stat { get; set; }
        public DateTime date_created { get; set; }
        public string full_names { get; set; }
        public string nationality { get; set; }
        public string userphoto { get; set; }


    }
}
