/*
 * Holds the data for an exam card: student name, clearance status and date, programme, residence,
 * academic year, semester, balance, year of study and a registration id. Most values are kept as
 * strings.
 */
namespace ralvoria.Model
{
    class ExamCardDataModel
    {
        public string stud_name { get; set; }
        public string clear_status { get; set; }
        public string DateClear { get; set; }
        public string details { get; set; }
        public string prog { get; set; }
        public string residence { get; set; }
        public string academicyr { get; set; }
        public string semester { get; set; }
        public string curr_balance { get; set; }
        public string cyear { get; set; }
        public string Teller { get; set; }
        public int regid { get; set; }
        public string stud_reg_no { get; set; }
    }
}
