using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that the compiler should embed
    /// the attributes in the current compilation.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute with no members. It is declared here so the compiler can use it when
        /// the target framework lacks it.
        /// </summary>
        public EmbeddedAttribute()
        {
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Specifies the null state of the annotated element.
    /// This attribute indicates the null state of a non-value
    /// type. A value type is always non-nullable.
    /// </summary>
    /// <remarks>
    /// This type is intended for use by compilers. It should
    /// not be used in user code, otherwise future compiler versions
    /// may leave your application in an undefined state.
    /// </remarks>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Event |
        AttributeTargets.Field |
        AttributeTargets.GenericParameter |
        AttributeTargets.Parameter |
        AttributeTargets.Property |
        AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// Flags specifying metadata related to nullable reference types.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Initializes the attribute with the specified
        /// nullability flags.
        /// </summary>
        /// <param name="b">The nullability flag value.</param>
        public NullableAttribute(byte b)
            => NullableFlags = new[] { b };

        /// <summary>
        /// Initializes the attribute with the specified
        /// nullability flags.
        /// </summary>
        /// <param name="b">The nullability flag value.</param>
        public NullableAttribute(byte[] b)
            => NullableFlags = b;
    }

    /// <summary>
    /// Specifies the null state of the annotated element.
    /// This attribute specifies the default nullability context
    /// for a context region. A context defines a set of null state
    /// values that can be used for nested code. This attribute defines
    /// the default context for the specific code
    /// element it applies to.
    /// </summary>
    /// <remarks>
    /// This type is intended for use by compilers. It should
    /// not be used in user code, otherwise future compiler versions
    /// may leave your application in an undefined state.
    /// </remarks>
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Delegate |
        AttributeTargets.Interface |
        AttributeTargets.Method |
        AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Flag specifying metadata related to nullable reference types.
        /// </summary>
        public readonly byte Flag;

        /// <summary>
        /// Initializes the attribute with the specified default
        /// nullability context.
        /// </summary>
        /// <param name="b">The default nullability flag.</param>
        public NullableContextAttribute(byte b)
            => Flag = b;
    }
}
