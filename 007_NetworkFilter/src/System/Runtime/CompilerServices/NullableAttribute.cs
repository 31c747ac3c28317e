#pragma warning disable 1591
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableAttribute"/> class
        /// with a single <paramref name="transformFlag"/>.
        /// </summary>
        public NullableAttribute(byte transformFlag)
        {
            NullableFlags = new [] {transformFlag};
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NullableAttribute"/> class.
        /// </summary>
        public NullableAttribute(byte[] transformFlags)
        {
            NullableFlags = transformFlags;
        }
    }
}
