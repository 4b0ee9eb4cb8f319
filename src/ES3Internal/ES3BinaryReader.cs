/*
 * Reads a tagged binary format from a seekable stream. Each structure opens with 0xfe, 0x80 or
 * 0x81 and closes with 0xff, and each primitive is a marker in 0x01–0x0f followed by a 4-byte
 * length and a payload that Sirenix deserializes. Many Start/End methods peek by reading one byte
 * and stepping Position back when it is not theirs, so the next call sees it. ReadElement and the
 * Skip methods walk the same markers with a depth count to copy or jump over a whole element
 * without decoding it.
 */
using UnityEngine;
using System.IO;
using System;

namespace ES3Internal
{
	public class ES3BinaryReader : ES3Reader
	{
		/// <summary>
		/// Shared cursor for every method; because Position is read and stepped back and Length is
		/// read, the stream has to support seeking.
		/// </summary>
		internal Stream stream;
        
        internal ES3BinaryReader(Stream stream, ES3Settings settings, bool readHeaderAndFooter=true) : base(settings, readHeaderAndFooter)
		{
			this.stream = stream;
            // With readHeaderAndFooter false no byte is consumed. Otherwise the first byte must be
            // 0xfe, and any exception here, including a read failure, becomes a generic
            // corrupted-data FormatException.
            if(readHeaderAndFooter)
			    try 
                { 
                    // Check the first byte in the stream, as this indicates that we should be expecting an object.
                    if (stream.ReadByte() != 254)
				        throw new FormatException("Expected an object, but found an invalid byte in position: "+(stream.Position-1));
                }
                catch
                {
                    // The caller never receives a reader to dispose, so the stream is closed here
                    // before rethrowing.
                    this.Dispose();
                    throw new FormatException("Cannot load from file because the data in it is corrupted.");
                }
		}

		public override string ReadPropertyName()
		{
			// At end of stream ReadByte returns -1, which this cast turns into 0xff, so it reads
			// as the end of the object.
			byte prefix = (byte)stream.ReadByte();
            ES3Debug.Log("ReadPropertyName(), ReadByte: "+prefix+", Stream position "+(stream.Position-1));
            // The byte is put back: a 0xff stays for EndReadObject to consume, and any other byte
            // is left for ReadString to check as the 0x0e marker.
            stream.Position--;

            // Check if we've reached a separator. This means we're at the end of the object we're trying to read.
            if (prefix == 0xff)
                return null;
            else if (prefix == 0x83)
                stream.Position++;

            // The name is a length-prefixed string, so a wrong marker already throws inside
            // ReadString; the null check only catches a stored null.
            var key = ReadString();

            if (key == null)
                throw new FormatException("Stream isn't positioned before a property.");

            ES3Debug.Log("<b>" + key + "</b> (reading property)", null, this.serializationDepth);

            return key;
		}

		protected override Type ReadKeyPrefix(bool ignore=false)
		{
			// Consumes the byte opening the key's object; the result is not checked.
			StartReadObject();
			var name = ReadPropertyName();
			// Accepts {value} or {__type, type name, value}. With ignore set, the type name is
			// still read to advance the stream but not resolved, and the name after it is consumed
			// unchecked.
			if(name == "__type")
			{
				string typeString = ReadString();
				Type type = ignore ? null : ES3Reflection.GetType(typeString);
                ReadPropertyName(); // "value"
                return type;
			}
			else if(name != "value")
				throw new FormatException("Expected property name \"value\", found \"" + name + "\".");
            return null;
        }
		protected override void ReadKeySuffix()
		{
			EndReadObject();
		}

