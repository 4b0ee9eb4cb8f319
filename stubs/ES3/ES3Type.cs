// Stand-in for Easy Save 3's ES3Types base classes (save serializer): per-type writers/readers the game subclasses.
using System;
using System.Threading.Tasks;

namespace ES3Types
{
    public abstract class ES3Type
    {
        public Type type;
        public int priority;

        protected ES3Type(Type type)
        {
            this.type = type;
        }

        // True for values written without an object wrapper: primitives, enums, references and collections.
        internal virtual bool IsBare => false;

        public abstract void Write(object obj, ES3Writer writer);

        public abstract Task WriteAsync(object obj, ES3Writer writer);

        public abstract object Read<T>(ES3Reader reader);

        internal virtual void ReadInto<T>(ES3Reader reader, object obj)
        {
            // This stub's fallback reads the value and drops it without assigning anything to obj,
            // whereas Easy Save 3's base ReadInto throws NotImplementedException.
            Read<T>(reader);
        }
    }

    public abstract class ES3ComponentType : ES3Type
    {
        protected const string componentDataPropertyName = "componentData";

        protected ES3ComponentType(Type type) : base(type)
        {
        }

        protected abstract void WriteComponent(object obj, ES3Writer writer);

        protected abstract Task WriteComponentAsync(object obj, ES3Writer writer);

        protected abstract void ReadComponent<T>(ES3Reader reader, object obj);

        public override void Write(object obj, ES3Writer writer)
        {
            WriteComponent(obj, writer);
        }

        public override Task WriteAsync(object obj, ES3Writer writer)
        {
            return WriteComponentAsync(obj, writer);
        }

        public override object Read<T>(ES3Reader reader)
        {
            throw new NotSupportedException("A component of type " + type + " can only be read into an existing instance.");
        }

        internal override void ReadInto<T>(ES3Reader reader, object obj)
        {
            ReadComponent<T>(reader, obj);
        }
    }

    public abstract class ES3ObjectType : ES3Type
    {
        protected ES3ObjectType(Type type) : base(type)
        {
        }

        protected abstract void WriteObject(object obj, ES3Writer writer);

        protected abstract Task WriteObjectAsync(object obj, ES3Writer writer);

        protected abstract void ReadObject<T>(ES3Reader reader, object obj);

        protected abstract object ReadObject<T>(ES3Reader reader);

        public override void Write(object obj, ES3Writer writer)
        {
            WriteObject(obj, writer);
        }

        public override Task WriteAsync(object obj, ES3Writer writer)
        {
            return WriteObjectAsync(obj, writer);
        }

        public override object Read<T>(ES3Reader reader)
        {
            return ReadObject<T>(reader);
        }

        internal override void ReadInto<T>(ES3Reader reader, object obj)
        {
            ReadObject<T>(reader, obj);
        }
    }
}
