/*
 * Holds one chat message between a user and a partner. Its read-only properties pick the photo
 * address, margin and background colour from whether the sender's status is "Student". They read
 * the campus preference on every access, so a change of campus takes effect at once.
 */
using System;

namespace ralvoria.Model
{
    public class ChatMessage
    {
        public string user_id { get; set; }
        public string partner_id { get; set; }
        public string chat_text { get; set; }
        public string user_status { get; set; }
        public DateTime chat_time { get; set; }

        public string user_photo
        {
            get
            {
                // Falls back to "Main Campus" when no campus preference has been stored.
                string campus = Xamarin.Essentials.Preferences.Get("campus", "Main Campus");
                // The comparison is exact and case-sensitive, so any other status, including null,
                // takes the staff photo path.
                if (user_status == "Student")
                {
                    // The photo address is the campus base address followed by the user id and
                    // "_photo.jpg".
                    return Libraries.MobileConfig.GetPhotoAddress(campus) + user_id + "_photo.jpg"; 
                }
                else
                {
                    return Libraries.MobileConfig.GetStaffPhotoAddress(campus) + user_id + "_photo.jpg"; 
                }
            }
        }

        public int margins
        {
            get
            {
                // Student messages get a margin of 15 and all others get 5, so the two kinds of
                // sender line up differently.
                if(user_status == "Student")
                {
                    return 15;
                }
                else
                {
                    return 5;
                }
            }
        }

        public string back_color
        {
            get
            {
                // Student messages get a light green background and all others get white.
                if (user_status == "Student")
                {
                    return "#E4F3DE";
                }
                else
                {
                    return "#FFFFFF";
                }
            }
        }

        /// <summary>
        /// Sets all five stored fields. No property here depends on when they are set.
        /// </summary>
        public ChatMessage(string userid, string partnerid, string chattext, string userstatus, DateTime chattime)
        {
            user_id = userid;
            partner_id = partnerid;
            chat_text = chattext;
            user_status = userstatus;
            chat_time = chattime;
        }

    }
}
