namespace ralvoria.Model
{
    /// <summary>
    /// A student's registration for one academic year and semester.
    /// </summary>
    public class RegistrationModel
    {
        public string AcademicYr { get; set; }
        public string Sem { get; set; }
        public string sem_label { get; set; }
        public string stat_name { get; set; }
        public bool disp_stat { get; set; }
        public string cyear { get; set; }
        public string WardenRegStatus { get; set; }
        public string Clearance { get; set; }
    }
}
