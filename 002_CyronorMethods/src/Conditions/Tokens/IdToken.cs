/*
 * Token carrying a text Value that is set at construction and read-only afterwards.
 */
namespace Cyronor.Methods.Conditions.Tokens
{
    public class IdToken : Token
    {
        public IdToken(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
