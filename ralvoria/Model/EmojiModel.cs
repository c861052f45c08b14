/*
 * Holds one emoji as a name and a code.
 */
namespace ralvoria.Model
{
    public class EmojiModel
    {
        public string emoji_code { get; set; }
        public string emoji_name { get; set; }
        /// <summary>
        /// The name comes first and the code second, the reverse of the field order above.
        /// </summary>
        public EmojiModel(string nm, string code)
        {
            emoji_code = code;
            emoji_name = nm;
        }
    }
}
