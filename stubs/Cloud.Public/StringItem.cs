// Stand-in for the framework's string parameter item: one named string value handed to the
// database classes in place of an anonymous object. The name is the argument as the caller wrote
// it (new StringItem(code) binds @code).
using System.Runtime.CompilerServices;

namespace Cloud.Public
{
    public class StringItem
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        public StringItem(string value, [CallerArgumentExpression("value")] string name = null)
        {
            Value = value;
            Name = (name ?? "").Trim().TrimStart('@');
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>Lets net48 callers pass the text of an argument (C# 10).</summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute
    {
        public CallerArgumentExpressionAttribute(string parameterName) { ParameterName = parameterName; }
        public string ParameterName { get; }
    }
}
