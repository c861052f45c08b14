/*
 * Holds one comment in a discussion topic. Its read-only properties choose a photo address and a
 * background colour from whether the poster's status is exactly "Student". The campus preference
 * is read each time the photo is requested.
 */
using System;

namespace ralvoria.Model
{
    public class EL_DiscussionCommentModel
    {
        public string id { get; set; }
        public string topicID { get; set; }
        public string posted_by { get; set; }
        public string user_id { get; set; }
        public string user_status { get; set; }
        public string post_comments { get; set; }
        public DateTime time_posted { get; set; }

        public string user_photo
        {
            get
            {
                // Falls back to "Main Campus" when no campus preference is stored.
                string campus = Xamarin.Essentials.Preferences.Get("campus", "Main Campus");
                // Any status other than exact "Student", including null, takes the staff photo
                // path.
                if (user_status == "Student")
                {
                    return Libraries.MobileConfig.GetPhotoAddress(campus) + user_id + "_photo.jpg";
                }
                else
                {
                    return Libraries.MobileConfig.GetStaffPhotoAddress(campus) + user_id + "_photo.jpg";
                }
            }
        }

        public string back_color
        {
            get
            {
                // Student comments are tinted green and all others are white.
                if (user_status == "Student")
                {
                    return "#E2FAB7";
                }
                else
                {
                    return "#FFFFFF";
                }
            }
        }
    
    }
}
