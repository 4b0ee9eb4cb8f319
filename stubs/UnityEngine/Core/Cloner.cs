// Stand-in for Unity's Instantiate (engine): copies serialized fields and remaps references inside the copied hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();

        private sealed class Context
        {
            public readonly Dictionary<Object, Object> Map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            public readonly Dictionary<object, object> References = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var ctx = new Context();
            switch (original)
            {
                case GameObject go:
                    return CloneHierarchy(go, parent, worldSpace, position, rotation, ctx);
                case Component c:
                    CloneHierarchy(c.gameObject, parent, worldSpace, position, rotation, ctx);
                    return ctx.Map[c];
                case ScriptableObject so:
                {
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    CopyFields(so, copy, ctx, 0);
                    copy.name = so.name + "(Clone)";
                    Lifecycle.AwakeScriptable(copy);
                    return copy;
                }
                default:
                {
                    Object copy = original.ShallowCopy();
                    copy.AssignNewInstanceId();
                    CopyFields(original, copy, ctx, 0);
                    copy.name = original.name + "(Clone)";
                    return copy;
                }
            }
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation, Context ctx)
        {
            var pairs = new List<(Component src, Component dst)>();
            GameObject root = CopyObject(source, null, true, ctx, pairs);
            foreach ((Component src, Component dst) in pairs)
            {
                (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(src, dst, ctx, 0);
                if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
                (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            root.name = source.name + "(Clone)";
            Transform rt = root.transform;
            if (parent == null && !position.HasValue)
            {
                rt.localPosition = source.transform.position;
                rt.localRotation = source.transform.rotation;
            }
            if (parent != null)
            {
                if (worldSpace || position.HasValue)
                {
                    rt.position = source.transform.position;
                    rt.rotation = source.transform.rotation;
                    rt.localScale = source.transform.lossyScale;
                }
                rt.SetParent(parent, worldSpace || position.HasValue);
            }
            if (position.HasValue) rt.position = position.Value;
            if (rotation.HasValue) rt.rotation = rotation.Value;
            foreach ((Component _, Component dst) in pairs)
            {
                if (dst is MonoBehaviour mb) EngineLoop.Register(mb);
            }
            // Because Content stores every prefab root inactive, an instance of an asset root is
            // always activated, even if the prefab's root was written as inactive. In Unity an
            // inactive prefab gives inactive instances, and only an active source gives an active
            // clone.
            if (source.m_ActiveSelf || source.m_IsAsset) Lifecycle.SetActive(root, true);
            return root;
        }

        private static GameObject CopyObject(GameObject s, Transform dstParent, bool isRoot, Context ctx, List<(Component, Component)> pairs)
        {
            Transform st = s.transform;
            var t = (Transform)Activator.CreateInstance(st.GetType(), true);
            var d = new GameObject(s.name, t, !isRoot && s.m_ActiveSelf)
            {
                tag = s.tag,
                layer = s.layer,
                hideFlags = s.hideFlags
            };
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (dstParent != null)
            {
                t.m_Parent = dstParent;
                dstParent.m_Children.Add(t);
            }
            ctx.Map[s] = d;
            ctx.Map[st] = t;
            pairs.Add((st, t));
            foreach (Component c in s.m_Components.ToArray())
            {
                if (c == st || c.m_Destroyed) continue;
                var dc = (Component)Activator.CreateInstance(c.GetType(), true);
                d.AttachComponent(dc);
                ctx.Map[c] = dc;
                pairs.Add((c, dc));
            }
            foreach (Transform child in st.m_Children.ToArray())
            {
                if (!child.m_Destroyed) CopyObject(child.m_GameObject, t, false, ctx, pairs);
            }
            return d;
        }

        private static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
            t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(object);

        private static bool IsNative(Type declaringType) =>
            declaringType.Assembly == typeof(Object).Assembly &&
            !typeof(MonoBehaviour).IsAssignableFrom(declaringType) && !typeof(ScriptableObject).IsAssignableFrom(declaringType);

        private static FieldInfo[] FieldsOf(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (ShouldCopy(f)) list.Add(f);
                }
            }
            fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        private static bool ShouldCopy(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (IsNative(f.DeclaringType)) return true;
            bool sr = f.IsDefined(typeof(SerializeReference), true);
            if (!f.IsPublic && !sr && !f.IsDefined(typeof(SerializeField), true)) return false;
            return sr || IsSerializable(f.FieldType, 0);
        }

        private static bool IsSerializable(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            // Primitives, enums, strings and Object references pass before this depth check, so
            // nested collections pass at any depth. For example, List<List<int>> goes list (depth
            // 0), then List<int> (depth 1), then int (depth 2, true), and such a field is copied
            // here. Unity's serializer skips nested collections.
            if (depth > 1) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0], depth + 1);
            if (t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(Object).Assembly) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        // As Unity's serializer does: a serialized field of a serializable class, list, array or string is never null.
        internal static void FillDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > 7) return;
            foreach (FieldInfo f in FieldsOf(obj.GetType()))
            {
                Type t = f.FieldType;
                if (f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(t) || f.IsDefined(typeof(SerializeReference), true)) continue;
                object value = null;
                if (t == typeof(string)) value = string.Empty;
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (t.IsClass && !t.IsAbstract && IsSerializable(t, 0))
                {
                    value = t.GetConstructor(Flags, null, Type.EmptyTypes, null) != null
                        ? Activator.CreateInstance(t, true)
                        : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                    FillDefaults(value, depth + 1);
                }
                if (value != null) f.SetValue(obj, value);
            }
        }

        private static void CopyFields(object src, object dst, Context ctx, int depth)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                bool sr = f.IsDefined(typeof(SerializeReference), true);
                f.SetValue(dst, CopyValue(f.GetValue(src), sr, ctx, depth));
            }
        }

        private static bool IsPlain(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return true;
            if (s_Plain.TryGetValue(t, out bool plain)) return plain;
            s_Plain[t] = false;
            plain = t.IsValueType && t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .All(f => IsPlain(f.FieldType));
            s_Plain[t] = plain;
            return plain;
        }

        private static object CopyValue(object value, bool sr, Context ctx, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return ctx.Map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            if (value is string || IsPlain(type)) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), sr, ctx, depth), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, sr, ctx, depth));
                return list;
            }
            if (value is Delegate || depth >= MaxDepth) return null;
            if (!type.IsValueType && ctx.References.TryGetValue(value, out object seen)) return seen;
            object result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null || type.IsValueType
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType && sr) ctx.References[value] = result;
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            CopyFields(value, result, ctx, depth + 1);
            (result as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return result;
        }
    }
}
