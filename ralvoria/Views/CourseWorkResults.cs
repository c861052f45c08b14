/*
 * Plugs the coursework endpoint and titles into the StudentResults base class and overrides only
 * the step that turns the server's JSON reply into a list.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using ralvoria.Model;

namespace ralvoria.Views
{
    /// <summary>
    /// The signed-in student's coursework results, one line a course.
    /// </summary>
    public class CourseWorkResults : StudentResults
    {
        public CourseWorkResults(string campus) : base(campus, "studentcourseworkresults", "Coursework", "MY COURSEWORK RESULTS")
        {
        }

        /// <summary>
        /// A JSON reply of null gives a null list, which makes the List constructor throw.
        /// </summary>
        protected override IEnumerable Parse(string json) => new List<CourseworkStringModel>(JsonConvert.DeserializeObject<List<CourseworkStringModel>>(json));
    }
}
