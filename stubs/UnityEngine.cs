// Stand-in for the Unity engine's object model and frame loop: GameObject, Component, Transform, MonoBehaviour
// (Awake, Start, FixedUpdate, Update, coroutines), Instantiate and Destroy as Unity does them; Engine steps the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

	public class Object {
		internal bool destroyed;
		public virtual string name { get; set; }
		static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().Name + ")";

		public static T Instantiate<T>(T original) where T : Object => Engine.Copy(original, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Copy(original, parent);
		/// <summary>
		/// worldPositionStays is ignored and the copy always keeps its local values under the
		/// parent, while Unity, when it is true, keeps the original's world position.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Engine.Copy(original, parent);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object {
			T copy = Engine.Copy(original, parent, false);
			Transform t = copy is GameObject g ? g.transform : ((Component)(Object)copy).transform;
			t.position = position;
			t.rotation = rotation;
			Engine.Awake(t.gameObject);
			return copy;
		}
		public static void Destroy(Object o, float t = 0) {
			// Only GameObjects and Components are queued, and they go at the end of the Frame in
			// which their time falls due. Other objects, such as a Material, are ignored here,
			// while Unity destroys them too.
			if (o is GameObject || o is Component) Engine.destroys.Add((o, Time.time + t));
		}
		/// <summary>
		/// The body is empty, so Engine.Clear destroys such an object with the rest, while Unity
		/// keeps it across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { }
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Engine.objects.Where(g => g.inScene && g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool active = true;
		internal bool prefab;
		public Transform transform;
		public GameObject(string name = "GameObject") {
			this.name = name;
			transform = new Transform { gameObject = this };
			components.Add(transform);
			Engine.objects.Add(this);
		}
		// A prefab: kept out of the scene, so it gets no Awake, Start or Update, and no search finds it.
		public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };
		internal bool inScene => !transform.root.gameObject.prefab;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Activation sends only Awake, once per script, and no OnEnable or OnDisable is ever sent,
		/// unlike in Unity.
		/// </summary>
		public void SetActive(bool value) {
			active = value;
			if (value) Engine.Awake(this);
		}
		public T AddComponent<T>() where T : Component, new() {
			T c = new T { gameObject = this };
			components.Add(c);
			if (inScene && activeInHierarchy) Engine.Awake(c);
			return c;
		}
		public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => transform.Tree().SelectMany(t => t.gameObject.components).Where(c => !c.destroyed).OfType<T>().ToArray();
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class Transform : Component, IEnumerable {
		internal List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		public Transform root => parent == null ? this : parent.root;
		public Vector3 position {
			// Position and rotation are composed without localScale, unlike Unity, where a
			// parent's scale also scales a child's position.
			get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
			set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
		}
		public Quaternion rotation {
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public void Translate(Vector3 translation) => position += rotation * translation;
		public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
		public void SetParent(Transform p, bool worldPositionStays = true) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
			if (worldPositionStays) { position = pos; rotation = rot; }
		}
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
		internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.SelectMany(c => c.Tree()));
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		internal List<Stack<IEnumerator>> coroutines = new List<Stack<IEnumerator>>();
		internal List<float> waits = new List<float>();
		public static void print(object message) => Debug.Log(message);
		public Coroutine StartCoroutine(IEnumerator routine) {
			var stack = new Stack<IEnumerator>();
			stack.Push(routine);
			coroutines.Add(stack);
			waits.Add(0);
			Engine.Step(this, coroutines.Count - 1);
			return new Coroutine();
		}
	}

	public class Coroutine { }
	public class WaitForSeconds {
		public float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public static class Debug {
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
	}

	public static class Time {
		public static float time;
		public static float deltaTime = 0.02f;
		public static float fixedDeltaTime = 0.02f;
	}

	public static class Application {
		public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Assembly-CSharp");
		public static string streamingAssetsPath = "assets";
	}

	// Player prefs kept as key=value lines in a file in Application.persistentDataPath.
	public static class PlayerPrefs {
		static string path;
		static Dictionary<string, string> prefs;
		static Dictionary<string, string> Prefs() {
			string p = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
			if (p != path) {
				path = p;
				prefs = File.Exists(p) ? File.ReadAllLines(p).Select(l => l.Split('=', 2)).ToDictionary(a => a[0], a => a[1]) : new Dictionary<string, string>();
			}
			return prefs;
		}
		static void Set(string key, object value) {
			Prefs()[key] = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			// Each set writes the file at once, while Unity keeps changes in memory until
			// PlayerPrefs.Save or quitting.
			Save();
		}
		static void Save() {
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(path, prefs.Select(kv => kv.Key + "=" + kv.Value));
		}
		static string Get(string key) => Prefs().TryGetValue(key, out string v) ? v : null;
		public static float GetFloat(string key, float def = 0) => Get(key) is string v ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : def;
		public static int GetInt(string key, int def = 0) => Get(key) is string v ? int.Parse(v) : def;
		public static string GetString(string key, string def = "") => Get(key) ?? def;
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static void DeleteKey(string key) { Prefs().Remove(key); Save(); }
	}

	// The frame loop of the engine: the example paces it, tests step it.
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<(Object o, float at)> destroys = new List<(Object, float)>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		static MethodInfo Method(Type type, string name) {
			if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return methods[(type, name)] = m;
		}
		// Calls a message of a script; an exception is logged and the frame goes on, as in Unity.
		internal static void Send(Component c, string message) {
			try { Method(c.GetType(), message)?.Invoke(c, null); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
		}
		internal static void Awake(Component c) {
			if (c is MonoBehaviour m && !m.awoken) { m.awoken = true; Send(m, "Awake"); }
		}
		internal static void Awake(GameObject g) {
			if (!g.inScene || !g.activeInHierarchy) return;
			foreach (Transform t in g.transform.Tree().ToList())
				if (t.gameObject.activeInHierarchy) foreach (Component c in t.gameObject.components.ToList()) Awake(c);
		}
		static IEnumerable<MonoBehaviour> Live() => objects.Where(g => !g.destroyed && g.inScene && g.activeInHierarchy).ToList()
			.SelectMany(g => g.components.ToList()).OfType<MonoBehaviour>().Where(m => !m.destroyed && m.enabled && m.awoken);

		// One frame: Start, FixedUpdate, Update, coroutines, then the destroys that are due.
		public static void Frame() {
			Time.time += Time.deltaTime;
			foreach (MonoBehaviour m in Live().Where(m => !m.started).ToList()) { m.started = true; Send(m, "Start"); }
			// Exactly one FixedUpdate runs per frame and no LateUpdate is sent, while Unity runs
			// as many fixed steps as the elapsed time needs, possibly none or several.
			foreach (MonoBehaviour m in Live().ToList()) if (!m.destroyed) Send(m, "FixedUpdate");
			foreach (MonoBehaviour m in Live().ToList()) if (!m.destroyed) Send(m, "Update");
			foreach (MonoBehaviour m in Live().ToList())
				for (int i = 0, n = m.coroutines.Count; i < n; i++) Step(m, i);
			foreach (MonoBehaviour m in objects.SelectMany(g => g.components).OfType<MonoBehaviour>())
				for (int i = m.coroutines.Count - 1; i >= 0; i--) if (m.coroutines[i].Count == 0) { m.coroutines.RemoveAt(i); m.waits.RemoveAt(i); }
			foreach (var d in destroys.Where(d => d.at <= Time.time).ToList()) { destroys.Remove(d); DestroyNow(d.o); }
		}

		internal static void Step(MonoBehaviour m, int i) {
			Stack<IEnumerator> stack = m.coroutines[i];
			try {
				while (stack.Count > 0 && m.waits[i] <= Time.time) {
					IEnumerator top = stack.Peek();
					if (!top.MoveNext()) { stack.Pop(); continue; }
					if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
					// A yield resumes in a later frame: after its seconds, or the next frame.
					m.waits[i] = Time.time + (top.Current is WaitForSeconds w ? w.seconds : 0.001f);
					break;
				}
			} catch (Exception e) {
				Debug.LogError(e);
				stack.Clear();
			}
		}

		static void DestroyNow(Object o) {
			if (o.destroyed) return;
			if (o is Component c) {
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			var g = (GameObject)o;
			foreach (Transform t in g.transform.Tree().ToList()) {
				foreach (Networking.NetworkBehaviour n in t.gameObject.components.OfType<Networking.NetworkBehaviour>())
					if (n.netId.Value != 0) Send(n, "OnNetworkDestroy");
				t.gameObject.destroyed = true;
				t.gameObject.components.ForEach(x => x.destroyed = true);
				objects.Remove(t.gameObject);
			}
			g.transform.SetParent(null);
		}

		// A new scene: everything that the last one held is gone.
		public static void Clear() {
			foreach (GameObject g in objects.ToList()) DestroyNow(g);
			objects.Clear();
			destroys.Clear();
			// Time.time restarts at zero here, while Unity's keeps running across scene loads.
			Time.time = 0;
			Networking.NetworkServer.Reset();
			SceneManagement.SceneManager.Reset();
		}

		// Instantiate: the constructors run, the fields that Unity serializes are copied, and references into the
		// copied tree point at the copies; then Awake.
		internal static T Copy<T>(T original, Transform parent, bool awake = true) where T : Object {
			GameObject source = original is GameObject g ? g : ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = Clone(source, map);
			copy.name = source.name + "(Clone)";
			if (parent != null) copy.transform.SetParent(parent, false);
			foreach (var pair in map.ToList())
				if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
			if (awake) Awake(copy);
			return (T)map[original];
		}
		static GameObject Clone(GameObject source, Dictionary<Object, Object> map) {
			var copy = new GameObject(source.name) { active = source.active };
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component c in source.components.Skip(1)) {
				var n = (Component)Activator.CreateInstance(c.GetType());
				n.gameObject = copy;
				copy.components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in source.transform.children) Clone(child.gameObject, map).transform.SetParent(copy.transform, false);
			return copy;
		}
		/// <summary>
		/// Every value is carried over. An array or generic list is rebuilt with its references
		/// remapped, but other objects, such as a dictionary or a plain class, are shared with the
		/// original. Unity instead deep-copies serializable classes and leaves fields of
		/// unserializable types as the constructor set them.
		/// </summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && f.Name != "gameObject")
						f.SetValue(to, Map(f.GetValue(from), map));
		}
		static object Map(object v, Dictionary<Object, Object> map) {
			if (v is Object o) return map.TryGetValue(o, out Object c) ? c : v;
			if (v is Array a) {
				var b = (Array)a.Clone();
				for (int i = 0; i < a.Length; i++) b.SetValue(Map(a.GetValue(i), map), i);
				return b;
			}
			if (v is IList l && v.GetType().IsGenericType) {
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) n.Add(Map(e, map));
				return n;
			}
			return v;
		}
	}
}
