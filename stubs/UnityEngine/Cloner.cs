// Stand-in for the Unity engine's Instantiate: copies a whole hierarchy with its components and
// their serialized field values; references into the original point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Assembly engineAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool setPose)
        {
            var rootObject = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var created = new List<GameObject>();
            var root = CopyHierarchy(rootObject.transform, null, map, created);
            root.gameObject.name = rootObject.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, pair.Value, map);
                }
            }
            if (setPose)
            {
                root.SetParent(parent, true);
                root.position = position.Value;
                root.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                root.SetParent(parent, false);
            }
            else
            {
                root.localPosition = rootObject.transform.position;
                root.localRotation = rootObject.transform.rotation;
            }
            Engine.ObjectsCreated(created);
            return map[original];
        }

        private static Transform CopyHierarchy(Transform source, Transform parent, Dictionary<Object, Object> map, List<GameObject> created)
        {
            var go = new GameObject(source.gameObject.name, new Transform());
            created.Add(go);
            go.tag = source.gameObject.tag;
            go.layer = source.gameObject.layer;
            go.activeSelfFlag = source.gameObject.activeSelfFlag;
            var t = go.transform;
            t.localPosition = source.localPosition;
            t.localRotation = source.localRotation;
            t.localScale = source.localScale;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            map[source.gameObject] = go;
            map[source] = t;
            foreach (var c in source.gameObject.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabledFlag = b.enabledFlag;
                }
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.children)
            {
                CopyHierarchy(child, t, map, created);
            }
            return t;
        }

        private static bool IsCopied(FieldInfo f)
        {
            if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral)
            {
                return false;
            }
            return f.DeclaringType.Assembly == engineAssembly || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsCopied(f))
                    {
                        f.SetValue(target, Remap(f.GetValue(source), map));
                    }
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case string _:
                    return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(Remap(array.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Remap(item, map));
                    }
                    return newList;
            }
            var type = value.GetType();
            // Values of core-library types other than string, arrays and List<T>, and class
            // instances not marked Serializable, are passed on by reference, so the original and
            // the clone share them; Unity's serializer skips such fields and leaves the copy with
            // what its constructor set.
            if (type.IsPrimitive || type.IsEnum || type.Assembly == typeof(object).Assembly || !type.IsDefined(typeof(SerializableAttribute), false) && !type.IsValueType)
            {
                return value;
            }
            var result = type.IsValueType ? CopyBox(value) : Activator.CreateInstance(type, true);
            CopyFields(value, result, map);
            return result;
        }

        /// <summary>A new box holding a copy of the boxed struct.</summary>
        private static object CopyBox(object boxed)
        {
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(boxed, null);
        }
    }
}
