// Bridge for the `Google.ProtoBuf` attributes the data classes are written with: protobuf-net (namespace ProtoBuf)
// does the serializing; its attributes are sealed, so these are mapped into its default RuntimeTypeModel
// once, when this assembly is first used.
using System;
using System.Reflection;
using ProtoBuf.Meta;

namespace System.Runtime.CompilerServices
{
    // Lets the C# compiler emit a module initializer on .NET Framework 4.8.
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Google.ProtoBuf
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class ProtoContractAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = false)]
    public sealed class ProtoMemberAttribute : Attribute
    {
        public ProtoMemberAttribute(int tag) { Tag = tag; }
        public int Tag { get; }
    }

    internal static class ProtoBridge
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            Type[] types;
            try { types = typeof(ProtoBridge).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types; }
            foreach (var type in types)
            {
                if (type == null || !type.IsDefined(typeof(ProtoContractAttribute), false)) continue;
                var metaType = RuntimeTypeModel.Default.Add(type, false);
                foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    var attr = (ProtoMemberAttribute)Attribute.GetCustomAttribute(member, typeof(ProtoMemberAttribute));
                    if (attr != null) metaType.Add(attr.Tag, member.Name);
                }
            }
        }
    }
}
