using System;
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    /// Used to indicate a type is a readonly struct instead of a regular struct.
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
