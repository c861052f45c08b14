/*
 * Holds a single result string for coursework.
 */
namespace ralvoria.Model
{
    class CourseworkStringModel
    {
        public string resultString { get; set; }
    }
}
