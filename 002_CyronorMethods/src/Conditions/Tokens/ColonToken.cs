/*
 * Member-less Token subclass; instances are distinguished only by their type.
 */
namespace Cyronor.Methods.Conditions.Tokens
{
    public class ColonToken : Token
    {
    }
}
