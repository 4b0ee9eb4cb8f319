// Stand-in for Easy Save 3's ES3Reader (save serializer): rebuilds values from the markers the game's binary reader returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ES3Internal;
using ES3Types;

public abstract class ES3Reader : IDisposable
{
    protected internal ES3Settings settings;
    protected internal int serializationDepth;
    private bool hasPendingName;
    private string pendingName;

    protected internal ES3Reader(ES3Settings settings, bool readHeaderAndFooter)
    {
        ES3TypeMgr.Init();
        this.settings = settings ?? new ES3Settings();
    }

    // Null when the file does not exist.
    public static ES3Reader Create(string path, ES3Settings settings = null)
    {
        // This stub reads the file's raw bytes as they are, whereas Easy Save 3 also decrypts and
        // decompresses the data as its settings say.
        return File.Exists(path) ? Create(new MemoryStream(File.ReadAllBytes(path)), settings) : null;
    }

    // Returns the game's ES3Internal.ES3BinaryReader (found by name); it checks the file header at once.
    public static ES3Reader Create(Stream stream, ES3Settings settings = null)
    {
        if (!stream.CanSeek)
        {
            var copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            stream = copy;
        }
        // The binary reader is built whatever the settings hold, whereas Easy Save 3 reads JSON
        // unless its settings select the binary format.
        return (ES3Reader)ES3Reflection.CreateInstance("ES3Internal.ES3BinaryReader", stream, settings ?? new ES3Settings(), true);
    }

    // Property names of the current object; at the top of a file these are the keys.
    public IEnumerable<string> Properties
    {
        get
        {
            string name;
            while ((name = NextPropertyName()) != null)
                yield return name;
        }
    }

    public virtual T Read<T>()
    {
        return Cast<T>(ReadValue(typeof(T), null, false, null));
    }

    public virtual T Read<T>(ES3Type type)
    {
        return Cast<T>(ReadValue(type?.type ?? typeof(T), type, false, null));
    }

    public T ReadProperty<T>()
    {
        NextPropertyName();
        return Read<T>();
    }

    public T ReadProperty<T>(ES3Type type)
    {
        NextPropertyName();
        return Read<T>(type);
    }

    // Collections and dictionaries are walked item by item (their payload bytes may equal markers); the rest goes to ReadElement.
    public void Skip()
    {
        if (!StartReadCollection())
        {
            while (StartReadCollectionItem())
            {
                Skip();
                if (EndReadCollectionItem())
                    break;
            }
            EndReadCollection();
        }
        else if (!StartReadDictionary())
        {
            while (StartReadDictionaryKey())
            {
                Skip();
                EndReadDictionaryKey();
                StartReadDictionaryValue();
                Skip();
                if (EndReadDictionaryValue())
                    break;
            }
            EndReadDictionary();
        }
        else
        {
            ReadElement(true);
        }
    }

    // Reads the value of the key just returned by Properties; a UnityEngine.Object is found by its saved id and read into.
    public T ReadKey<T>()
    {
        var type = ReadKeyPrefix();
        var value = ReadValue(type ?? typeof(T), null, true, null);
        ReadKeySuffix();
        return Cast<T>(value);
    }

    // Reads the value of the key just returned by Properties into an existing object (e.g. a scene component).
    public void ReadKeyInto<T>(T obj)
    {
        ReadKeyPrefix(true);
        ReadValue(obj.GetType(), null, true, obj);
        ReadKeySuffix();
    }

    public object SetPrivateField(string name, object value, object objectContainingField)
    {
        ES3Reflection.GetField(objectContainingField.GetType(), name).SetValue(objectContainingField, value);
        return objectContainingField;
    }

    public object SetPrivateProperty(string name, object value, object objectContainingProperty)
    {
        ES3Reflection.GetProperty(objectContainingProperty.GetType(), name).SetValue(objectContainingProperty, value);
        return objectContainingProperty;
    }

    private static T Cast<T>(object value)
    {
        return value == null ? default : (T)value;
    }

    internal string NextPropertyName()
    {
        if (!hasPendingName)
            return ReadPropertyName();
        hasPendingName = false;
        return pendingName;
    }

    private void PushPropertyName(string name)
    {
        pendingName = name;
        hasPendingName = true;
    }

    private void SkipRemainingProperties()
    {
        while (NextPropertyName() != null)
            Skip();
    }

    private void ReadNullMarker()
    {
        StartReadObject();
        EndReadObjectDepth();
    }

