// Stand-in for the Unity player itself: the one world of objects, the frame loop (Awake, Start,
// Update, coroutines, LateUpdate, delayed destroys), scene loading by registered builders, and
// the console that stands in for the screen. The host (example/, tests/) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Drives a simulated frame loop for the host. Each Step runs queued Awakes, calls Start once,
	/// then Update, then resumes each coroutine whose wait has passed, then LateUpdate, and only
	/// then advances Time by the fixed frameStep rather than by real time. After that it runs the
	/// delayed destroys that are due, and last performs a scene load that was requested during the
	/// frame. Awake is queued: it waits while a scene builder or Instantiate is running, and it
	/// waits for behaviours on inactive objects. Exceptions thrown inside invoked script methods
	/// and coroutines are caught and recorded in Errors and the transcript, so they never reach the
	/// host.
	/// </summary>
	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<string> sceneNames = new List<string>();
		static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<MonoBehaviour> awakeQueue = new List<MonoBehaviour>();
		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
		static int building;

		internal static bool creatingAssets;
		internal static int? pendingLoad;
		static bool pendingAdditive;
		internal static bool quitRequested;
		internal static readonly List<string> errors = new List<string>();

		/// <summary>Seconds that one frame advances Time.</summary>
		public static float frameStep = 1f / 30f;

		/// <summary>Every line written to the console since the last Reset.</summary>
		public static readonly List<string> Transcript = new List<string>();

		/// <summary>Each Debug.LogError and each exception a script threw since the last Reset.</summary>
		public static IList<string> Errors { get { return errors; } }

		public static bool QuitRequested { get { return quitRequested; } }

		/// <summary>Set false to keep the console quiet (the transcript is still kept).</summary>
		public static bool Echo = true;

		public static void Print(string line)
		{
			Transcript.Add(line);
			if (Echo) Console.WriteLine(line);
		}

		/// <summary>Clears the world, the scenes and the per-run state, for a fresh start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			objects.Clear();
			sceneNames.Clear();
			builders.Clear();
			destroyQueue.Clear();
			awakeQueue.Clear();
			pendingLoad = null;
			quitRequested = false;
			errors.Clear();
			Transcript.Clear();
			Time.time = 0;
			Time.frameCount = 0;
			Input.Reset();
			Screen.Reset();
			QualitySettings.Reset();
			AudioListener.volume = 1f;
			Random.seed = 1;
		}

		public static void AddScene(string name, Action build)
		{
			builders[sceneNames.Count] = build;
			sceneNames.Add(name);
		}

		internal static int SceneIndex(string name)
		{
			int i = sceneNames.IndexOf(name);
			if (i < 0) throw new ArgumentException("Level '" + name + "' is not in the build.");
			return i;
		}

		/// <summary>Objects made inside this call are prefabs: kept apart from the scene, never run.</summary>
		public static T MakeAssets<T>(Func<T> make)
		{
			bool was = creatingAssets;
			creatingAssets = true;
			try { return make(); }
			finally { creatingAssets = was; }
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		/// <summary>A scene object by name or path ("a/b"), inactive ones included.</summary>
		public static GameObject Find(string name)
		{
			GameObject found = GameObject.Find(name);
			if (found != null) return found;
			foreach (GameObject go in SceneObjects())
				if (go.name == name) return go;
			foreach (GameObject go in SceneObjects())
			{
				int i = name.LastIndexOf('/');
				if (i < 0 || go.name != name.Substring(i + 1)) continue;
				GameObject parent = Find(name.Substring(0, i));
				if (parent != null && go.transform.parent == parent.transform) return go;
			}
			return null;
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.isAsset && !go.destroyed) yield return go;
		}

		internal static void RequestLoad(int index, bool additive)
		{
			if (index < 0 || index >= sceneNames.Count) throw new ArgumentException("Level " + index + " is not in the build.");
			pendingLoad = index;
			pendingAdditive = additive;
		}

		/// <summary>Loads a scene at once, as the player does with the first scene.</summary>
		public static void LoadScene(string name)
		{
			RequestLoad(SceneIndex(name), false);
			DoPendingLoad();
		}

		static void DoPendingLoad()
		{
			int index = pendingLoad.Value;
			bool additive = pendingAdditive;
			if (!additive)
			{
				foreach (GameObject go in SceneObjects())
					if (go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
			}
			Print("[scene] " + (additive ? "adding " : "loading ") + sceneNames[index]);
			building++;
			try { builders[index](); }
			finally { building--; }
			pendingLoad = null;
			RunAwakes();
			foreach (GameObject go in SceneObjects())
				if (go.active)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour && !c.destroyed) Invoke(c, "OnLevelWasLoaded", index);
		}

		/// <summary>One frame: Start, Update, coroutines, LateUpdate, destroys, then a pending load.</summary>
		public static void Step()
		{
			Time.frameCount++;
			RunAwakes();
			List<MonoBehaviour> live = Behaviours();
			foreach (MonoBehaviour b in live)
				if (!b.started && Runs(b))
				{
					b.started = true;
					object r = Call(b, "Start", null);
					if (r is IEnumerator) b.StartCoroutine((IEnumerator)r);
				}
			foreach (MonoBehaviour b in live) if (b.started && Runs(b)) Call(b, "Update", null);
			foreach (MonoBehaviour b in live)
				if (b.started && Runs(b))
					foreach (Coroutine c in b.coroutines.ToArray()) if (Time.time >= c.waitUntil) StepCoroutine(b, c);
			foreach (MonoBehaviour b in live) if (b.started && Runs(b)) Call(b, "LateUpdate", null);
			Input.EndFrame();
			Time.time += frameStep;
			foreach (var kv in destroyQueue.ToArray())
				if (kv.Value <= Time.time) { destroyQueue.Remove(kv); DestroyNow(kv.Key); }
			if (pendingLoad != null) DoPendingLoad();
		}

		/// <summary>Runs frames for the given game time.</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / frameStep));
			for (int i = 0; i < frames && !quitRequested; i++) Step();
		}

		static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.active && !b.gameObject.destroyed; }

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> r = new List<MonoBehaviour>();
			foreach (GameObject go in SceneObjects())
				foreach (Component c in go.components)
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.awoken) r.Add(b);
				}
			return r;
		}

		internal static void OnComponentAdded(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || c.gameObject.isAsset) return;
			awakeQueue.Add(b);
			if (building == 0 && !cloning) RunAwakes();
		}

		internal static void OnActiveChanged(GameObject go)
		{
			if (go.active && !go.isAsset && building == 0 && !cloning) RunAwakes();
		}

		static void RunAwakes()
		{
			foreach (MonoBehaviour b in awakeQueue.ToArray())
			{
				if (b.destroyed) { awakeQueue.Remove(b); continue; }
				if (!b.gameObject.active) continue;
				awakeQueue.Remove(b);
				b.awoken = true;
				Call(b, "Awake", null);
			}
		}

		internal static void StepCoroutine(MonoBehaviour owner, Coroutine c)
		{
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Report(owner, "coroutine", e); more = false; }
			if (!more) { owner.coroutines.Remove(c); c.done = true; return; }
			WaitForSeconds w = c.routine.Current as WaitForSeconds;
			c.waitUntil = w != null ? Time.time + w.seconds : Time.time + frameStep / 2f;
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			var key = (type, name);
			MethodInfo m;
			if (methodCache.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= 1 && (m == null || mi.GetParameters().Length == 0)) m = mi;
			methodCache[key] = m;
			return m;
		}

		/// <summary>Calls a message method by name; false when the object has none.</summary>
		internal static bool Invoke(Component c, string name, object arg)
		{
			Type type = c.GetType();
			MethodInfo best = null;
			for (Type t = type; t != null && best == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (mi.Name != name) continue;
					ParameterInfo[] p = mi.GetParameters();
					if (p.Length == 1 && arg != null && p[0].ParameterType.IsInstanceOfType(arg)) { best = mi; break; }
					if (p.Length == 1 && arg != null && p[0].ParameterType.IsPrimitive && arg is IConvertible) best = best ?? mi;
					if (p.Length == 0) best = best ?? mi;
				}
			if (best == null) return false;
			object[] args = null;
			if (best.GetParameters().Length == 1)
			{
				Type pt = best.GetParameters()[0].ParameterType;
				object a = arg;
				if (a != null && !pt.IsInstanceOfType(a)) a = Convert.ChangeType(a, pt);
				args = new object[] { a };
			}
			try { best.Invoke(c, args); }
			catch (TargetInvocationException e) { Report(c, name, e.InnerException); }
			return true;
		}

		static object Call(MonoBehaviour b, string name, object arg)
		{
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null) return null;
			try { return m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { arg }); }
			catch (TargetInvocationException e) { Report(b, name, e.InnerException); return null; }
		}

		static void Report(Component c, string where, Exception e)
		{
			errors.Add(e.ToString());
			Print("[exception] " + c.GetType().Name + "." + where + " on " + (c.gameObject != null ? c.gameObject.name : "?") + ": " + e);
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				Transform t = go.transform;
				foreach (Transform child in t.children.ToArray()) DestroyNow(child.gameObject);
				if (t.parentTr != null) t.parentTr.children.Remove(t);
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) Call((MonoBehaviour)c, "OnDestroy", null);
					c.destroyed = true;
				}
				go.destroyed = true;
				objects.Remove(go);
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform) { DestroyNow(comp.gameObject); return; }
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		static bool cloning;

		/// <summary>Instantiate: a deep copy of the hierarchy, references inside it pointing into the copy.</summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool was = cloning, wasAssets = creatingAssets;
			cloning = true;
			creatingAssets = false;
			GameObject copy;
			try
			{
				copy = CopyTree(srcRoot, map);
				foreach (var kv in map)
					if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map);
				copy.transform.localPosition = position ?? srcRoot.transform.localPosition;
				copy.transform.localRotation = rotation ?? srcRoot.transform.localRotation;
				copy.name = srcRoot.name + "(Clone)";
			}
			finally { cloning = was; creatingAssets = wasAssets; }
			if (!cloning && building == 0) RunAwakes();
			return original is GameObject ? (Object)copy : map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.layer = src.layer;
			go.tag = src.tag;
			go.active = src.active;
			map[src] = go;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObject = go;
				go.components.Add(nc);
				map[c] = nc;
				OnComponentAdded(nc);
			}
			foreach (Transform child in st.children)
			{
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.parentTr = t;
				t.children.Add(cc.transform);
			}
			return go;
		}

		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Array a = v as Array;
			if (a != null)
			{
				Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			IList l = v as IList;
			if (l != null && v.GetType().IsGenericType)
			{
				IList nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) nl.Add(CopyValue(e, map));
				return nl;
			}
			return v;
		}
	}
}
