/*
 * An XML element node with attribute attaching, namespace prefix lookup and an emptiness flag;
 * when the flag is false, the nullable analysis treats Children as non-null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Newtonsoft.Json.Converters
{
    internal interface IXmlElement : IXmlNode
    {
        void SetAttributeNode(IXmlNode attribute);
        string GetPrefixOfNamespace(string? namespaceUri);
        [MemberNotNullWhen(false, "Children")]
        bool IsEmpty { get; }
    }
}
