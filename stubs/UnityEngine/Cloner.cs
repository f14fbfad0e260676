// Stand-in for Unity's Instantiate: a deep copy of a template GameObject with its children and
// components, copying serialized fields and remapping references to the template's own objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Assembly Engine = typeof(Object).Assembly;

        public static T Instantiate<T>(T original, Transform parent, bool worldSpace) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject)
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true); map[original] = asset;
                CopyFields(original, asset, map); asset.name = original.name + "(Clone)"; return (T)asset;
            }
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var pairs = new List<(Component, Component)>();
            GameObject copy = Shell(source, map, pairs); copy.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            Vector3 world = source.transform.position;
            if (parent != null) { copy.transform.parentField = parent; parent.children.Add(copy.transform); }
            else EngineLoop.AddRoot(copy);
            if (worldSpace) copy.transform.position = world;
            foreach (var (_, to) in pairs) if (to is Behaviour b) EngineLoop.Register(b);
            if (copy.activeInHierarchy) EngineLoop.Activate(copy);
            return (T)map[original];
        }

        static GameObject Shell(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform) { active = source.active, layer = source.layer, tag = source.tag };
            map[source] = copy; map[source.transform] = copy.transform; pairs.Add((source.transform, copy.transform));
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true); clone.gameObject = copy; copy.components.Add(clone);
                map[c] = clone; pairs.Add((c, clone));
            }
            foreach (var child in source.transform.children)
            {
                var g = Shell(child.gameObject, map, pairs);
                g.transform.parentField = copy.transform; copy.transform.children.Add(g.transform);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(field)) continue;
                    object value = Copy(field.GetValue(from), field.FieldType, map);
                    if (value != Skip) field.SetValue(to, value);
                }
        }
        /// <summary>The engine's own fields are all serialized unless [NonSerialized]; a script's are public or [SerializeField], never readonly.</summary>
        static bool Serialized(FieldInfo field)
        {
#pragma warning disable SYSLIB0050 // [NonSerialized] is the engine's own rule here, not formatter serialization.
            if (field.IsNotSerialized || field.IsLiteral || typeof(Delegate).IsAssignableFrom(field.FieldType)) return false;
#pragma warning restore SYSLIB0050
            if (field.DeclaringType.Assembly == Engine) return true;
            return !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField), false));
        }
        static object Copy(object value, Type declared, Dictionary<object, object> map)
        {
            if (value == null) return null;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return value;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (type.IsValueType) return value;
            // A UnityEvent field gets a new empty event, so the copy keeps none of the template's
            // listeners, whereas Unity's Instantiate copies its persistent listeners.
            if (value is UnityEventBase) return Activator.CreateInstance(type, true);
            if (value is Array array)
            {
                var result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) { var e = Copy(array.GetValue(i), type.GetElementType(), map); if (e == Skip) return Skip; result.SetValue(e, i); }
                return result;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) { var e = Copy(item, type.GetGenericArguments()[0], map); if (e == Skip) return Skip; list.Add(e); }
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map); return copy;
            }
            return Skip;
        }
    }
}
