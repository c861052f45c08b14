/*
 * Holds one directory entry and works out, from the number's format, whether it belongs to a
 * student or to staff. That choice drives both the label and the photo address. A null number or
 * name throws when the dependent property is read.
 */
using System;

namespace ralvoria.Model
{
    class DirectoryModel
    {
        public string my_number { get; set; }
        public string my_name { get; set; }
        public string my_email { get; set; }
        public string my_phone { get; set; }

        /// <summary>
        /// Uppercases the stored name for display. A null name throws here.
        /// </summary>
        public string real_name { get { return my_name.ToUpper(); } }
        public string no_label
        {
            get
            {
                // A number such as "12/345" gets the "Registration No" label. A plain number such
                // as "4821" gets "Staff No".
                if (my_number.Contains("-") || my_number.Contains("/"))
                {
                    return "Registration No";
                }
                else
                {
                    return "Staff No";
                }
            }
        }

        public string user_photo
        {
            get
            {
                // Falls back to "Main Campus" when no campus preference is stored.
                string campus = Xamarin.Essentials.Preferences.Get("campus", "Main Campus");
                // A "-" or "/" picks the student path, as it labels a registration number.
                if (my_number.Contains("-") || my_number.Contains("/"))
                {
                    return Libraries.MobileConfig.GetPhotoAddress(campus) + my_number + "_photo.jpg";
                }
                else
                {
                    return Libraries.MobileConfig.GetStaffPhotoAddress(campus) + my_number + "_photo.jpg";
                }
            }
        }

    }
}