    private void EndReadObjectDepth()
    {
        serializationDepth--;
    }

    private static UnityEngine.Object Resolve(long id)
    {
        return id <= 0 ? null : ES3ReferenceMgrBase.Current.Get(id, true);
    }

    // Core: mirrors ES3Writer.WriteValue.
    internal object ReadValue(Type declaredType, ES3Type type, bool byValue, object into)
    {
        if (!byValue && typeof(UnityEngine.Object).IsAssignableFrom(declaredType))
            return Resolve(ReadRef());
        if (type == null || type.type != declaredType)
            type = ES3TypeMgr.GetOrCreateES3Type(declaredType);
        if (type.IsBare)
            return type.Read<object>(this);

        if (StartReadObject())
        {
            EndReadObjectDepth();
            return null;
        }

        object result = null;
        var name = NextPropertyName();
        if (name == "__type")
        {
            var runtimeType = ES3Reflection.GetType(ReadString());
            if (runtimeType == null)
            {
                SkipRemainingProperties();
                EndReadObject();
                return null;
            }
            type = ES3TypeMgr.GetOrCreateES3Type(runtimeType);
            bool isUnityObject = typeof(UnityEngine.Object).IsAssignableFrom(runtimeType);
            if (type.IsBare || (isUnityObject && !byValue))
            {
                NextPropertyName();
                result = isUnityObject ? Resolve(ReadRef()) : type.Read<object>(this);
                SkipRemainingProperties();
                EndReadObject();
                return result;
            }
            name = NextPropertyName();
        }

        if (name == "_ES3Ref")
        {
            var found = Resolve(Read<long>());
            into ??= found;
        }
        else
        {
            PushPropertyName(name);
        }

        if (into != null)
        {
            type.ReadInto<object>(this, into);
            result = into;
        }
        else if (!typeof(UnityEngine.Object).IsAssignableFrom(type.type))
        {
            result = type.Read<object>(this);
        }
        SkipRemainingProperties();
        EndReadObject();
        return result;
    }

    internal List<object> ReadCollection(Type elementType, ES3Type elementES3Type)
    {
        if (StartReadCollection())
        {
            ReadNullMarker();
            return null;
        }
        var items = new List<object>();
        while (StartReadCollectionItem())
        {
            items.Add(ReadValue(elementType, elementES3Type, false, null));
            if (EndReadCollectionItem())
                break;
        }
        EndReadCollection();
        return items;
    }

    internal bool ReadDictionary(IDictionary target, Type keyType, Type valueType)
    {
        if (StartReadDictionary())
        {
            ReadNullMarker();
            return false;
        }
        while (StartReadDictionaryKey())
        {
            var key = ReadValue(keyType, null, false, null);
            EndReadDictionaryKey();
            StartReadDictionaryValue();
            target[key] = ReadValue(valueType, null, false, null);
            if (EndReadDictionaryValue())
                break;
        }
        EndReadDictionary();
        return true;
    }

    public abstract string ReadPropertyName();
    protected abstract Type ReadKeyPrefix(bool ignore = false);
    protected abstract void ReadKeySuffix();

    internal virtual bool StartReadObject()
    {
        serializationDepth++;
        return false;
    }

    internal virtual void EndReadObject()
    {
        serializationDepth--;
    }

    internal abstract bool StartReadDictionary();
    internal abstract void EndReadDictionary();
    internal abstract bool StartReadDictionaryKey();
    internal abstract void EndReadDictionaryKey();
    internal abstract void StartReadDictionaryValue();
    internal abstract bool EndReadDictionaryValue();
    internal abstract bool StartReadCollection();
    internal abstract void EndReadCollection();
    internal abstract bool StartReadCollectionItem();
    internal abstract bool EndReadCollectionItem();
    internal abstract byte[] ReadElement(bool skip = false);
    internal abstract bool ReadBool();
    internal abstract byte ReadByte();
    internal abstract byte[] ReadByteArray();
    internal abstract char ReadChar();
    internal abstract decimal ReadDecimal();
    internal abstract double ReadDouble();
    internal abstract float ReadFloat();
    internal abstract int ReadInt();
    internal abstract long ReadLong();
    internal abstract sbyte ReadSbyte();
    internal abstract short ReadShort();
    internal abstract string ReadString();
    internal abstract uint ReadUint();
    internal abstract ulong ReadUlong();
    internal abstract ushort ReadUshort();
    internal abstract long ReadRef();

    public abstract void Dispose();
}
