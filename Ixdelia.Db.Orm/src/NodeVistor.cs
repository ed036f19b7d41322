/*
 * Turns a boolean lambda over T into SQL WHERE text by walking its expression tree and appending
 * to one StringBuilder. VisitBinary wraps each side in parentheses and joins them with the
 * operator GetBinaryOperator maps. Members of the lambda's parameter become bracketed column
 * names. Members reached from captured variables are evaluated right away by GetExpressionValue
 * and written as literals. GetConditionString returns everything appended since the visitor was
 * created.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Ixdelia.Db.Orm
{
    public class NodeVistor<T> : ExpressionVisitor
    {
        /// <summary>
        /// Accumulates text across all visits and is never cleared.
        /// </summary>
        private StringBuilder builder = new StringBuilder();

        public string GetConditionString()
        {
            return builder.ToString();
        }

        /// <summary>
        /// Writes (left)op(right), recursing into nested comparisons. For x =&gt; x.Name == "a"
        /// &amp;&amp; x.Age &gt; 3 the text is (( [Name] )=('a'))and(( [Age] )&gt;(3)).
        /// </summary>
        protected override Expression VisitBinary(BinaryExpression binary)
        {
            Expression Left = binary.Left;
            builder.Append("(");
            // Binary, member and constant operands are written directly, and a conversion through
            // its operand; any other node, such as a method call, is left out of the text.
            if (Left is BinaryExpression)
            {
                VisitBinary(binary.Left as BinaryExpression);
            }
            else if (Left is MemberExpression)
            {
                VisitMember(Left as MemberExpression);
            }
            else if (Left is ConstantExpression)
            {
                VisitConstant(Left as ConstantExpression);
            }
            else if (Left.NodeType == ExpressionType.Convert)
            {
                Visit(Left);
            }
            // Comparing with null writes ( [Name] )=(null), which SqliteSql.DealWithSql later
            // rewrites.
            string opt = GetBinaryOperator(binary.NodeType);
            builder.Append(")" + opt + "(");
            Expression right = binary.Right;
            if (right is BinaryExpression)
            {
                VisitBinary(binary.Right as BinaryExpression);
            }
            else if (right is MemberExpression)
            {
                VisitMember(right as MemberExpression);
            }
            else if (right is ConstantExpression)
            {
                VisitConstant(right as ConstantExpression);
            }
            else if (right.NodeType == ExpressionType.Convert)
            {
                Visit(right);
            }
            builder.Append(")");
            return binary;
        }

        /// <summary>
        /// Writes a constant as a literal. A non-null string goes in single quotes with each quote
        /// doubled, so it's becomes 'it''s'. Null becomes null, and any other value is formatted by
        /// string.Format with the current culture.
        /// </summary>
        protected override Expression VisitConstant(ConstantExpression expression)
        {
            if (expression.Type == typeof(string) && expression.Value != null)
            {
                builder.Append(string.Format("'{0}'", (expression.Value as string)?.Replace("'", "''")));
            }
            else if (expression.Value == null)
            {
                builder.Append("null");
            }
            else
            {
                builder.Append(string.Format("{0}", expression.Value));
            }
            return expression;
        }

        /// <summary>
        /// A member whose root expression is the lambda parameter, as in x.Name, is written as a
        /// column. Any other member is evaluated and written as a literal.
        /// </summary>
        protected override Expression VisitMember(MemberExpression member)
        {
            Expression expression = member.Expression;
            while (expression != null && expression.GetType() == typeof(MemberExpression))
            {
                expression = (expression as MemberExpression).Expression;
            }
            if (expression is ParameterExpression)
            {
                var fieldOrPropName = member.Member.Name;
                var pi = typeof(T).GetProperty(fieldOrPropName);
                // The member's own name is written, not a [Column] name.
                var proName = pi?.Name ?? fieldOrPropName;
                builder.Append(" [" + proName + "] ");
            }
            else
            {
                // Captured locals are fields of a closure object, so x => x.Age > limit inlines
                // limit's current value, e.g. 3.
                string value = GetExpressionValue(member);
                // Quotes only when the member's declared type is string; other values are written
                // through ToString, and null as null.
                if (
                     ((member.Member.MemberType == MemberTypes.Field) && ((member.Member as FieldInfo).FieldType == typeof(string))) ||
                     ((member.Member.MemberType == MemberTypes.Property) && ((member.Member as PropertyInfo).PropertyType == typeof(string)))
                     )
                {
                    builder.Append(value == null ? "null" : "'" + value.Replace("'", "''") + "'");
                }
                else
                {
                    builder.Append(value ?? "null");
                }
            }
            return member;
        }


        //计算表达式的值
        private string GetExpressionValue(MemberExpression member)
        {
            // Boxing to object lets one Func<object> shape serve any member type; the compiled
            // getter performs the access.
            var objectMemberExpression = Expression.Convert(member, typeof(object));
            var getterLambda = Expression.Lambda<Func<object>>(objectMemberExpression);
            var getter = getterLambda.Compile();
            if (getter.Invoke() != null)
            {
                return getter.Invoke().ToString();
            }
            return null;
        }


        //取得对应的运算符 
        private static string GetBinaryOperator(ExpressionType type)
        {
            // Maps a node type to its SQL text. The bitwise And and Or map to & and |, and any
            // node type not listed throws NotSupportedException.
            switch (type)
            {
                case ExpressionType.Add:
                case ExpressionType.AddChecked:
                    return "+";
                case ExpressionType.And:
                    return "&";
                case ExpressionType.AndAlso:
                    return "and";
                case ExpressionType.Divide:
                    return "/";
                case ExpressionType.Equal:
                    return "=";
                case ExpressionType.GreaterThan:
                    return ">";
                case ExpressionType.GreaterThanOrEqual:
                    return ">=";
                case ExpressionType.LessThan:
                    return "<";
                case ExpressionType.LessThanOrEqual:
                    return "<=";
                case ExpressionType.Not:
                    return "!";
                case ExpressionType.NotEqual:
                    return "<>";
                case ExpressionType.Or:
                    return "|";
                case ExpressionType.OrElse:
                    return "or";
                case ExpressionType.Subtract:
                case ExpressionType.SubtractChecked:
                    return "-";
                case ExpressionType.IsTrue:
                    return "1=1";
                case ExpressionType.IsFalse:
                    return "1=0";
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
