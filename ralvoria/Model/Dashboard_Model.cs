/*
 * Holds dashboard counts for members, resources and libraries, stored as strings.
 */
namespace ralvoria.Model
{
    class Dashboard_Model
    {
        public string Members { get; set; }
        public string Resources { get; set; }
        public string Libraries { get; set; }
    }
}
