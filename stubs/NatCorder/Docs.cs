// Stand-in for NatCorder's documentation attribute.
using System;

namespace NatCorderU.Docs
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class DocAttribute : Attribute
    {
        public DocAttribute(string descriptionKey)
        {
            DescriptionKey = descriptionKey;
        }

        public string DescriptionKey { get; }
    }
}
