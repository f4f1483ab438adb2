namespace Cyronor.Base.Abstractions
{
    /// <summary>
    /// Marks a simple condition. It has no members: SimpleConditionBuilder finds the class's Evaluate
    /// method by reflection and binds its arguments by parameter name.
    /// </summary>
    public interface ISimpleCondition
    {
    }
}
