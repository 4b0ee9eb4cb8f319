// Stand-in for Easy Save 3's ES3Writer (save serializer): walks values and hands markers to the game's binary writer.
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using ES3Internal;
using ES3Types;

public abstract class ES3Writer : IDisposable
{
    protected internal ES3Settings settings;
    protected internal bool writeHeaderAndFooter;
    protected internal bool mergeKeys;
    private string commitPath;
    private string tempPath;

    protected internal ES3Writer(ES3Settings settings, bool writeHeaderAndFooter, bool mergeKeys)
    {
        ES3TypeMgr.Init();
        this.settings = settings ?? new ES3Settings();
        this.writeHeaderAndFooter = writeHeaderAndFooter;
        this.mergeKeys = mergeKeys;
    }

    // Opens path + ".tmp" for writing; Save() moves it over path, so a failed save keeps the old file.
    public static ES3Writer Create(string path, ES3Settings settings = null)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(path));
        Directory.CreateDirectory(directory);
        var temp = path + ".tmp";
        var writer = Create(new FileStream(temp, FileMode.Create, FileAccess.Write), settings);
        writer.commitPath = path;
        writer.tempPath = temp;
        return writer;
    }

    // Returns the game's ES3Internal.ES3BinaryWriter (found by name, it lives in Assembly-CSharp); it writes the file header at once.
    public static ES3Writer Create(Stream stream, ES3Settings settings = null)
    {
        return (ES3Writer)ES3Reflection.CreateInstance("ES3Internal.ES3BinaryWriter", stream, settings ?? new ES3Settings());
    }

    // Writes one top-level key: an object holding "__type" and "value". UnityEngine.Objects are written by value here.
    public void Write<T>(string key, object value)
    {
        Write(typeof(T), key, value);
    }

    public void Write(Type type, string key, object value)
    {
        var valueType = value?.GetType() ?? type;
        StartWriteProperty(key);
        StartWriteObject(key);
        WriteProperty("__type", ES3Reflection.GetTypeString(valueType), ES3Type_string.Instance);
        StartWriteProperty("value");
        WriteValue(value, valueType, null, true);
        EndWriteProperty("value");
        EndWriteObject(key);
        EndWriteProperty(key);
    }

    // Ends the file, closes the stream and, for a path writer, replaces the target file.
    public void Save()
    {
        // Unlike Easy Save 3, whose Save merges keys already stored in the target file into the
        // new one when keys are overwritten, this stub never reads mergeKeys, so the committed
        // file holds only what was written through this writer.
        EndWriteFile();
        Dispose();
        if (commitPath != null)
        {
            File.Move(tempPath, commitPath, true);
            commitPath = null;
        }
    }

    public void WriteProperty(string name, object value)
    {
        WriteProperty(name, value, null, null);
    }

    public void WriteProperty<T>(string name, object value)
    {
        WriteProperty(name, value, typeof(T), null);
    }

    public void WriteProperty(string name, object value, ES3Type type)
    {
        WriteProperty(name, value, type?.type, type);
    }

    public void WritePrivateField(string name, object objectContainingField)
    {
        var field = ES3Reflection.GetField(objectContainingField.GetType(), name);
        WriteProperty(name, field.GetValue(objectContainingField), field.FieldType, null);
    }

    public void WritePrivateProperty(string name, object objectContainingProperty)
    {
        var property = ES3Reflection.GetProperty(objectContainingProperty.GetType(), name);
        WriteProperty(name, property.GetValue(objectContainingProperty), property.PropertyType, null);
    }

    public Task WritePropertyAsync(string name, object value)
    {
        WriteProperty(name, value);
        return Task.CompletedTask;
    }

    public Task WritePropertyAsync<T>(string name, object value)
    {
        WriteProperty<T>(name, value);
        return Task.CompletedTask;
    }

    public Task WritePropertyAsync(string name, object value, ES3Type type)
    {
        WriteProperty(name, value, type);
        return Task.CompletedTask;
    }

    public Task WritePrivateFieldAsync(string name, object objectContainingField)
    {
        WritePrivateField(name, objectContainingField);
        return Task.CompletedTask;
    }

    public Task WritePrivatePropertyAsync(string name, object objectContainingProperty)
    {
        WritePrivateProperty(name, objectContainingProperty);
        return Task.CompletedTask;
    }

    internal void WriteProperty(string name, object value, Type declaredType, ES3Type type)
    {
        StartWriteProperty(name);
        WriteValue(value, declaredType, type, false);
        EndWriteProperty(name);
    }

    // Core: references by id unless byValue; "__type" is added when the runtime type differs from the declared one.
    internal void WriteValue(object value, Type declaredType, ES3Type type, bool byValue)
    {
        declaredType ??= value?.GetType() ?? typeof(object);
        bool asReference = !byValue && typeof(UnityEngine.Object).IsAssignableFrom(declaredType);
        if (value == null || (value is UnityEngine.Object destroyed && destroyed == null))
        {
            if (asReference)
                WritePrimitive(-1L);
            else if (declaredType == typeof(string))
                WritePrimitive((string)null);
            else if (declaredType == typeof(byte[]))
                WritePrimitive((byte[])null);
            else
                WriteNull();
            return;
        }

        var unityObject = value as UnityEngine.Object;
        if (asReference)
        {
            WritePrimitive(ES3ReferenceMgrBase.Current.Get(unityObject));
            return;
        }

        var runtimeType = value.GetType();
        if (type == null || type.type != runtimeType)
            type = ES3TypeMgr.GetOrCreateES3Type(runtimeType);
        bool typed = runtimeType != declaredType;
        bool referenceInObject = unityObject != null && !byValue;
        if (type.IsBare || referenceInObject)
        {
            if (!typed)
            {
                type.Write(value, this);
                return;
            }
            StartWriteObject(null);
            WriteProperty("__type", ES3Reflection.GetTypeString(runtimeType), ES3Type_string.Instance);
            StartWriteProperty("value");
            if (referenceInObject)
                WritePrimitive(ES3ReferenceMgrBase.Current.Get(unityObject));
            else
                type.Write(value, this);
            EndWriteProperty("value");
            EndWriteObject(null);
            return;
        }

        StartWriteObject(null);
        if (typed)
            WriteProperty("__type", ES3Reflection.GetTypeString(runtimeType), ES3Type_string.Instance);
        if (unityObject != null)
            WriteProperty("_ES3Ref", ES3ReferenceMgrBase.Current.Get(unityObject), ES3Type_long.Instance);
        type.Write(value, this);
        EndWriteObject(null);
    }

    internal void WriteCollection(IEnumerable items, Type elementType, ES3Type elementES3Type)
    {
        StartWriteCollection();
        int index = 0;
        foreach (var item in items)
        {
            StartWriteCollectionItem(index);
            WriteValue(item, elementType, elementES3Type, false);
            EndWriteCollectionItem(index);
            index++;
        }
        EndWriteCollection();
    }

    internal void WriteDictionary(IDictionary dictionary, Type keyType, Type valueType)
    {
        StartWriteDictionary();
        int index = 0;
        foreach (DictionaryEntry entry in dictionary)
        {
            StartWriteDictionaryKey(index);
            WriteValue(entry.Key, keyType, null, false);
            EndWriteDictionaryKey(index);
            StartWriteDictionaryValue(index);
            WriteValue(entry.Value, valueType, null, false);
            EndWriteDictionaryValue(index);
            index++;
        }
        EndWriteDictionary();
    }

    internal abstract void WritePrimitive(int value);
    internal abstract void WritePrimitive(float value);
    internal abstract void WritePrimitive(bool value);
    internal abstract void WritePrimitive(decimal value);
    internal abstract void WritePrimitive(double value);
    internal abstract void WritePrimitive(long value);
    internal abstract void WritePrimitive(ulong value);
    internal abstract void WritePrimitive(uint value);
    internal abstract void WritePrimitive(byte value);
    internal abstract void WritePrimitive(sbyte value);
    internal abstract void WritePrimitive(short value);
    internal abstract void WritePrimitive(ushort value);
    internal abstract void WritePrimitive(char value);
    internal abstract void WritePrimitive(string value);
    internal abstract void WritePrimitive(byte[] value);
    internal abstract void WriteNull();

    internal abstract Task WritePrimitiveAsync(int value);
    internal abstract Task WritePrimitiveAsync(float value);
    internal abstract Task WritePrimitiveAsync(bool value);
    internal abstract Task WritePrimitiveAsync(decimal value);
    internal abstract Task WritePrimitiveAsync(double value);
    internal abstract Task WritePrimitiveAsync(long value);
    internal abstract Task WritePrimitiveAsync(ulong value);
    internal abstract Task WritePrimitiveAsync(uint value);
    internal abstract Task WritePrimitiveAsync(byte value);
    internal abstract Task WritePrimitiveAsync(sbyte value);
    internal abstract Task WritePrimitiveAsync(short value);
    internal abstract Task WritePrimitiveAsync(ushort value);
    internal abstract Task WritePrimitiveAsync(char value);
    internal abstract Task WritePrimitiveAsync(string value);
    internal abstract Task WritePrimitiveAsync(byte[] value);
    internal abstract Task WriteNullAsync();

    internal abstract void WriteRawProperty(string name, byte[] value);
    internal abstract Task WriteRawPropertyAsync(string name, byte[] value);

    internal virtual void StartWriteFile()
    {
    }

    internal virtual void EndWriteFile()
    {
    }

    internal virtual void StartWriteProperty(string name)
    {
    }

    internal virtual void EndWriteProperty(string name)
    {
    }

    internal virtual void StartWriteObject(string name)
    {
    }

    internal virtual void EndWriteObject(string name)
    {
    }

    internal virtual void StartWriteCollection()
    {
    }

    internal virtual void EndWriteCollection()
    {
    }

    internal abstract void StartWriteCollectionItem(int index);
    internal abstract void EndWriteCollectionItem(int index);
    internal abstract void StartWriteDictionary();
    internal abstract void EndWriteDictionary();
    internal abstract void StartWriteDictionaryKey(int index);
    internal abstract void EndWriteDictionaryKey(int index);
    internal abstract void StartWriteDictionaryValue(int index);
    internal abstract void EndWriteDictionaryValue(int index);

    public abstract void Dispose();
}
