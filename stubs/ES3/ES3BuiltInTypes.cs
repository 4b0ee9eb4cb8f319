// Stand-in for Easy Save 3's built-in ES3Types (save serializer): primitives, enums, Color, arrays, collections, dictionaries, reflected classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ES3Internal;
using UnityEngine;

namespace ES3Types
{
    public class ES3PrimitiveType : ES3Type
    {
        internal ES3PrimitiveType(Type type) : base(type)
        {
        }

        internal override bool IsBare => true;

        public override void Write(object obj, ES3Writer writer)
        {
            switch (obj)
            {
                case bool v: writer.WritePrimitive(v); break;
                case byte v: writer.WritePrimitive(v); break;
                case sbyte v: writer.WritePrimitive(v); break;
                case char v: writer.WritePrimitive(v); break;
                case decimal v: writer.WritePrimitive(v); break;
                case double v: writer.WritePrimitive(v); break;
                case float v: writer.WritePrimitive(v); break;
                case int v: writer.WritePrimitive(v); break;
                case uint v: writer.WritePrimitive(v); break;
                case long v: writer.WritePrimitive(v); break;
                case ulong v: writer.WritePrimitive(v); break;
                case short v: writer.WritePrimitive(v); break;
                case ushort v: writer.WritePrimitive(v); break;
                case byte[] v: writer.WritePrimitive(v); break;
                default: writer.WritePrimitive((string)obj); break;
            }
        }

        public override Task WriteAsync(object obj, ES3Writer writer)
        {
            Write(obj, writer);
            return Task.CompletedTask;
        }

        public override object Read<T>(ES3Reader reader)
        {
            if (type == typeof(byte[]))
                return reader.ReadByteArray();
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return reader.ReadBool();
                case TypeCode.Byte: return reader.ReadByte();
                case TypeCode.SByte: return reader.ReadSbyte();
                case TypeCode.Char: return reader.ReadChar();
                case TypeCode.Decimal: return reader.ReadDecimal();
                case TypeCode.Double: return reader.ReadDouble();
                case TypeCode.Single: return reader.ReadFloat();
                case TypeCode.Int32: return reader.ReadInt();
                case TypeCode.UInt32: return reader.ReadUint();
                case TypeCode.Int64: return reader.ReadLong();
                case TypeCode.UInt64: return reader.ReadUlong();
                case TypeCode.Int16: return reader.ReadShort();
                case TypeCode.UInt16: return reader.ReadUshort();
                default: return reader.ReadString();
            }
        }

