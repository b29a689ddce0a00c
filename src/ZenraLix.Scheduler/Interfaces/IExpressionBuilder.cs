/*
 * Declares a contract for objects that produce an expression as a string.
 */
namespace ZenraLix.Scheduler.Interfaces
{
    public interface IExpressionBuilder
    {
        string BuildExpression();
    }
}
