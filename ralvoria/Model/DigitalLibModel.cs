/*
 * Holds one digital library category and maps its name to an icon file and a descriptive label.
 * Both properties lowercase the name and test substrings in a fixed order, and the first match
 * wins. A null category throws on access. The two properties test in different orders, so one name
 * can land on different groups in each.
 */
using System;

namespace ralvoria.Model
{
    class DigitalLibModel
    {
        public string main_category { get; set; }
        public string icon
        {
            get
            {
                // The "general" test comes first. "General Law" therefore gets the general icon,
                // not the law icon.
                if (main_category.ToLower().Contains("general"))
                {
                    return "lib_general.png";
                }
                else if (main_category.ToLower().Contains("law"))
                {
                    return "lib_law.png";
                }
                else if (main_category.ToLower().Contains("all"))
                {
                    return "lib_all.png";
                }
                else return "lib_med.png";
            }
        }

        public string lib_details
        {
            get
            {
                // "med" is tested first here. "General Medicine" therefore gets the medical label,
                // while its icon above is the general one.
                if (main_category.ToLower().Contains("med"))
                {
                    return "Medical Studies Library";
                }
                else if (main_category.ToLower().Contains("law"))
                {
                    return "Law Studies Library";
                }
                else if (main_category.ToLower().Contains("all"))
                {
                    return "All library Resources";
                }
                else return "General Library Resources";
            }
        }
    }
}
