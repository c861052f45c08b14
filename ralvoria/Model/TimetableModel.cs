namespace ralvoria.Model
{
    /// <summary>
    /// A lecture slot of a lecturer's personal timetable.
    /// </summary>
    public class TimetableModel
    {
        public string SID { get; set; }
        public string course_id { get; set; }
        public string course_name { get; set; }
        public string prog_name { get; set; }
        public string duration { get; set; }
        public string lecture_day { get; set; }
        public string lecture_status { get; set; }
    }
}
