/*
 * Holds one coursework task for a class, with its text, creation time and deadline.
 */
using System;

namespace ralvoria.Model
{
    public class EL_CourseWorkModel
    {
        public int id { get; set; }
        public string class_id { get; set; }
        public string task_text { get; set; }
        public DateTime date_created { get; set; }
        public DateTime deadline { get; set; }
    }
}