        internal static IEnumerable<ES3Type> CreateAll()
        {
            yield return new ES3Type_bool();
            yield return new ES3Type_int();
            yield return new ES3Type_long();
            yield return new ES3Type_float();
            yield return new ES3Type_string();
            foreach (var t in new[] { typeof(byte), typeof(sbyte), typeof(char), typeof(decimal), typeof(double), typeof(uint), typeof(ulong), typeof(short), typeof(ushort), typeof(byte[]) })
                yield return new ES3PrimitiveType(t);
        }
    }

    public class ES3Type_bool : ES3PrimitiveType
    {
        public static ES3Type Instance;

        public ES3Type_bool() : base(typeof(bool)) { Instance = this; }
    }

    public class ES3Type_int : ES3PrimitiveType
    {
        public static ES3Type Instance;

        public ES3Type_int() : base(typeof(int)) { Instance = this; }
    }

    public class ES3Type_long : ES3PrimitiveType
    {
        public static ES3Type Instance;

        public ES3Type_long() : base(typeof(long)) { Instance = this; }
    }

    public class ES3Type_float : ES3PrimitiveType
    {
        public static ES3Type Instance;

        public ES3Type_float() : base(typeof(float)) { Instance = this; }
    }

    public class ES3Type_string : ES3PrimitiveType
    {
        public static ES3Type Instance;

        public ES3Type_string() : base(typeof(string)) { Instance = this; }
    }

    public class ES3Type_Color : ES3Type
    {
        public static ES3Type Instance;

        public ES3Type_Color() : base(typeof(Color)) { Instance = this; }

        public override void Write(object obj, ES3Writer writer)
        {
            var color = (Color)obj;
            writer.WriteProperty("r", color.r, ES3Type_float.Instance);
            writer.WriteProperty("g", color.g, ES3Type_float.Instance);
            writer.WriteProperty("b", color.b, ES3Type_float.Instance);
            writer.WriteProperty("a", color.a, ES3Type_float.Instance);
        }

        public override Task WriteAsync(object obj, ES3Writer writer)
        {
            Write(obj, writer);
            return Task.CompletedTask;
        }

        public override object Read<T>(ES3Reader reader)
        {
            var color = new Color();
            foreach (var name in reader.Properties)
            {
                switch (name)
                {
                    case "r": color.r = reader.Read<float>(ES3Type_float.Instance); break;
                    case "g": color.g = reader.Read<float>(ES3Type_float.Instance); break;
                    case "b": color.b = reader.Read<float>(ES3Type_float.Instance); break;
                    case "a": color.a = reader.Read<float>(ES3Type_float.Instance); break;
                    default: reader.Skip(); break;
                }
            }
            return color;
        }
    }

    public class ES3ArrayType : ES3Type
    {
        private readonly ES3Type elementType;
        private readonly Type elementClrType;

        // elementType may still be null here (its Instance not built yet); it is then looked up at use.
        public ES3ArrayType(Type type, ES3Type elementType) : base(type)
        {
            this.elementType = elementType;
            elementClrType = type.GetElementType();
        }

        internal ES3ArrayType(Type type) : this(type, null)
        {
        }

        internal override bool IsBare => true;

        public override void Write(object obj, ES3Writer writer)
        {
            writer.WriteCollection((IEnumerable)obj, elementClrType, elementType);
        }

        public override Task WriteAsync(object obj, ES3Writer writer)
        {
            Write(obj, writer);
            return Task.CompletedTask;
        }

        public override object Read<T>(ES3Reader reader)
        {
            var items = reader.ReadCollection(elementClrType, elementType);
            if (items == null)
                return null;
            var array = Array.CreateInstance(elementClrType, items.Count);
            for (int i = 0; i < items.Count; i++)
                array.SetValue(items[i], i);
            return array;
        }
    }

    internal sealed class ES3EnumType : ES3Type
    {
        private readonly Type underlying;

        public ES3EnumType(Type type) : base(type)
        {
            underlying = Enum.GetUnderlyingType(type);
        }

        internal override bool IsBare => true;

        public override void Write(object obj, ES3Writer writer)
        {
            ES3TypeMgr.GetOrCreateES3Type(underlying).Write(Convert.ChangeType(obj, underlying), writer);
        }

        public override Task WriteAsync(object obj, ES3Writer writer)
        {
            Write(obj, writer);
            return Task.CompletedTask;
        }

        public override object Read<T>(ES3Reader reader)
        {
            return Enum.ToObject(type, ES3TypeMgr.GetOrCreateES3Type(underlying).Read<T>(reader));
        }
    }

    // List<T>, HashSet<T> and other collections with a parameterless constructor and Add(T).
    internal sealed class ES3CollectionType : ES3Type
    {
        private readonly Type elementType;
        private readonly MethodInfo add;

        public ES3CollectionType(Type type, Type elementType) : base(type)
        {
            this.elementType = elementType;
            add = type.GetMethod("Add", new[] { elementType });
        }

        internal override bool IsBare => true;

        public override void Write(object obj, ES3Writer writer)
        {
            writer.WriteCollection((IEnumerable)obj, elementType, null);
        }

        public override Task WriteAsync(object obj, ES3Writer writer)
        {
            Write(obj, writer);
            return Task.CompletedTask;
        }

        public override object Read<T>(ES3Reader reader)
        {
            var items = reader.ReadCollection(elementType, null);
            if (items == null)
                return null;
            var collection = Activator.CreateInstance(type, true);
            foreach (var item in items)
                add.Invoke(collection, new[] { item });
            return collection;
        }
    }

    // Dictionary<K,V> and subclasses such as ES3SerializableDictionary<K,V>.
    internal sealed class ES3DictionaryType : ES3Type
    {
        private readonly Type keyType;
        private readonly Type valueType;

        public ES3DictionaryType(Type type, Type keyType, Type valueType) : base(type)
        {
            this.keyType = keyType;
            this.valueType = valueType;
        }

        internal override bool IsBare => true;

        public override void Write(object obj, ES3Writer writer)
        {
            writer.WriteDictionary((IDictionary)obj, keyType, valueType);
        }

        public override Task WriteAsync(object obj, ES3Writer writer)
        {
            Write(obj, writer);
            return Task.CompletedTask;
        }

        public override object Read<T>(ES3Reader reader)
        {
            var dictionary = (IDictionary)Activator.CreateInstance(type, true);
            return reader.ReadDictionary(dictionary, keyType, valueType) ? dictionary : null;
        }
    }

    // Classes and structs without their own ES3Type: public and [SerializeField] fields, as Unity serializes them.
    internal sealed class ES3ReflectedType : ES3Type
    {
        private readonly Dictionary<string, FieldInfo> fields = new Dictionary<string, FieldInfo>();

        /// <summary>
        /// Only fields are gathered here, so properties are never written or read. Easy Save's
        /// reflected types, unlike this stub, also save public properties that have both a getter
        /// and a setter.
        /// </summary>
        public ES3ReflectedType(Type type) : base(type)
        {
            var engineAssembly = typeof(UnityEngine.Object).Assembly;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly == engineAssembly && typeof(UnityEngine.Object).IsAssignableFrom(t))
                    break;
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field) && !fields.ContainsKey(field.Name))
                        fields.Add(field.Name, field);
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || (field.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(field.FieldType) || field.FieldType.IsPointer)
                return false;
            if (ES3Reflection.HasAttribute(field, "ES3NonSerializable"))
                return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), true) || field.IsDefined(typeof(SerializeReference), true)
                || ES3Reflection.HasAttribute(field, "ES3Serializable");
        }

        public override void Write(object obj, ES3Writer writer)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var field in fields.Values)
                writer.WriteProperty(field.Name, field.GetValue(obj), field.FieldType, null);
        }

        public override Task WriteAsync(object obj, ES3Writer writer)
        {
            Write(obj, writer);
            return Task.CompletedTask;
        }

        public override object Read<T>(ES3Reader reader)
        {
            if (type.IsInterface || type.IsAbstract)
                throw new NotSupportedException("Cannot create an instance of " + type + "; the save holds no concrete type.");
            var obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            ReadInto<T>(reader, obj);
            return obj;
        }

        internal override void ReadInto<T>(ES3Reader reader, object obj)
        {
            foreach (var name in reader.Properties)
            {
                if (fields.TryGetValue(name, out var field))
                    field.SetValue(obj, reader.ReadValue(field.FieldType, null, false, null));
                else
                    reader.Skip();
            }
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }
}
