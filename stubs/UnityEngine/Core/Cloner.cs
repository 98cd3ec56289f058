// Stand-in for Unity's Object.Instantiate cloning (engine host; not rebuilt): copies a hierarchy with its components
// and their serialized fields (public or [SerializeField]), remapping references to objects inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityStandIn;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Type[] s_StopTypes = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(ScriptableObject), typeof(Object), typeof(object), typeof(ValueType) };

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return CloneAsset(original);
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                    if (c is Behaviour b)
                    {
                        ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
                    }
                }
            }
            Transform t = root.transform;
            if (parent != null)
            {
                t.SetParentCore(parent, false);
            }
            if (parent == null || worldPositionStays)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            if (root.activeInHierarchy)
            {
                Runtime.Activate(root);
            }
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            Transform st = source.transform;
            var go = new GameObject(source.name, st is RectTransform);
            go.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = go;
            Transform t = go.transform;
            map[st] = t;
            t.CopyLocalFrom(st);
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            foreach (Component c in source.m_Components)
            {
                if (!(c is Transform))
                {
                    map[c] = go.AddComponentCore(c.GetType(), false);
                }
            }
            foreach (Transform child in st.m_Children)
            {
                CloneTree(child.m_GameObject, t, map);
            }
            return go;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, null, 0);
            }
            else
            {
                // A memberwise copy shares every reference-type field with the original and only
                // gets a fresh instance ID, whereas Unity copies the asset's data into a new
                // object.
                copy = (Object)original.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.m_InstanceID = new Object().m_InstanceID;
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] fields))
                {
                    return fields;
                }
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && Array.IndexOf(s_StopTypes, t) < 0; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        {
                            list.Add(f);
                        }
                    }
                }
                fields = list.ToArray();
                s_Fields[type] = fields;
                return fields;
            }
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                object value = CopyValue(f.GetValue(source), map, depth);
                if (value != Skip)
                {
                    f.SetValue(target, value);
                }
            }
        }

        // Whether Unity's serializer would keep a value of this type in a field.
        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition || (t.Namespace ?? string.Empty).StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
            return t.IsSerializable || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                // A null field stays null in the clone; Unity's serializer fills a null field of a
                // serializable plain class with a new instance instead.
                return null;
            }
            if (value is Object o)
            {
                return map != null && map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (depth > 10 || !IsSerializable(t))
            {
                return Skip;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), map, depth + 1);
                    if (item != Skip)
                    {
                        copy.SetValue(item, i);
                    }
                }
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    object c = CopyValue(item, map, depth + 1);
                    copy.Add(c == Skip ? null : c);
                }
                return copy;
            }
            object result = t.IsValueType ? RuntimeHelpers.GetObjectValue(value) : CreateInstance(t);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        // A new instance as Unity's serializer makes one: through the parameterless constructor when there is one.
        internal static object CreateInstance(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
