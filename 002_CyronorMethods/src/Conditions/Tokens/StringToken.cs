/*
 * Token carrying a text Value that is set at construction and read-only afterwards.
 */
namespace Cyronor.Methods.Conditions.Tokens
{
    public class StringToken : Token
    {
        public StringToken(string str)
        {
            Value = str;
        }

        public string Value { get; }
    }
}
