/*
 * Evaluates an expression string against a message envelope and returns a result of the caller's
 * type.
 */
using SimpleServiceBus.Bus;

namespace SimpleServiceBus.Utilities.ExpressionEval
{
    public interface IMessageExpressionEvaluator
    {
        T Evaluate<T>(string expression, MessageEnvelope message);
    }
}
