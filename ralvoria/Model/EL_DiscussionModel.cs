/*
 * Holds one discussion topic for a class, with its posting date and status.
 */
using System;

namespace ralvoria.Model
{
    public class EL_DiscussionModel
    {
        public int id { get; set; }
        public string class_id { get; set; }
        public string topic { get; set; }
        public DateTime date_posted { get; set; }
        public string discussion_status { get; set; }
    }
}
