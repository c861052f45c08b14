namespace ralvoria.Libraries
{
    /// <summary>
    /// An emoji given by its Unicode code point.
    /// </summary>
    public class Emoji
    {
        readonly int _code;

        public Emoji(int code)
        {
            _code = code;
        }

        public override string ToString() => char.ConvertFromUtf32(_code);
    }
}
