/*
 * Empty base class that every token type derives from; it defines no members.
 */
namespace Cyronor.Methods.Conditions.Tokens
{
    public class Token
    {
    }
}
