namespace ralvoria.Model
{
    /// <summary>
    /// One student's coursework marks in a class (classcourseworkresults), with the class's
    /// maximum mark for each of the five assessments.
    /// </summary>
    class CourseworkMarksModel
    {
        public double cwid { get; set; }
        public string stud_reg_no { get; set; }
        public string stud_name { get; set; }
        public double cw1 { get; set; }
        public double cw2 { get; set; }
        public double cw3 { get; set; }
        public double cw4 { get; set; }
        public double cw5 { get; set; }
        public int cw_max_1 { get; set; }
        public int cw_max_2 { get; set; }
        public int cw_max_3 { get; set; }
        public int cw_max_4 { get; set; }
        public int cw_max_5 { get; set; }
        public string stud_details { get => stud_name + " [" + stud_reg_no + "]"; }
        public string marks_info { get => string.Format("ASSMT: {0} | {1} | {2}   TESTS: {3} | {4}", cw1, cw2, cw3, cw4, cw5); }
    }

    /// <summary>
    /// One student's exam marks in a class (classexamresults): the mark per question, the
    /// class's maximum per question and the student's exam type (Regular, Retake...).
    /// </summary>
    class ExamMarksModel
    {
        public double exid { get; set; }
        public string stud_reg_no { get; set; }
        public string stud_name { get; set; }
        public string examstat { get; set; }
        public double q1 { get; set; }
        public double q2 { get; set; }
        public double q3 { get; set; }
        public double q4 { get; set; }
        public double q5 { get; set; }
        public double q6 { get; set; }
        public double q7 { get; set; }
        public double q8 { get; set; }
        public double q9 { get; set; }
        public double q10 { get; set; }
        public double max_1 { get; set; }
        public double max_2 { get; set; }
        public double max_3 { get; set; }
        public double max_4 { get; set; }
        public double max_5 { get; set; }
        public double max_6 { get; set; }
        public double max_7 { get; set; }
        public double max_8 { get; set; }
        public double max_9 { get; set; }
        public double max_10 { get; set; }
        public string stud_details { get => stud_name + " [" + stud_reg_no + "]"; }
        public double total { get => q1 + q2 + q3 + q4 + q5 + q6 + q7 + q8 + q9 + q10; }
    }
}
