using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// A symbol annotated with this attribute is Embedded, meaning a copy 
    /// of the attribute will be embedded in compilations referencing it.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
