/*
 * Holds an allocation string together with a staff code.
 */
namespace ralvoria.Model
{
    class CourseAllocationString
    {
        public string allocationString { get; set; }
        public string empcode { get; set; }
    }
}
