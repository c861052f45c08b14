/*
 * Holds one electronic resource with its name, type, summary and address.
 */
namespace ralvoria.Model
{
    public class EL_EResourceModel
    {
        public int doid { get; set; }
        public string resource_name { get; set; }
        public string resource_type { get; set; }
        public string resource_summary { get; set; }
        public string resource_url { get; set; }
    }
}
