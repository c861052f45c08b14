/*
 * Holds one home screen tile with an image, a label and two fact strings, all set through the
 * constructor.
 */
using Xamarin.Forms;

namespace ralvoria.Model
{
    public class EL_HomeData
    {
        public string data_image { get; set; }
        public string ItemName { get; set; }
        public string data_fact_1 { get; set; }
        public string data_fact_2 { get; set; }

        /// <summary>
        /// The arguments map in order to the image, the item name and the two facts, with no
        /// checks.
        /// </summary>
        public EL_HomeData(string img, string label, string fact_1, string fact_2)
        {
            data_image = img;
            ItemName = label;
            data_fact_1 = fact_1;
            data_fact_2 = fact_2;
        }
    }
}
