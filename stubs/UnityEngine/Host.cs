// Stand-in for the Unity player's frame loop, scene loads and Resources, with the Host API that the
// Player and the tests drive (see the README). Scenes hold only a Main Camera and a Canvas.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
	/// <summary>What the Unity player does around the scripts; stand-in only.</summary>
	public static class Host
	{
		/// <summary>Every LogError/LogException message and every exception a script callback threw.</summary>
		public static readonly List<string> Errors = new List<string>();

		public static bool IsQuitting { get { return World.quitting; } }

		/// <summary>Destroys every object (OnDestroy called) and clears frames, time, input, scenes,
		/// Resources, serialized data, PlayerPrefs cache and Errors. Folders are kept.</summary>
		public static void Reset()
		{
			World.Reset();
			Time.time = Time.deltaTime = 0;
			Input.Reset();
			Application.loadedLevel = 0;
			Application.loadedLevelName = "";
			PlayerPrefs.Forget();
			Errors.Clear();
		}

		public static void SetFolders(string persistentDataPath, string dataPath, string temporaryCachePath, string streamingAssetsPath)
		{
			Application.persistentDataPath = persistentDataPath;
			Application.dataPath = dataPath;
			Application.temporaryCachePath = temporaryCachePath;
			Application.streamingAssetsPath = streamingAssetsPath;
			PlayerPrefs.Forget();
		}

		public static void LoadSerializedData(string path)
		{
			foreach (string line in File.ReadAllLines(path)) World.Serialized.AddLine(line);
		}

		public static void AddSerializedLine(string line) { World.Serialized.AddLine(line); }

		public static void LoadScene(string name) { World.LoadScene(name); }

		public static void Step(float delta) { World.Step(delta); }

		/// <summary>Steps frames at fps in real time, calling perFrame before each, until Application.Quit.</summary>
		public static void RunUntilQuit(int fps, Action perFrame)
		{
			Stopwatch clock = Stopwatch.StartNew();
			long frame = 0;
			while (!IsQuitting)
			{
				if (perFrame != null) perFrame();
				Step(1f / fps);
				frame++;
				long wait = frame * 1000 / fps - clock.ElapsedMilliseconds;
				if (wait > 0) Thread.Sleep((int)wait);
			}
		}

		public static void SetMouse(float x, float y, bool button0)
		{
			Input.mousePosition = new Vector3(x, y, 0);
			Input.held[0] = button0;
		}

		public static void SetKey(KeyCode key, bool held)
		{
			if (held) Input.keys.Add(key); else Input.keys.Remove(key);
		}
	}

	internal static class World
	{
		internal static int building;
		internal static string pendingScene;
		internal static bool quitRequested, quitting;
		internal static readonly SerializedData Serialized = new SerializedData();
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> doomed = new List<Object>();
		static readonly List<string> scenes = new List<string>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static int frame;

		internal static void Add(GameObject go) { if (!go.isAsset) objects.Add(go); }

		internal static List<GameObject> Objects() { return objects.FindAll(go => !go.destroyed); }

		static List<Component> Behaviours()
		{
			List<Component> all = new List<Component>();
			foreach (GameObject go in Objects())
				foreach (Component c in go.components) if (!(c is Transform)) all.Add(c);
			return all;
		}

		static bool Runs(Component c)
		{
			return !c.destroyed && c.awoken && c.go.activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c).enabled);
		}

		internal static void Reset()
		{
			foreach (GameObject go in Objects()) if (go.transform.parent == null) DestroyNow(go);
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear();
			coroutines.Clear();
			doomed.Clear();
			scenes.Clear();
			pendingScene = null;
			quitRequested = quitting = false;
			frame = 0;
			Serialized.Clear();
			Resources.Forget();
		}

		// Calls a script message by reflection, private or not, as Unity does.
		internal static void Send(Component c, string message, params object[] args)
		{
			string key = c.GetType().AssemblyQualifiedName + ":" + message;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				Type[] sig = args.Length == 0 ? Type.EmptyTypes : new[] { typeof(int) };
				for (Type t = c.GetType(); m == null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, sig, null);
				methods[key] = m;
			}
			if (m == null) return;
			try { m.Invoke(c, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void Awake(Component c)
		{
			if (c.awoken) return;
			c.awoken = true;
			Send(c, "Awake");
		}

		internal static void AwakeTree(GameObject go)
		{
			if (go.isAsset || !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray()) Awake(c);
			foreach (Transform child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
		}

		internal static void Step(float delta)
		{
			frame++;
			Time.deltaTime = delta;
			Time.time += delta;
			Input.BeginFrame();
			List<Component> live = Behaviours();
			foreach (Component c in live)
				if (Runs(c) && !c.started) { c.started = true; Send(c, "Start"); }
			foreach (Component c in live) if (Runs(c) && c.started) Send(c, "Update");
			RunCoroutines(false);
			// OnGUI is sent once per frame here, while Unity sends it once per GUI event, so at
			// least for layout and repaint; LateUpdate and FixedUpdate are never sent.
			foreach (Component c in Behaviours()) if (Runs(c) && c.started) Send(c, "OnGUI");
			RunCoroutines(true);
			while (doomed.Count > 0)
			{
				Object[] now = doomed.ToArray();
				doomed.Clear();
				foreach (Object o in now) DestroyNow(o);
			}
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				LoadScene(scene);
			}
			if (quitRequested && !quitting)
			{
				foreach (Component c in Behaviours()) if (c.awoken) Send(c, "OnApplicationQuit");
				// Only OnApplicationQuit is sent on quitting; Unity then also disables and
				// destroys every object, sending OnDisable and OnDestroy, which here happens only
				// through Host.Reset.
				quitting = true;
			}
		}

		internal static void LoadScene(string name)
		{
			foreach (GameObject go in Objects()) if (go.transform.parent == null && !go.keep) DestroyNow(go);
			if (!scenes.Contains(name)) scenes.Add(name);
			// The index is the position, from zero, at which the scene name was first loaded since
			// the last reset; Unity's loadedLevel is the scene's index in the build settings.
			Application.loadedLevel = scenes.IndexOf(name);
			Application.loadedLevelName = name;
			Debug.Log("Scene " + name + " loaded");
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			GameObject canvas = new GameObject("Canvas");
			canvas.tag = "Canvas";
			canvas.AddComponent<Canvas>();
			foreach (Component c in Behaviours())
				if (c.awoken && c.go.activeInHierarchy) Send(c, "OnLevelWasLoaded", Application.loadedLevel);
		}

		internal static void Destroy(Object obj)
		{
			if ((object)obj != null && !doomed.Contains(obj)) doomed.Add(obj);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				foreach (Component c in go.components.ToArray()) if (c.awoken) Send(c, "OnDestroy");
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components) c.destroyed = true;
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (comp != null && !(comp is Transform))
			{
				if (comp.awoken) Send(comp, "OnDestroy");
				comp.go.components.Remove(comp);
			}
			obj.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			c.frame = frame;
			do
			{
				try
				{
					if (!c.routine.MoveNext()) { Finish(c); return; }
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				c.wait = c.routine.Current;
				if (c.wait is WaitForSeconds) c.until = Time.time + ((WaitForSeconds)c.wait).seconds;
				else if (c.wait is IEnumerator) c.wait = StartCoroutine(c.owner, (IEnumerator)c.wait);
			} while (c.wait is Coroutine && ((Coroutine)c.wait).done);
		}

		// A coroutine waiting on a finished one goes on at once, as in Unity.
		static void Finish(Coroutine c)
		{
			c.done = true;
			Coroutine waiting = coroutines.Find(w => w.wait == c && !w.done);
			if (waiting != null) Advance(waiting);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
				bool ready;
				if (endOfFrame || c.wait is WaitForEndOfFrame) ready = endOfFrame && c.wait is WaitForEndOfFrame;
				else if (c.wait is WaitForSeconds) ready = Time.time >= c.until && frame > c.frame;
				else if (c.wait is Coroutine) ready = ((Coroutine)c.wait).done;
				else ready = frame > c.frame;
				if (ready) Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static Object Instantiate(Object original)
		{
			if (!(original is GameObject) && !(original is Component))
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, Object> map = new Dictionary<object, Object>(new Identity());
			int saved = building;
			building = 0;
			GameObject root;
			try { root = CloneTree(source, map); }
			finally { building = saved; }
			foreach (KeyValuePair<object, Object> kv in map)
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields((Component)kv.Key, (Component)kv.Value, map);
			root.name = source.name + "(Clone)";
			root.transform.position = source.transform.position;
			root.transform.rotation = source.transform.rotation;
			AwakeTree(root);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, Object> map)
		{
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go.active = source.active;
			go.transform.CopyFrom(source.transform);
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components)
			{
				if (c is Transform) continue;
				Component k = (Component)Activator.CreateInstance(c.GetType(), true);
				k.go = go;
				go.components.Add(k);
				map[c] = k;
			}
			foreach (Transform child in source.transform.children)
			{
				Transform t = CloneTree(child.gameObject, map).transform;
				t._parent = go.transform;
				go.transform.children.Add(t);
			}
			return go;
		}

		// Unity copies serialized fields; the stand-in's own component types are copied whole.
		static void CopyFields(Component source, Component copy, Dictionary<object, Object> map)
		{
			if (source is Behaviour) ((Behaviour)copy).enabled = ((Behaviour)source).enabled;
			for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (t.Assembly == typeof(World).Assembly || (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false))
						f.SetValue(copy, Remap(f.GetValue(source), map));
		}

		static object Remap(object value, Dictionary<object, Object> map)
		{
			Object mapped;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			Array array = value as Array;
			if (array != null && array.Rank == 1)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value) copy.Add(Remap(item, map));
				return copy;
			}
			return value;
		}

		sealed class Identity : IEqualityComparer<object>
		{
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}

		// A Resources prefab: the serialized data's entry for the path, else the project's MonoBehaviour
		// named after it; then each null inspector field of a GameObject or Component type is wired.
		internal static GameObject BuildPrefab(string path)
		{
			building++;
			try
			{
				GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
				string spec = Serialized.Prefab(path);
				if (spec == null)
				{
					Type t = Types.Find(go.name, true);
					if (t != null) go.AddComponent(t);
				}
				else foreach (string part in spec.Split(';'))
					{
						int eq = part.IndexOf('=');
						string key = eq < 0 ? "" : part.Substring(0, eq).Trim(), value = eq < 0 ? "" : part.Substring(eq + 1).Trim();
						if (key == "tag") go.tag = value;
						else if (key == "components") AddComponents(go, value.Replace(',', '+'));
						else if (key == "children")
							foreach (string child in value.Split(','))
							{
								string[] nameTypes = child.Split(':');
								AddComponents(Child(go.transform, nameTypes[0].Trim()).gameObject, nameTypes.Length > 1 ? nameTypes[1] : "");
							}
					}
				foreach (Component c in go.GetComponentsInChildren<Component>(true)) Wire(c, 0);
				return go;
			}
			finally { building--; }
		}

		static void AddComponents(GameObject go, string types)
		{
			foreach (string name in types.Split('+'))
				if (name.Trim().Length > 0)
				{
					Type t = Types.Find(name.Trim(), false);
					if (t == null) Debug.LogError("serialized data: no component type " + name);
					else go.AddComponent(t);
				}
		}

		static Transform Child(Transform parent, string path)
		{
			foreach (string name in path.Split('/'))
			{
				Transform t = parent.Find(name);
				if (t == null) (t = new GameObject(name).transform).SetParent(parent, false);
				parent = t;
			}
			return parent;
		}

		static void Wire(Component c, int depth)
		{
			for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					bool inspector = (f.IsPublic && !f.IsNotSerialized && !f.IsDefined(typeof(HideInInspector), false)) || f.IsDefined(typeof(SerializeField), false);
					bool wired = ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract
						&& ft != typeof(Component) && ft != typeof(Behaviour) && ft != typeof(MonoBehaviour));
					if (!inspector || !wired || f.GetValue(c) as Object != null) continue;
					Transform found = FindNamed(c.transform, f.Name);
					Transform child = found ?? Child(c.transform, f.Name);
					if (ft == typeof(GameObject)) f.SetValue(c, child.gameObject);
					else
					{
						Component k = child.GetComponent(ft) ?? child.gameObject.AddComponent(ft);
						f.SetValue(c, k);
						if (found == null && depth < 2) Wire(k, depth + 1);
					}
				}
		}

		static Transform FindNamed(Transform t, string name)
		{
			foreach (Transform child in t.children)
			{
				Transform found = string.Equals(child.name, name, StringComparison.OrdinalIgnoreCase) ? child : FindNamed(child, name);
				if (found != null) return found;
			}
			return null;
		}
	}

	internal static class Types
	{
		static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

		/// <summary>A component type by full or plain name; project MonoBehaviours only when scriptsOnly.</summary>
		internal static Type Find(string name, bool scriptsOnly)
		{
			string key = scriptsOnly + ":" + name;
			Type found;
			if (cache.TryGetValue(key, out found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic) continue;
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
						&& (!scriptsOnly || (typeof(MonoBehaviour).IsAssignableFrom(t) && a != typeof(Types).Assembly)))
						found = found == null || t.FullName == name ? t : found;
			}
			return cache[key] = found;
		}
	}

	/// <summary>serialized.txt: "Namespace.Type.field=value" lines and "prefab Path: tag=..; components=..; children=.." lines.</summary>
	internal sealed class SerializedData
	{
		readonly List<string[]> values = new List<string[]>();
		readonly Dictionary<string, string> prefabs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal void Clear() { values.Clear(); prefabs.Clear(); }

		internal string Prefab(string path)
		{
			string spec;
			return prefabs.TryGetValue(path, out spec) ? spec : null;
		}

		internal void AddLine(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line[0] == '#') return;
			if (line.StartsWith("prefab "))
			{
				int colon = line.IndexOf(':');
				prefabs[line.Substring(7, colon - 7).Trim()] = line.Substring(colon + 1);
				return;
			}
			int eq = line.IndexOf('=');
			int dot = line.LastIndexOf('.', eq);
			string[] entry = { line.Substring(0, dot).Trim(), line.Substring(dot + 1, eq - dot - 1).Trim(), line.Substring(eq + 1).Trim() };
			values.RemoveAll(v => v[0] == entry[0] && v[1] == entry[1]);
			values.Add(entry);
		}

		internal void Apply(Component c)
		{
			List<Type> chain = new List<Type>();
			for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType) chain.Insert(0, t);
			foreach (Type t in chain)
				foreach (string[] v in values.ToArray())
					if (v[0] == t.FullName) Set(c, t, v[1], v[2]);
		}

		static void Set(Component c, Type t, string member, string value)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			try
			{
				FieldInfo f = t.GetField(member, all);
				PropertyInfo p = f == null ? t.GetProperty(member, all) : null;
				if (f != null) f.SetValue(c, Convert(value, f.FieldType));
				else if (p != null) p.SetValue(c, Convert(value, p.PropertyType), null);
				else Debug.LogError("serialized data: " + t.FullName + " has no member " + member);
			}
			catch (Exception e)
			{
				Debug.LogError("serialized data: " + t.FullName + "." + member + "=" + value + ": " + e.Message);
			}
		}

		static object Convert(string value, Type type)
		{
			if (type == typeof(string)) return value;
			if (type.IsEnum) return Enum.Parse(type, value, true);
			bool list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
			if (type.IsArray || list)
			{
				Type item = list ? type.GetGenericArguments()[0] : type.GetElementType();
				string[] parts = value.Length == 0 ? new string[0] : value.Split(',');
				IList items = list ? (IList)Activator.CreateInstance(type) : Array.CreateInstance(item, parts.Length);
				for (int i = 0; i < parts.Length; i++)
					if (list) items.Add(Convert(parts[i].Trim(), item)); else items[i] = Convert(parts[i].Trim(), item);
				return items;
			}
			if (typeof(Object).IsAssignableFrom(type)) return value.Length == 0 ? null : Resources.Load(value, type);
			if (type == typeof(Vector3))
			{
				// "x y z", as the scripts write vectors.
				float[] xyz = Array.ConvertAll(value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries),
					v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
				return new Vector3(xyz[0], xyz[1], xyz[2]);
			}
			return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public static class Resources
	{
		public const int ImageSize = 64;
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		internal static void Forget() { loaded.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		/// <summary>Sprites and textures are blank images; anything else is a prefab (a GameObject asset).</summary>
		public static Object Load(string path, Type type)
		{
			bool image = type == typeof(Sprite) || type == typeof(Texture2D);
			string key = (image ? type.Name : "prefab") + ":" + path;
			Object asset;
			if (!loaded.TryGetValue(key, out asset))
			{
				// Image loads never fail and give a blank ImageSize-square image, and any other
				// path builds a prefab even with no serialized data for it; Unity returns null for
				// a path with no asset.
				if (type == typeof(Sprite)) asset = new Sprite();
				else if (type == typeof(Texture2D)) asset = new Texture2D(ImageSize, ImageSize);
				else asset = World.BuildPrefab(path);
				if (image) asset.name = path.Substring(path.LastIndexOf('/') + 1);
				loaded[key] = asset;
			}
			return typeof(Component).IsAssignableFrom(type) ? ((GameObject)asset).GetComponent(type) : asset;
		}
	}
}
