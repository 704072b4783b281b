/*
 * Declares the attribute through which the runtime lets this assembly reach non-public members of
 * the two named game assemblies.
 */
using System.Runtime.CompilerServices;

[assembly:IgnoresAccessChecksTo("assembly_valheim")]
[assembly:IgnoresAccessChecksTo("assembly_utils")]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        /// <summary>
        /// The runtime reads the name from assembly metadata, so the constructor stores nothing.
        /// </summary>
        public IgnoresAccessChecksToAttribute(string assemblyName) {}
    }
}