        /// <summary>Read the length of the next item in the stream as a 4-byte int.</summary>
        /// <returns>The length of the next item.</returns>
        private int ReadLength()
		{
			byte[] lengthArray = new byte[4];
			stream.Read(lengthArray, 0, 4);   // 4 bytes for int

            // BitConverter uses the machine's byte order, so the length must have been written in
            // that order.
            int length = BitConverter.ToInt32(lengthArray, 0);
            // Example: Length 100 and Position 20 after the length bytes, so a length of 81 or
            // more, or any negative one, throws; the reported position is the first length byte.
            if (length < 0 || length > stream.Length - stream.Position)
                throw new FormatException("Invalid length " + length + " found in position: " + (stream.Position - 4));
            return length;
		}

		/// <summary>
		/// Expects the marker already consumed. The payload is copied into its own MemoryStream so
		/// Sirenix reads exactly length bytes.
		/// </summary>
		private T DeserializeValueWithLength<T>()
		{
            ES3Debug.Log("Stream position: "+this.stream.Position);
            int length = ReadLength();
            byte[] value = new byte[length];
            ES3Debug.Log("Stream position: " + this.stream.Position + ", Value length: " + length);
            stream.Read(value, 0, length);
            ES3Debug.Log("Stream position: " + this.stream.Position);
            using (MemoryStream ms = new MemoryStream(value))
                return Sirenix.Serialization.SerializationUtility.DeserializeValue<T>(ms, Sirenix.Serialization.DataFormat.Binary);
        }

        /// <summary>
        /// Unlike the other peeks, the byte is always consumed: 0xfe gives false, anything else
        /// true.
        /// </summary>
        internal override bool StartReadObject()
        {
            base.StartReadObject();
			byte prefix = (byte)stream.ReadByte();
            ES3Debug.Log("StartReadObject(), ReadByte: " + prefix+", Stream position: "+(stream.Position-1));

			if (prefix == 0xfe)
				return false;

            return true;
        }
        internal override void EndReadObject()
        {
			byte prefix = (byte)stream.ReadByte();
			ES3Debug.Log("EndReadObject(), ReadByte: " + prefix + ", Stream position: " + (stream.Position-1));
			// Only a 0xff is consumed; any other byte is put back for the next read.
			if(prefix != 0xff)
				stream.Position--;
            base.EndReadObject();
        }

        internal override bool StartReadDictionary()
		{
			// Consumes a 0x81 and returns false; any other byte is put back and true returned.
			byte prefix = (byte)stream.ReadByte();
			ES3Debug.Log("StartReadDictionary(), ReadByte: "+prefix+", Stream position: "+(stream.Position-1));
            if (prefix == 0x81)
                return false;
			else
				stream.Position--;

            return true;
        }
        internal override void EndReadDictionary()
		{
            ES3Debug.Log("EndReadDictionary(), Stream position: " + stream.Position);
            // We don't need to do anything here
        }

        internal override bool StartReadDictionaryKey()
		{
			// A 0xff ends the keys and is consumed; otherwise the key's first byte is put back.
			byte prefix = (byte)stream.ReadByte();
			ES3Debug.Log("StartReadDictionaryKey(), ReadByte: "+prefix+", Stream position: "+(stream.Position-1));
			if (prefix == 0xff)
				return false;
			else
				stream.Position--;

            return true;
        }
        internal override void EndReadDictionaryKey()
		{
            ES3Debug.Log("EndReadDictionaryKey(), Stream position: " + stream.Position);
            // We don't need to do anything here
        }
        internal override void StartReadDictionaryValue()
		{
            ES3Debug.Log("StartReadDictionaryValue(), Stream position: " + stream.Position);
            // We don't need to do anything here
        }
        internal override bool EndReadDictionaryValue()
		{
			// A 0xff is consumed and returns true; any other byte is put back for the next
			// StartReadDictionaryKey.
			byte prefix = (byte)stream.ReadByte();
			ES3Debug.Log("EndReadDictionaryValue(), ReadByte: " + prefix + ", Stream position: " + (stream.Position-1));
			if(prefix == 0xff)
				return true;
			else
				stream.Position--;

			return false;
        }

