/*
 * Exposes a shared type environment preloaded with the built-in type names, and reads or writes
 * lists of top-level elements as binary files. Serialize converts each element with
 * LambdaSerializer and writes the array with BinaryFormatter. Deserialize reads the array back
 * through a binder that limits which types may be materialized, then rebuilds each element with
 * InternalTermSource.Generator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TreeLanguage.Serialization;
using Utilities;

namespace TreeLanguage.Core
{
    public class PlainEnvironment
    {
        private static readonly LambdaEnvironment.EnvironmentBuilder _Builder;

        /// <summary>
        /// Instance hands out the builder itself, typed as ITypeEnvironment, so every caller
        /// receives the same object.
        /// </summary>
        public static ITypeEnvironment Instance => _Builder;

        static PlainEnvironment()
        {
            _Builder = TypeEnvironment.ToBuilder(TypeEnvironment.Empty);
            _Builder.AddTypes(StaticEnvironment.BuiltInTypeNames);
        }

        public static IReadOnlyList<ICodedTopElement> Deserialize(string path)
        {
            var formatter = new BinaryFormatter { Binder = new TopElementBinder() };
            // FileMode.Open throws when the file is missing, and the cast throws if the stored
            // graph is not a SerializableTopElement array.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                return ((SerializableTopElement[])formatter.Deserialize(stream))
                    .Select(s => s.Deserialize(InternalTermSource.Generator)).ToList();
            }
        }

        public static void Serialize(string path, IEnumerable<ICodedTopElement> elements)
        {
            var serializables = elements.Select(e => LambdaSerializer.Serialize(e)).ToArray();
            var formatter = new BinaryFormatter();
            // FileMode.Create overwrites any existing file at the path.
            using (Stream stream = new FileStream(path, FileMode.Create)) {
                formatter.Serialize(stream, serializables);
            }
        }

        private sealed class TopElementBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, a name that cannot be resolved yields null and is
                // reported by the same SerializationException as a rejected type.
                var type = Type.GetType(Assembly.CreateQualifiedName(assemblyName, typeName), false);
                if (type == null || !IsAllowed(type)) {
                    throw new SerializationException($"Type not allowed: '{typeName}'");
                }
                return type;
            }

            /// <summary>
            /// Arrays and closed generics pass only when their element type, or their definition
            /// and every type argument, pass. Any other type must come from the serialization or
            /// utility assembly, be a primitive, enum, string or decimal, or be a core-library type
            /// in System.Collections.Generic.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray) {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType && !type.IsGenericTypeDefinition) {
                    return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
                }
                if (type.Assembly == typeof(SerializableTopElement).Assembly || type.Assembly == typeof(ICountable<>).Assembly) {
                    return true;
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || (type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic");
            }
        }
    }
}
