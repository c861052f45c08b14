/*
 * Describes one programme choice an applicant made, with a label computed from its programme name
 * and session.
 */
namespace ralvoria.Model
{
    public class ApplicChoiceModel
    {
        public int ID { get; set; }
        public string firmNo { get; set; }
        public string prog_id { get; set; }
        public string app_session { get; set; }
        public string prog_name { get; set; }
        public string choiceNo { get; set; }
        /// <summary>
        /// Only the programme name and session are placed in the label, so "Nursing" with session
        /// "Day" reads "Nursing - (Day)".
        /// </summary>
        public string choice_name { get { return string.Format("{1} - ({2})", choiceNo, prog_name, app_session); } }
    }
}
