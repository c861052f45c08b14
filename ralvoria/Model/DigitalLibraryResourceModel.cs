/*
 * Holds one digital library resource and builds its download address by appending the file name to
 * a fixed content base address.
 */
using System;

namespace ralvoria.Model
{
    class DigitalLibraryResourceModel
    {
        public string doid { get; set; }
        public string description { get; set; }
        public string file_size { get; set; }
        public string file_name { get; set; }
        public DateTime date_uploaded { get; set; }
        public string main_category { get; set; }
        public string sub_category { get; set; }
        public string DigitalAddress
        {
            get
            {
                // The file name is appended as it stands, with no escaping. A name containing
                // spaces or "#" therefore goes into the address unchanged.
                return "https://portal.campus.example/digitallib/mobile/content/" + file_name;
            }
        }
    }
}
