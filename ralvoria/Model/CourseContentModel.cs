/*
 * Holds one uploaded course content item: its type, upload date, uploader, course, academic year,
 * file name and description.
 */
using System;

namespace ralvoria.Model
{
    class CourseContentModel
    {
        public string id { get; set; }
        public string type { get; set; }
        public DateTime uploaddate { get; set; }
        public string staffid { get; set; }
        public string course_id { get; set; }
        public string acadyear { get; set; }
        public string file_name { get; set; }
        public string descs { get; set; }
    }
}
