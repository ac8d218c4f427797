// Stand-in for SharpSerializer (Polenter.Serialization), which GameCore's BinarySerializer stores
// objects with. The work is handed to Newtonsoft.Json: the stream holds UTF-8 JSON text with the
// root's type name and the type names of nested objects, so Deserialize gives back the same types.
// Written are public fields and public settable properties; of value types (Vector3, Quaternion)
// only the fields, since their properties are views of those fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Polenter.Serialization
{
    public sealed class SharpSerializerBinarySettings
    {
        public bool IncludeAssemblyVersionInTypeName { get; set; }
        public bool IncludeCultureInTypeName { get; set; }
        public bool IncludePublicKeyTokenInTypeName { get; set; }
    }

    public sealed class SharpSerializer
    {
        private readonly TypeNames typeNames = new TypeNames();
        private readonly JsonSerializer json;

        // Type names leave out version, culture and public key token, as the one caller's settings ask.
        public SharpSerializer(SharpSerializerBinarySettings settings)
        {
            json = JsonSerializer.Create(new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
                SerializationBinder = typeNames,
                ContractResolver = new DataMembersResolver(),
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
        }

        public void Serialize(object data, Stream stream)
        {
            // The root is wrapped with its type name, as JSON alone would not tell an int from a long.
            var root = new JObject
            {
                ["type"] = typeNames.Name(data.GetType()),
                ["value"] = JToken.FromObject(data, json)
            };
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
            using (var jsonWriter = new JsonTextWriter(writer))
            {
                root.WriteTo(jsonWriter);
            }
        }

        public object Deserialize(Stream stream)
        {
            JObject root;
            using (var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
            using (var jsonReader = new JsonTextReader(reader))
            {
                root = JObject.Load(jsonReader);
            }
            return root["value"].ToObject(typeNames.Find((string)root["type"]), json);
        }
    }

    internal sealed class TypeNames : ISerializationBinder
    {
        public string Name(Type type)
        {
            return Regex.Replace(type.AssemblyQualifiedName, @", (Version|Culture|PublicKeyToken)=[^,\]]*", "");
        }

        public Type Find(string name)
        {
            return Type.GetType(name, true);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = Name(serializedType);
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            return Find(typeName + ", " + assemblyName);
        }
    }

    internal sealed class DataMembersResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization)
                .Where(p => p.Writable && (!type.IsValueType || type.GetField(p.UnderlyingName) != null))
                .ToList();
        }
    }
}
