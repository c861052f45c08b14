/*
 * Holds one digital library item with descriptive metadata, its address, the uploader and its
 * size.
 */
using System;

namespace ralvoria.Model
{
    public class EL_DigitalLibraryModel
    {
        public int DOID { get; set; }
        public string title { get; set; }
        public string Description { get; set; }
        public string author { get; set; }
        public string YearCreated { get; set; }
        public DateTime DateUploaded { get; set; }
        public string ResourceLanguage { get; set; }
        public string SubjectArea { get; set; }
        public string DigitalAddress { get; set; }
        public string uploadedBy { get; set; }
        public double fileSize { get; set; }
        /// <summary>
        /// Divides the stored size by 1000 in floating point, so 2500 gives 2.5. A size of 0 gives
        /// 0, not an error.
        /// </summary>
        public double file_size { get { return fileSize/1000.00; } }
    }
}
