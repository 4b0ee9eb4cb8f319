// Stand-in for Easy Save 3's ES3Internal.ES3TypeMgr (save serializer): finds the ES3Type for each .NET type, game types first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ES3Types;

namespace ES3Internal
{
    public static class ES3TypeMgr
    {
        private static readonly Dictionary<Type, ES3Type> types = new Dictionary<Type, ES3Type>();
        private static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        private static bool initialised;

        internal static void Init()
        {
            lock (types)
            {
                if (initialised)
                    return;
                initialised = true;
                foreach (var type in ES3PrimitiveType.CreateAll())
                    Add(type);
                Add(new ES3Type_Color());
                ScanAssemblies();
            }
        }

        public static ES3Type GetOrCreateES3Type(Type type, bool throwException = true)
        {
            Init();
            lock (types)
            {
                if (types.TryGetValue(type, out var es3Type))
                    return es3Type;
                ScanAssemblies();
                if (!types.TryGetValue(type, out es3Type))
                {
                    es3Type = Create(type);
                    if (es3Type != null)
                        types[type] = es3Type;
                }
                if (es3Type == null && throwException)
                    throw new NotSupportedException("Easy Save cannot serialize the type " + type + ".");
                return es3Type;
            }
        }

        private static ES3Type Create(Type type)
        {
            if (type.IsEnum)
                return new ES3EnumType(type);
            if (type.IsArray)
                return type.GetArrayRank() == 1 ? new ES3ArrayType(type) : null;
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsPointer || type.ContainsGenericParameters)
                return null;
            if (type.IsInterface || type.IsAbstract || typeof(UnityEngine.Object).IsAssignableFrom(type))
                return new ES3ReflectedType(type);
            var dictionary = FindInterface(type, typeof(IDictionary<,>));
            if (dictionary != null && typeof(IDictionary).IsAssignableFrom(type))
            {
                var args = dictionary.GetGenericArguments();
                return new ES3DictionaryType(type, args[0], args[1]);
            }
            // Queue<T> and Stack<T> do not implement ICollection<T>, so here they fall through to
            // ES3ReflectedType, whereas Easy Save 3 has dedicated types for both.
            var collection = FindInterface(type, typeof(ICollection<>));
            if (collection != null && type.GetMethod("Add", collection.GetGenericArguments()) != null && type.GetConstructor(Type.EmptyTypes) != null)
                return new ES3CollectionType(type, collection.GetGenericArguments()[0]);
            return new ES3ReflectedType(type);
        }

        private static Type FindInterface(Type type, Type genericDefinition)
        {
            return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericDefinition);
        }

        // Registers every concrete ES3Type with a parameterless constructor from assemblies that use this one (the game's).
        private static void ScanAssemblies()
        {
            var own = typeof(ES3Type).Assembly;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly == own || assembly.IsDynamic || !scanned.Add(assembly))
                    continue;
                if (!assembly.GetReferencedAssemblies().Any(a => a.Name == own.GetName().Name))
                    continue;
                Type[] candidates;
                try
                {
                    candidates = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    candidates = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var candidate in candidates)
                {
                    if (!typeof(ES3Type).IsAssignableFrom(candidate) || candidate.IsAbstract || candidate.ContainsGenericParameters)
                        continue;
                    var constructor = candidate.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (constructor != null)
                        Add((ES3Type)constructor.Invoke(null));
                }
            }
        }

        // Highest priority wins; on a tie a game type replaces a built-in one.
        private static void Add(ES3Type es3Type)
        {
            if (es3Type.type == null)
                return;
            if (!types.TryGetValue(es3Type.type, out var existing) || es3Type.priority > existing.priority
                || (es3Type.priority == existing.priority && existing.GetType().Assembly == typeof(ES3Type).Assembly))
                types[es3Type.type] = es3Type;
        }
    }
}
