// Stand-in for Easy Save 3's ES3Internal.ES3Reflection and ES3Debug (save serializer): type names, private members, logging.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ES3Internal
{
    public static class ES3Reflection
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        // Null when no loaded assembly holds the type.
        public static Type GetType(string typeName)
        {
            lock (typeCache)
            {
                if (typeCache.TryGetValue(typeName, out var type))
                    return type;
                type = Type.GetType(typeName, false);
                if (type == null)
                {
                    var separator = typeName.LastIndexOf(',');
                    var fullName = separator > typeName.LastIndexOf(']') ? typeName.Substring(0, separator).Trim() : typeName;
                    type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
                }
                if (type != null)
                    typeCache[typeName] = type;
                return type;
            }
        }

        internal static string GetTypeString(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        // Searches the whole base-type chain, private members included.
        internal static FieldInfo GetField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, AnyInstance);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(type.FullName, name);
        }

        internal static PropertyInfo GetProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, AnyInstance);
                if (property != null)
                    return property;
            }
            throw new MissingMemberException(type.FullName, name);
        }

        internal static bool HasAttribute(MemberInfo member, string attributeName)
        {
            return member.GetCustomAttributes(true).Any(a => a.GetType().Name == attributeName);
        }

        // Builds the game's ES3BinaryWriter/ES3BinaryReader, which live in Assembly-CSharp.
        internal static object CreateInstance(string typeName, params object[] args)
        {
            // This stub takes a type name and searches every loaded assembly for it, throwing when
            // none holds it; Easy Save 3's CreateInstance is given the Type itself.
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException(typeName + " is not loaded; it comes from the game's assembly.");
            try
            {
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public static class ES3Debug
    {
        // Off by default: the binary reader logs every byte it reads.
        public static bool enabled;

        public static void Log(string msg, UnityEngine.Object context = null, int indent = 0)
        {
            // Only the static field above switches logging in this stub, whereas Easy Save 3 turns
            // debug logging on and off through an option in its settings.
            if (enabled)
                UnityEngine.Debug.Log(new string(' ', indent * 2) + msg);
        }
    }
}
