using System;

namespace BrimeLor
{
    /// <summary>
    /// Marks a native call that ToolsDLLBase may run by name. The first text is a description or
    /// "NOSCRIPT"; the parameters' descriptions follow.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AttributesDescriptionAttribute : Attribute
    {
        private string[] _text;
        public string[] Text { get { return _text; } }
        public AttributesDescriptionAttribute(params string[] text)
        {
            _text = text;
        }
    }
}
