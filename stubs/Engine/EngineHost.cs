// Stand-in for the Unity engine: the player loop. The host (the player or a test) steps frames;
// each frame starts pending behaviours, runs Update, invokes and coroutines, the end of the frame
// and the deferred destroys, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Func<bool> done = () => true;
		public bool isDone { get { return done(); } }
		/// <summary>
		/// Progress here is only ever 0 or 1, with none of the in-between values Unity reports
		/// while loading.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitFor;
		internal int yieldFrame;
		internal bool finished;
	}

	public static class EngineHost
	{
		internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		internal static int BuildingAssets;
		internal static int SuppressAwake;
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Invocation> invokes = new List<Invocation>();
		static List<Object> toDestroy = new List<Object>();
		static Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static bool inEndOfFrame;

		class Invocation { public MonoBehaviour owner; public string method; public float next, rate; }

		/// <summary>Folder of this machine holding persistentDataPath, temporaryCachePath and
		/// streamingAssetsPath.</summary>
		public static string DataFolder = Path.Combine(Path.GetTempPath(), "app-engine-data");

		/// <summary>The app's Resources folder: text files that Resources.Load reads.</summary>
		public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Registers a prefab for Resources.Load; it is built once, inert, on first load.</summary>
		public static void RegisterPrefab(string path, Func<GameObject> build)
		{
			prefabBuilders[path] = build;
			prefabs.Remove(path);
		}

		internal static GameObject LoadPrefab(string path)
		{
			GameObject prefab;
			if (prefabs.TryGetValue(path, out prefab)) return prefab;
			Func<GameObject> build;
			if (!prefabBuilders.TryGetValue(path, out build)) return null;
			return prefabs[path] = BuildAsset(build);
		}

		/// <summary>Objects made by build are assets: outside the scene, no messages until cloned.</summary>
		internal static GameObject BuildAsset(Func<GameObject> build)
		{
			BuildingAssets++;
			try { return build(); }
			finally { BuildingAssets--; }
		}

		/// <summary>Clears the scene and all engine state, for a fresh start.</summary>
		public static void Reset()
		{
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			toDestroy.Clear();
			prefabBuilders.Clear();
			prefabs.Clear();
			Time.Reset();
			LibWindpix.Reset();
		}

		/// <summary>One frame of deltaTime seconds.</summary>
		public static void Step(float deltaTime)
		{
			// Of the per-frame messages, only Start and Update are sent here. Unity's FixedUpdate
			// and LateUpdate, and its OnEnable and OnDisable, never come in this stub.
			Time.Advance(deltaTime);
			StartPending();
			foreach (MonoBehaviour b in behaviours.ToList())
				if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, "Update");
			RunInvokes();
			foreach (Coroutine c in coroutines.ToList())
				if (!(c.waitFor is WaitForEndOfFrame) && Ready(c)) Resume(c);
			inEndOfFrame = true;
			foreach (Coroutine c in coroutines.ToList())
				if (c.waitFor is WaitForEndOfFrame && c.yieldFrame <= Time.frameCount) Resume(c);
			inEndOfFrame = false;
			// Destroys run after the end-of-frame coroutines, so those coroutines still find the
			// objects alive. In Unity, destruction happens after the Update loop, before rendering
			// and before those coroutines.
			DestroyPending();
		}

		static void StartPending()
		{
			while (true)
			{
				var pending = behaviours.Where(b => b.awoken && !b.started && b.isActiveAndEnabled && !b.destroyed).ToList();
				if (pending.Count == 0) return;
				foreach (MonoBehaviour b in pending)
				{
					b.started = true;
					object r = Send(b, "Start");
					if (r is IEnumerator) StartCoroutine(b, (IEnumerator)r);
				}
			}
		}

		internal static void Register(MonoBehaviour b) { behaviours.Add(b); }

		internal static void Awake(MonoBehaviour b)
		{
			if (b.awoken) return;
			b.awoken = true;
			Send(b, "Awake");
		}

		/// <summary>Calls a message on the most derived class that declares it, as Unity does.</summary>
		internal static object Send(MonoBehaviour b, string message)
		{
			MethodInfo m = FindMessage(b.GetType(), message);
			if (m == null) return null;
			try { return m.Invoke(b, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		static MethodInfo FindMessage(Type type, string message)
		{
			MethodInfo m;
			if (messages.TryGetValue((type, message), out m)) return m;
			for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(message, AnyInstance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return messages[(type, message)] = m;
		}

		internal static List<GameObject> Subtree(GameObject root)
		{
			var list = new List<GameObject> { root };
			for (int i = 0; i < list.Count; i++)
				foreach (Transform t in list[i].transform.children) list.Add(t.gameObject);
			return list;
		}

		/// <summary>Awake for what became active, coroutines stopped for what became inactive.</summary>
		internal static void ActivationChanged(List<GameObject> subtree, bool[] before)
		{
			for (int i = 0; i < subtree.Count; i++)
			{
				GameObject g = subtree[i];
				bool now = g.activeInHierarchy;
				if (now == before[i] || !g.InScene) continue;
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
				{
					if (now && SuppressAwake == 0) Awake(b);
					else if (!now) StopCoroutines(b);
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Resume(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner).ToList()) Finish(c);
		}

		static void Finish(Coroutine c)
		{
			c.finished = true;
			coroutines.Remove(c);
		}

		static bool Ready(Coroutine c)
		{
			object w = c.waitFor;
			if (w == null) return c.yieldFrame < Time.frameCount;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			// Any other yielded value, a Coroutine included, waits one frame only. In Unity,
			// yielding a Coroutine waits until that coroutine has finished.
			return c.yieldFrame < Time.frameCount;
		}

		static void Resume(Coroutine c)
		{
			if (c.finished) return;
			if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { Finish(c); return; }
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) { Finish(c); return; }
			c.waitFor = c.routine.Current;
			c.yieldFrame = Time.frameCount + (c.waitFor is WaitForEndOfFrame && inEndOfFrame ? 1 : 0);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
		{
			invokes.Add(new Invocation { owner = owner, method = method, next = Time.time + time, rate = rate });
		}

		internal static void CancelInvokes(MonoBehaviour owner) { invokes.RemoveAll(i => i.owner == (object)owner); }

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToList())
			{
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				if (i.next > Time.time || !invokes.Contains(i)) continue;
				i.next += i.rate;
				if (i.rate <= 0) invokes.Remove(i);
				Send(i.owner, i.method);
			}
		}

		internal static void ScheduleDestroy(Object obj)
		{
			if (!ReferenceEquals(obj, null) && !toDestroy.Contains(obj)) toDestroy.Add(obj);
		}

		static void DestroyPending()
		{
			while (toDestroy.Count > 0)
			{
				Object obj = toDestroy[0];
				toDestroy.RemoveAt(0);
				if (obj.destroyed) continue;
				GameObject go = obj as GameObject;
				if (go == null)
				{
					DestroyComponent((Component)obj);
					continue;
				}
				List<GameObject> subtree = Subtree(go);
				foreach (GameObject g in subtree)
					foreach (Component c in g.components.ToList()) DestroyComponent(c);
				foreach (GameObject g in subtree) g.destroyed = true;
				if (go.transform.m_Parent != null) go.transform.m_Parent.children.Remove(go.transform);
				go.transform.m_Parent = null;
			}
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				if (b.awoken && !b.destroyed) Send(b, "OnDestroy");
				StopCoroutines(b);
				CancelInvokes(b);
				behaviours.Remove(b);
			}
			c.destroyed = true;
		}

	}
}
