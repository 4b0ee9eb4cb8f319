/*
 * Writes save data as a binary stream of tagged values, handed out through the ES3Writer
 * overrides. Each primitive is a one-byte type tag followed by a length-prefixed payload, which
 * SerializeValueWithLength produces with Sirenix binary serialization. Structure is marked by
 * single bytes: 254 opens the file and each object, 255 closes the file, objects, collections and
 * dictionaries, 128 and 129 open collections and dictionaries, and 131 and 130 separate properties
 * and collection items. The isFirstProperty flag is shared by the property and object methods so
 * that the separator byte is written only between properties. The constructors write the file
 * header at once, so EndWriteFile must be called to add the matching footer.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Threading.Tasks;
using Sirenix.Serialization;

namespace ES3Internal
{
    internal class ES3BinaryWriter : ES3Writer
    {
        /// <summary>
        /// Every byte goes straight to this stream with no buffering of its own, and Dispose closes
        /// it, so the writer owns the stream it is given.
        /// </summary>
        internal Stream stream;

        // Used to prevent a comma from being written at the beginning of the properties.
        private bool isFirstProperty = true;

        /// <summary>
        /// The public constructor always writes a header and footer and never merges keys.
        /// </summary>
        public ES3BinaryWriter(Stream stream, ES3Settings settings) : base(settings, true, false)
        {
            this.stream = stream;
            // The header byte is written here, so it lands before anything else goes to the
            // stream.
            this.StartWriteFile();
        }

        internal ES3BinaryWriter(Stream stream, ES3Settings settings, bool writeHeaderAndFooter, bool mergeKeys) : base(settings, writeHeaderAndFooter, mergeKeys)
        {
            this.stream = stream;
            this.StartWriteFile();
        }

        /// <summary>
        /// Sirenix writes the value into a temporary buffer first, because the length must be known
        /// before the payload can be written. The prefix is a 4-byte int from BitConverter, in the
        /// machine's byte order. For example, a 10-byte payload becomes 4 length bytes plus 10 data
        /// bytes, which is 15 bytes once the caller's tag byte is added.
        /// </summary>
        void SerializeValueWithLength<T>(T value)
        {
            using (var bufferStream = new MemoryStream())
            {
                Sirenix.Serialization.SerializationUtility.SerializeValue(value, bufferStream, DataFormat.Binary, null);

                byte[] data = bufferStream.ToArray();
                byte[] lengthBytes = BitConverter.GetBytes(data.Length);

                stream.Write(lengthBytes, 0, lengthBytes.Length);
                stream.Write(data, 0, data.Length);
            }
        }

        #region Write primitive 

        internal override void WritePrimitive(int value)
        {
            // Each overload writes its own tag byte before the payload, so a reader can tell the
            // type apart before reading the length. Here, 8 marks an int.
            stream.WriteByte(8);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(float value)
        {
            stream.WriteByte(7);
            
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(bool value)
        {
            stream.WriteByte(1);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(decimal value)
        {
            stream.WriteByte(5);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(double value)
        {
            stream.WriteByte(6);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(long value)
        {
            stream.WriteByte(10);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(ulong value)
        {
            stream.WriteByte(11);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(uint value)
        {
            stream.WriteByte(9);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(byte value)
        {
            stream.WriteByte(2);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(sbyte value)
        {
            stream.WriteByte(3);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(short value)
        {
            stream.WriteByte(12);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(ushort value)
        {
            stream.WriteByte(13);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(char value)
        {
            stream.WriteByte(4);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(string value)
        {
            stream.WriteByte(14);
            SerializeValueWithLength(value);
        }

        internal override void WritePrimitive(byte[] value)
        {
            stream.WriteByte(15);
            SerializeValueWithLength(value);
        }

        internal override void WriteNull()
        {
            // A null is the tag byte 0 alone, with no length prefix or payload after it.
            stream.WriteByte(0);
        }

        internal override Task WritePrimitiveAsync(int value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(float value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(bool value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(decimal value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(double value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(long value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(ulong value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(uint value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(byte value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(sbyte value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(short value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(ushort value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(char value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(string value)
        {
            throw new NotImplementedException();
        }

        internal override Task WritePrimitiveAsync(byte[] value)
        {
            throw new NotImplementedException();
        }

        internal override async Task WriteNullAsync()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The raw bytes are copied as they are, with no tag or length, so they must already be in
        /// this tagged format or a reader will lose its place.
        /// </summary>
        internal override void WriteRawProperty(string name, byte[] value)
        {
            // The property name, and a separator if one is needed, must come before the raw bytes.
            StartWriteProperty(name);

            stream.Write(value, 0, value.Length);

            EndWriteProperty(name);
        }

        internal override async Task WriteRawPropertyAsync(string name, byte[] value)
        {
            StartWriteProperty(name);

            // Only the payload is written asynchronously. The name and separator bytes before it
            // are written synchronously.
            await stream.WriteAsync(value, 0, value.Length);

            EndWriteProperty(name);
        }

        #endregion

        #region Locations

        internal override void StartWriteFile()
        {
            // The header byte is written before the base class step, and the footer in
            // EndWriteFile after it, so the pair wraps whatever the base class does.
            if (writeHeaderAndFooter)
                stream.WriteByte(254);

            base.StartWriteFile();
        }

        internal override void EndWriteFile()
        {
            base.EndWriteFile();

            if (writeHeaderAndFooter)
                stream.WriteByte(255);
        }

        /// <summary>
        /// Properties inside one object come out as an optional 131 separator, then the name as a
        /// string tagged 14 with its length prefix, then the value. For an object with A and B, the
        /// bytes run: 254, name A, value A, 131, name B, value B, 255.
        /// </summary>
        internal override void StartWriteProperty(string name)
        {
            base.StartWriteProperty(name);

            if (!isFirstProperty)
                stream.WriteByte(131);
            else
                isFirstProperty = false;

            stream.WriteByte(14);
            SerializeValueWithLength(name);
        }

        internal override void EndWriteProperty(string name)
        {
            base.EndWriteProperty(name);
        }

        internal override void StartWriteObject(string name)
        {
            base.StartWriteObject(name);
            // The flag is reset so that the first property of the new object gets no separator.
            isFirstProperty = true;
            stream.WriteByte(254);
        }

        internal override void EndWriteObject(string name)
        {
            base.EndWriteObject(name);
            // Setting the flag to false means a property that follows a nested object in its
            // parent is still preceded by 131.
            isFirstProperty = false;
            stream.WriteByte(255);
        }

        internal override void StartWriteCollection()
        {
            base.StartWriteCollection();
            stream.WriteByte(128);
        }

        internal override void EndWriteCollection()
        {
            base.EndWriteCollection();
            stream.WriteByte(255);
        }

        //CollectionItems are separated by commas (except the first one).
        internal override void StartWriteCollectionItem(int index)
        {
            // Item 0 gets no separator. Each later item is preceded by 130, so three items run:
            // item0, 130, item1, 130, item2.
            if (index != 0)
                stream.WriteByte(130);
        }

        internal override void EndWriteCollectionItem(int index)
        {
            // do nothing
        }

        /// <summary>
        /// Unlike the collection and object markers, the dictionary markers do not call the base
        /// class.
        /// </summary>
        internal override void StartWriteDictionary()
        {
            stream.WriteByte(129);
        }

        internal override void EndWriteDictionary()
        {
            stream.WriteByte(255);
        }

        /// <summary>
        /// The key and value hooks below write no bytes, so each key is followed directly by its
        /// value, and the tags on the values mark where each one starts.
        /// </summary>
        internal override void StartWriteDictionaryKey(int index)
        {
            // do nothing
        }

        internal override void EndWriteDictionaryKey(int index)
        {
            // do nothing
        }

        internal override void StartWriteDictionaryValue(int index)
        {
            // do nothing
        }

        internal override void EndWriteDictionaryValue(int index)
        {
            // do nothing
        }

        #endregion

        /// <summary>
        /// This closes the underlying stream, so a caller cannot use that stream after disposing
        /// the writer.
        /// </summary>
        public override void Dispose()
        {
            stream.Dispose();
        }
    }
}
