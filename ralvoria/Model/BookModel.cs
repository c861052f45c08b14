/*
 * Holds one library catalogue entry with its location, class number, title, publisher, author,
 * volume and ISBN. Every field is a string, including the copy count and the publication date.
 */
namespace ralvoria.Model
{
    class BookModel
    {
        public string relevance  { get; set; }
        public string library_name { get; set; }
        public string library_location { get; set; }
        public string class_no  { get; set; }
        public string resource_tittle  { get; set; }
        public string resource_pub_date  { get; set; }
        public string resource_publisher { get; set; }
        public string no_copies  { get; set; }
        public string Author  { get; set; }
        public string pub_place  { get; set; }
        public string vol_no  { get; set; }
        public string isbn  { get; set; }

    }
}
