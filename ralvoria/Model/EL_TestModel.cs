/*
 * Holds one test for a class: its text, creation time, deadline, start and end times, and an
 * upload status.
 */
using System;

namespace ralvoria.Model
{
    public class EL_TestModel
    {
        public int id { get; set; }
        public string class_id { get; set; }
        public string task_text { get; set; }
        public DateTime date_created { get; set; }
        public DateTime deadline { get; set; }
        public DateTime start_time { get; set; }
        public DateTime end_time { get; set; }
        public string uploadStatus { get; set; }
    }
}