		internal override bool StartReadCollection()
		{
			// Same as StartReadDictionary, with 0x80 as the consumed byte.
			byte prefix = (byte)stream.ReadByte();
			ES3Debug.Log("StartReadCollection(), ReadByte: "+prefix+", Stream position: "+(stream.Position-1));
			if (prefix == 0x80)
                return false;
			else
				stream.Position--;
            
            return true;
        }
        internal override void EndReadCollection()
		{
            ES3Debug.Log("EndReadCollection(), Stream position: " + stream.Position);
            // We don't need to do anything here
        }
        internal override bool StartReadCollectionItem()
		{
			// A 0xff is consumed and returns false; any other byte is put back.
			byte prefix = (byte)stream.ReadByte();
			ES3Debug.Log("StartReadCollectionItem(), ReadByte: "+prefix+", Stream position: "+(stream.Position-1));
			if (prefix == 0xff)
                return false;
			else
				stream.Position--;

            return true;
        }
        internal override bool EndReadCollectionItem()
		{
			// Always consumes one byte: 0xff returns true, 0x82 returns false, anything else
			// throws.
			byte prefix = (byte)stream.ReadByte();
            ES3Debug.Log("EndReadCollectionItem(), ReadByte: "+prefix+", Stream position: "+(stream.Position-1));
            if (prefix == 0xff)
                return true;
			else if (prefix != 0x82)
				throw new FormatException("Expected a collection item, but found an invalid byte: "+prefix+" in position: "+(stream.Position-1));
            else
                return false;
        }

        /// <summary>
        /// Returns the next element's raw bytes, markers included, or null when skipping. Example:
        /// 0xfe, 0x08, 4-byte length, four bytes, 0xff gives depth 1, a copied int, then depth 0
        /// and an 11-byte array.
        /// </summary>
        internal override byte[] ReadElement(bool skip=false)
		{
            ES3Debug.Log("ReadElement(skip: "+skip+"), Stream position: "+stream.Position);

            int dictionaryDepth = 0;
            using (MemoryStream ms = skip ? null : new MemoryStream(settings.bufferSize))
            {
			    while (true)
			    {
				    byte prefix = (byte)stream.ReadByte();
				    if(!skip)
                        ms.Write(new byte[]{prefix}, 0, 1);

                    switch (prefix)
                    {
					    // When skipping, the first opener hands off to SkipCollection, which
					    // starts at depth 1 because this opener is already consumed.
					    case 0x80: // Start collection
                        case 0x81: // Start dictionary
                        case 0xfe: // Start object
						    if(skip)
							    return SkipCollection();
                            dictionaryDepth++;
                            break;
                        case 0xff: // End object
                            dictionaryDepth--;
                            if (dictionaryDepth < 1)
                            {
                                ms.Flush();
                                return ms.ToArray();
                            }
						    break;
                        default:
                            // When skipping, any other first byte is taken as a marker, and the
                            // next four bytes are read as its length.
                            if(skip)
							    return SkipPrimitive();
                            // Bytes outside 0x01–0x0f are copied without further reading; a
                            // primitive at depth 0 is a whole element.
                            if(IsPrimitiveMarker(prefix))
                            {
                                CopyPrimitive(ms);
                                if (dictionaryDepth < 1)
                                    return ms.ToArray();
                            }
                            break;
				    }
                }
            }
		}

		/// <summary>
		/// Skips the rest of a structure whose opener was already read, jumping over primitive
		/// payloads and ignoring other bytes.
		/// </summary>
		internal byte[] SkipCollection()
		{
			int dictionaryDepth = 1;
			while(true)
            {
				byte prefix = (byte)stream.ReadByte();

				switch(prefix)
				{
					case 0x80: // Start collection
					case 0x81: // Start dictionary
					case 0xfe: // Start object
						dictionaryDepth ++;
						break;
					case 0xff: // End object
						dictionaryDepth --;
						if(dictionaryDepth < 1)
							return null;
						break;
					default:
						if(IsPrimitiveMarker(prefix))
							SkipPrimitive();
						break;
				}
			}
		}

