#if NETSTANDARD || NETFRAMEWORK || NETCOREAPP

namespace Microsoft.CodeAnalysis
{
    [System.AttributeUsage(System.AttributeTargets.Assembly |
                           System.AttributeTargets.Module |
                           System.AttributeTargets.Class |
                           System.AttributeTargets.Interface |
                           System.AttributeTargets.Delegate |
                           System.AttributeTargets.Struct |
                           System.AttributeTargets.Enum)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

namespace System.Runtime.CompilerServices
{
    [Microsoft.CodeAnalysis.Embedded]
    [System.AttributeUsage(System.AttributeTargets.Property |
                           System.AttributeTargets.ReturnValue |
                           System.AttributeTargets.Parameter,
        AllowMultiple = false, Inherited = false)]
    internal sealed class IsReadOnlyAttribute : System.Attribute
    {
    }
}
#endif
