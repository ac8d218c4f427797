// Stand-in for SharpSerializer (Polenter.Serialization), which GameCore's BinarySerializer stores
// objects with. The work is handed to Newtonsoft.Json: the stream holds UTF-8 JSON text with the
// root's type name and the type names of nested objects, so Deserialize gives back the same types.
// Written are public fields and public settable properties; of value types (Vector3, Quaternion)
// only the fields, since their properties are views of those fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Polenter.Serialization
{
    public sealed class SharpSerializerBinarySettings
    {
        public bool IncludeAssemblyVersionInTypeName { get; set; } = true;
        public bool IncludeCultureInTypeName { get; set; } = true;
        public bool IncludePublicKeyTokenInTypeName { get; set; } = true;
    }

    public sealed class SharpSerializer
    {
        private readonly TypeNames typeNames;
        private readonly JsonSerializer json;

        public SharpSerializer(SharpSerializerBinarySettings settings)
        {
            typeNames = new TypeNames(settings ?? new SharpSerializerBinarySettings());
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
                ["type"] = data == null ? null : typeNames.Name(data.GetType()),
                ["value"] = data == null ? JValue.CreateNull() : JToken.FromObject(data, json)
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
            var typeName = (string)root["type"];
            if (typeName == null)
            {
                return null;
            }
            return root["value"].ToObject(typeNames.Find(typeName), json);
        }
    }

    internal sealed class TypeNames : ISerializationBinder
    {
        private readonly SharpSerializerBinarySettings settings;

        public TypeNames(SharpSerializerBinarySettings settings)
        {
            this.settings = settings;
        }

        public string Name(Type type)
        {
            string name = type.AssemblyQualifiedName;
            if (!settings.IncludeAssemblyVersionInTypeName)
            {
                name = Regex.Replace(name, @", Version=[^,\]]*", "");
            }
            if (!settings.IncludeCultureInTypeName)
            {
                name = Regex.Replace(name, @", Culture=[^,\]]*", "");
            }
            if (!settings.IncludePublicKeyTokenInTypeName)
            {
                name = Regex.Replace(name, @", PublicKeyToken=[^,\]]*", "");
            }
            return name;
        }

        public Type Find(string name)
        {
            return Type.GetType(name, LoadAssembly, null, true);
        }

        private static Assembly LoadAssembly(AssemblyName name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name)
                ?? Assembly.Load(name);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = Name(serializedType);
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            return Find(assemblyName == null ? typeName : typeName + ", " + assemblyName);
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