		/// <summary>
		/// Expects the marker already consumed; seeks past the length-checked payload.
		/// </summary>
		internal byte[] SkipPrimitive()
		{
			int length = ReadLength();
			stream.Position += length;
			return null;
		}

		/// <summary>
		/// Covers every marker the typed Read methods accept, 0x01 for bool through 0x0f for
		/// byte[].
		/// </summary>
		private static bool IsPrimitiveMarker(byte prefix)
		{
			return prefix >= 0x01 && prefix <= 0x0f;
		}

		/// <summary>
		/// Writes the length back so the copy keeps the source layout: 4-byte length, then payload.
		/// </summary>
		private void CopyPrimitive(MemoryStream ms)
		{
			int length = ReadLength();
			byte[] value = new byte[length];
			stream.Read(value, 0, length);
			ms.Write(BitConverter.GetBytes(length), 0, 4);
			ms.Write(value, 0, length);
		}

        /// <summary>
        /// Each typed reader consumes one marker, throws with its position if it differs, then
        /// decodes the payload; ReadInt, for example, needs 0x08.
        /// </summary>
        internal override bool ReadBool()
		{
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x01)
				throw new FormatException("Expected bool, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<bool>();
        }
		internal override byte ReadByte()
		{
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x02)
				throw new FormatException("Expected byte, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<byte>();
        }
        internal override byte[] ReadByteArray()
		{
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x0f)
				throw new FormatException("Expected byte[], but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<byte[]>();
        }
        internal override char ReadChar()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x04)
				throw new FormatException("Expected char, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<char>();
        }
        internal override decimal ReadDecimal()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x05)
				throw new FormatException("Expected decimal, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<decimal>();
        }
        internal override double ReadDouble()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x06)
				throw new FormatException("Expected double, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<double>();
        }
        internal override float ReadFloat()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x07)
				throw new FormatException("Expected float, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<float>();
        }
        internal override int ReadInt()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x08)
				throw new FormatException("Expected int, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<int>();
        }
        internal override long ReadLong()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x0a)
				throw new FormatException("Expected long, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<long>();
        }
        internal override sbyte ReadSbyte()
		{
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x03)
				throw new FormatException("Expected sbyte, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<sbyte>();
        }
        internal override short ReadShort()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x0c)
				throw new FormatException("Expected short, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<short>();
        }
        internal override string ReadString()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x0e)
				throw new FormatException("Expected string, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<string>();
		}
        internal override uint ReadUint()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x09)
				throw new FormatException("Expected uint, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<uint>();
        }
        internal override ulong ReadUlong()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x0b)
				throw new FormatException("Expected ulong, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<ulong>();
        }
        internal override ushort ReadUshort()
        {
			byte prefix = (byte)stream.ReadByte();
			if(prefix != 0x0d)
				throw new FormatException("Expected ushort, but found an invalid byte: "+prefix+ " in position "+(stream.Position-1)+".");
			return DeserializeValueWithLength<ushort>();
        }

        /// <summary>
        /// An id may be stored as a long (0x0a) or as a string (0x0e); long.Parse throws on text
        /// that is not a valid long.
        /// </summary>
        internal override long ReadRef()
		{
			byte prefix = (byte)stream.ReadByte();
			long id;
			switch (prefix) 
			{
				case 0x0a:
					id = DeserializeValueWithLength<long>();
					break;
				case 0x0e:
					id = long.Parse(DeserializeValueWithLength<string>());
					break;
				default:
					throw new FormatException("Unexpected special byte encountered: "+prefix+ ", On position: "+(stream.Position-1));
			}
			return id;
		}
		/// <summary>
		/// Disposes the underlying stream as well, so the reader owns it.
		/// </summary>
		public override void Dispose()
		{
			stream.Dispose();
		}
    }
}
