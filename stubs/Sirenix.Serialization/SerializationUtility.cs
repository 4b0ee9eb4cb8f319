// Stand-in for Odin's Sirenix.Serialization (serializer): a tagged binary encoding of primitives, strings and byte arrays.
using System;
using System.IO;
using System.Text;

namespace Sirenix.Serialization
{
    /// <summary>
    /// Writes a value as a one-byte type tag followed by its BinaryWriter encoding, and reads it
    /// back by that tag, converting with Convert.ChangeType when the stored type differs from the
    /// one requested; unlike Odin's serializer, which also writes JSON and whole object graphs,
    /// this stub accepts only DataFormat.Binary and only primitives, strings and byte arrays, and
    /// throws NotSupportedException for anything else.
    /// </summary>
    public enum DataFormat
    {
        Binary,
        JSON,
        Nodes
    }

    public sealed class SerializationContext
    {
    }

    public static class SerializationUtility
    {
        private enum Tag : byte
        {
            Null, Bool, Byte, SByte, Char, Decimal, Double, Float, Int, UInt, Long, ULong, Short, UShort, String, Bytes
        }

        /// <summary>
        /// The context argument is ignored in this stub, whereas Odin reads its serialization
        /// settings from it.
        /// </summary>
        public static void SerializeValue<T>(T value, Stream stream, DataFormat format, SerializationContext context = null)
        {
            if (format != DataFormat.Binary)
                throw new NotSupportedException("Only DataFormat.Binary is supported.");

            using (var w = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                switch ((object)value)
                {
                    case null: w.Write((byte)Tag.Null); break;
                    case bool v: w.Write((byte)Tag.Bool); w.Write(v); break;
                    case byte v: w.Write((byte)Tag.Byte); w.Write(v); break;
                    case sbyte v: w.Write((byte)Tag.SByte); w.Write(v); break;
                    case char v: w.Write((byte)Tag.Char); w.Write((ushort)v); break;
                    case decimal v: w.Write((byte)Tag.Decimal); w.Write(v); break;
                    case double v: w.Write((byte)Tag.Double); w.Write(v); break;
                    case float v: w.Write((byte)Tag.Float); w.Write(v); break;
                    case int v: w.Write((byte)Tag.Int); w.Write(v); break;
                    case uint v: w.Write((byte)Tag.UInt); w.Write(v); break;
                    case long v: w.Write((byte)Tag.Long); w.Write(v); break;
                    case ulong v: w.Write((byte)Tag.ULong); w.Write(v); break;
                    case short v: w.Write((byte)Tag.Short); w.Write(v); break;
                    case ushort v: w.Write((byte)Tag.UShort); w.Write(v); break;
                    case string v:
                        var chars = Encoding.UTF8.GetBytes(v);
                        w.Write((byte)Tag.String);
                        w.Write(chars.Length);
                        w.Write(chars);
                        break;
                    case byte[] v:
                        w.Write((byte)Tag.Bytes);
                        w.Write(v.Length);
                        w.Write(v);
                        break;
                    default:
                        throw new NotSupportedException("Cannot serialize a value of type " + value.GetType());
                }
            }
        }

        public static T DeserializeValue<T>(Stream stream, DataFormat format)
        {
            if (format != DataFormat.Binary)
                throw new NotSupportedException("Only DataFormat.Binary is supported.");

            using (var r = new BinaryReader(stream, Encoding.UTF8, true))
            {
                int tag = stream.ReadByte();
                object value;
                switch ((Tag)tag)
                {
                    case Tag.Null: value = null; break;
                    case Tag.Bool: value = r.ReadBoolean(); break;
                    case Tag.Byte: value = r.ReadByte(); break;
                    case Tag.SByte: value = r.ReadSByte(); break;
                    case Tag.Char: value = (char)r.ReadUInt16(); break;
                    case Tag.Decimal: value = r.ReadDecimal(); break;
                    case Tag.Double: value = r.ReadDouble(); break;
                    case Tag.Float: value = r.ReadSingle(); break;
                    case Tag.Int: value = r.ReadInt32(); break;
                    case Tag.UInt: value = r.ReadUInt32(); break;
                    case Tag.Long: value = r.ReadInt64(); break;
                    case Tag.ULong: value = r.ReadUInt64(); break;
                    case Tag.Short: value = r.ReadInt16(); break;
                    case Tag.UShort: value = r.ReadUInt16(); break;
                    case Tag.String: value = Encoding.UTF8.GetString(ReadExactly(r, r.ReadInt32())); break;
                    case Tag.Bytes: value = ReadExactly(r, r.ReadInt32()); break;
                    default: throw new InvalidDataException("Unknown value tag " + tag + ".");
                }

                if (value == null)
                    return default;
                if (value is T typed)
                    return typed;
                return (T)Convert.ChangeType(value, typeof(T));
            }
        }

        private static byte[] ReadExactly(BinaryReader r, int length)
        {
            var data = r.ReadBytes(length);
            if (data.Length != length)
                throw new EndOfStreamException();
            return data;
        }
    }
}
