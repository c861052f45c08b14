using Xamarin.Essentials;

namespace ralvoria.Libraries
{
    /// <summary>
    /// Header text of the class pages, built from the class stored when it was opened.
    /// </summary>
    public class EL_Headers
    {
        public string class_header => Preferences.Get("acad", "-") + "\n" + Preferences.Get("course_id", "-") + " :: "
            + Preferences.Get("course_name", "-") + " :: " + Preferences.Get("prog_name", "-");
    }
}
