namespace ralvoria.Model
{
    /// <summary>
    /// A lecturer's teaching claim for one class in a period (myclaims), with the number of
    /// lectures recorded under it.
    /// </summary>
    class ClaimModel
    {
        public string claimID { get; set; }
        public string course_id { get; set; }
        public string course_name { get; set; }
        public string prog_name { get; set; }
        public int lectures { get; set; }
        public string course_info { get => course_id + " - " + course_name; }
    }
}
