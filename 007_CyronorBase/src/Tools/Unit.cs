/*
 * Single shared placeholder value used as the result of tasks that produce nothing.
 */
namespace Cyronor.Base.Tools
{
    public class Unit
    {
        private Unit() { }

        public static Unit Value { get; } = new Unit();
    }
}
