/*
 * Holds one dashboard tile with a name and two fact strings.
 */
namespace ralvoria.Model
{
    public class EL_StaffDashboardModel
    {
        public string ItemName { get; set; }
        public string Fact_1 { get; set; }
        public string Fact_2 { get; set; }
    }
}
