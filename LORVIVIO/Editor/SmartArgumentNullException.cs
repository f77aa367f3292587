/*
 * Builds an ArgumentNullException named by the parameter a lambda refers to.
 */
using System;
using System.Linq.Expressions;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// An ArgumentNullException that takes its parameter name from a lambda, e.g.
    /// new SmartArgumentNullException(() => reader).
    /// </summary>
    public class SmartArgumentNullException : ArgumentNullException
    {
        public SmartArgumentNullException(Expression<Func<object>> parameter)
            : base(NameOf(parameter))
        {
        }

        private static string NameOf(Expression<Func<object>> parameter)
        {
            Expression body = parameter.Body;
            // Boxing a value-typed capture to object wraps it in a Convert node; unwrap it first.
            var conversion = body as UnaryExpression;
            if (conversion != null)
            {
                body = conversion.Operand;
            }
            var member = body as MemberExpression;
            // Captured variables read as closure fields named like the variable; other bodies fall
            // back to their text.
            return member == null ? body.ToString() : member.Member.Name;
        }
    }
}
