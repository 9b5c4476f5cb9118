// Stand-in for the Unity engine: Object.Instantiate. It clones a whole hierarchy the way Unity's
// serializer does: new components through their constructors, then the serialized fields copied,
// with references into the cloned hierarchy pointed at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		public static Object Clone(Object original)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone;
			EngineHost.SuppressAwake++;
			try
			{
				clone = CloneObjects(source, null, map);
				clone.name = source.name + "(Clone)";
				foreach (var pair in map.ToList())
					if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
			}
			finally { EngineHost.SuppressAwake--; }
			// Only Awake is sent to the clone's active behaviours here. Unity's Instantiate also
			// sends OnEnable to each of them right after Awake, and that never happens in this
			// stub.
			foreach (GameObject g in EngineHost.Subtree(clone))
				if (g.activeInHierarchy)
					foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList()) EngineHost.Awake(b);
			return map[original];
		}

		static GameObject CloneObjects(GameObject source, GameObject parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name);
			go.SetActiveQuietly(source.activeSelf);
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components.Skip(1))
			{
				Component copy = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
				if (copy is MonoBehaviour && go.InScene) EngineHost.Register((MonoBehaviour)copy);
				map[c] = copy;
			}
			if (parent != null)
			{
				go.transform.m_Parent = parent.transform;
				parent.transform.children.Add(go.transform);
			}
			foreach (Transform child in source.transform.children) CloneObjects(child.gameObject, go, map);
			return go;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(EngineHost.AnyInstance | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) f.SetValue(target, Copy(f.GetValue(source), f.FieldType, map));
		}

		static bool IsSerialized(FieldInfo f)
		{
			return !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
				&& Supported(f.FieldType);
		}

		static bool Supported(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Plain(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Plain(t.GetGenericArguments()[0]);
			return Plain(t);
		}

		static bool Plain(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// Only structs of the UnityEngine namespace count as serialized here. A field holding
			// one of the app's own [Serializable] structs therefore keeps whatever the clone's
			// constructor gave it, whereas Unity copies such structs too.
			if (t.IsValueType) return t.Namespace == "UnityEngine";
			return IsSerializableClass(t);
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false)
				&& !typeof(Delegate).IsAssignableFrom(t) && !t.FullName.StartsWith("System.");
		}

		static object Copy(object value, Type type, Dictionary<Object, Object> map)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				Object o = value as Object, mapped;
				return o != null && map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (type == typeof(string)) return value ?? "";
			if (type.IsArray)
			{
				Type element = type.GetElementType();
				Array source = (Array)value ?? Array.CreateInstance(element, 0);
				Array copy = Array.CreateInstance(element, source.Length);
				for (int i = 0; i < source.Length; i++) copy.SetValue(Copy(source.GetValue(i), element, map), i);
				return copy;
			}
			if (type.IsGenericType)
			{
				Type element = type.GetGenericArguments()[0];
				var copy = (IList)Activator.CreateInstance(type);
				if (value != null)
					foreach (object item in (IList)value) copy.Add(Copy(item, element, map));
				return copy;
			}
			if (IsSerializableClass(type))
			{
				object copy = Activator.CreateInstance(type, true);
				if (value != null) CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
