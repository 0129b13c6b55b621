// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): not Unity. It holds only the members the
// game's scripts call, plus what the console host (host/) needs to run them: Engine (one scene and its
// frame), Input fed by the host, and the Application.quitting event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public class Object {
		public string name;
		/// <summary>
		/// Fields are copied as they stand, so a field that refers to an object inside the original
		/// still refers to it in the copy, whereas Unity points such fields at the matching copies.
		/// </summary>
		public static GameObject Instantiate(GameObject original) => original.Clone();
		// Like Unity, the object goes at the end of the frame.
		public static void Destroy(GameObject obj) => Engine.doomed.Add(obj);
	}

	public class GameObject : Object {
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name) {
			this.name = name;
			transform = new Transform(this);
			Engine.roots.Add(this);
		}

		public static GameObject Find(string name) => Engine.All().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		/// <summary>
		/// Unlike Unity, showing or hiding an object here calls no OnEnable or OnDisable.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;
		public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();

		public T AddComponent<T>() where T : Component, new() {
			var c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		// A copy with its components' field values and its children, at this object's position.
		internal GameObject Clone() {
			var g = new GameObject(name + "(Clone)") { activeSelf = activeSelf };
			g.transform.localPosition = transform.position;
			foreach (var c in components) {
				var k = (Component)c.MemberwiseCopy();
				k.gameObject = g;
				if (k is MonoBehaviour m) m.started = false;
				g.components.Add(k);
			}
			foreach (Transform t in transform) {
				var k = t.gameObject.Clone();
				k.transform.parent = g.transform;
				k.transform.localPosition = t.localPosition;
			}
			return g;
		}
	}

	public class Transform : IEnumerable {
		public readonly GameObject gameObject;
		readonly List<Transform> children = new List<Transform>();
		Transform p;
		public Vector3 localPosition;

		internal Transform(GameObject g) { gameObject = g; }

		// Setting the parent keeps the world position, as Unity does.
		public Transform parent {
			get => p;
			set {
				var w = position;
				Detach();
				p = value;
				if (p == null) Engine.roots.Add(gameObject); else p.children.Add(this);
				position = w;
			}
		}

		public Vector3 position {
			get => p == null ? localPosition : p.position + localPosition;
			set => localPosition = p == null ? value : value - p.position;
		}

		internal void Detach() {
			if (p == null) Engine.roots.Remove(gameObject); else p.children.Remove(this);
		}

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
		internal object MemberwiseCopy() => MemberwiseClone();
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		// Runs to the first yield now; Engine.Frame resumes it.
		public void StartCoroutine(IEnumerator routine) {
			// Whatever the routine yields, it resumes on the next frame, so a timed wait such as
			// WaitForSeconds is not honoured as in Unity. The routine also keeps running after its
			// object is hidden or destroyed, where Unity stops it.
			if (routine.MoveNext()) Engine.routines.Add(routine);
		}
	}

	/// <summary>A box of the given size around its object's position; it only reports contacts.</summary>
	public class Collider : Component {
		public Vector3 size = new Vector3(1, 1, 1);
	}

	public class Material : Object {
		public Material(string name) { this.name = name; }
	}

	public class Renderer : Component {
		public Material material;
	}

	public class AudioSource : Behaviour {
		public int played;
		public void Play() => played++;
	}

	/// <summary>The one scene and its frame, driven by the host and the tests.</summary>
	public static class Engine {
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<IEnumerator> routines = new List<IEnumerator>();
		internal static readonly List<GameObject> doomed = new List<GameObject>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static void Reset() {
			roots.Clear();
			routines.Clear();
			doomed.Clear();
			touching.Clear();
			Input.Reset();
		}

		public static IEnumerable<GameObject> All() => roots.ToList().SelectMany(Tree);

		/// <summary>The object, then each object under it.</summary>
		public static IEnumerable<GameObject> Tree(GameObject g) =>
			new[] { g }.Concat(g.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject)));

		static IEnumerable<T> Live<T>() => All().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>();

		/// <summary>Starts, Updates, coroutines, trigger contacts, destroys, then one-frame input cleared.</summary>
		public static void Frame(float deltaTime) {
			Time.deltaTime = deltaTime;
			var waiting = routines.ToList();
			var behaviours = Live<MonoBehaviour>().Where(b => b.enabled).ToList();
			foreach (var b in behaviours.Where(b => !b.started)) {
				b.started = true;
				b.GetType().GetMethod("Start", Any)?.Invoke(b, null);
			}
			foreach (var b in behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy))
				b.GetType().GetMethod("Update", Any)?.Invoke(b, null);
			foreach (var r in waiting)
				if (!r.MoveNext()) routines.Remove(r);
			Contacts();
			foreach (var g in doomed) g.transform.Detach();
			doomed.Clear();
			Input.EndFrame();
		}

		// OnTriggerEnter goes to both objects' behaviours on the frame their boxes begin to overlap.
		static void Contacts() {
			var cs = Live<Collider>().ToList();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < cs.Count; i++)
				for (int j = i + 1; j < cs.Count; j++) {
					Collider a = cs[i], b = cs[j];
					var d = a.transform.position - b.transform.position;
					// Any two live colliders whose boxes overlap get OnTriggerEnter. No trigger
					// flag or Rigidbody is needed, as it would be in Unity, and OnTriggerStay and
					// OnTriggerExit are never sent.
					if (Math.Abs(d.x) * 2 >= a.size.x + b.size.x || Math.Abs(d.y) * 2 >= a.size.y + b.size.y || Math.Abs(d.z) * 2 >= a.size.z + b.size.z)
						continue;
					now.Add((a, b));
					if (touching.Contains((a, b)) || touching.Contains((b, a))) continue;
					Enter(a, b);
					Enter(b, a);
				}
			touching = now;
		}

		static void Enter(Collider c, Collider other) {
			foreach (var b in c.gameObject.GetComponents<MonoBehaviour>()) {
				var m = b.GetType().GetMethod("OnTriggerEnter", Any);
				m?.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { other });
			}
		}
	}

	public static class Time {
		public static float deltaTime;
	}

	public enum KeyCode {
		W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow, Space, LeftShift, RightShift, Escape,
		Joystick1Button0, Joystick1Button1, Joystick1Button6
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public TouchPhase phase;
		public Vector2 position;
	}

	/// <summary>Fed by the host: a key goes down and a touch lasts for one frame; an axis holds its value.</summary>
	public static class Input {
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly List<Touch> touches = new List<Touch>();

		public static void Press(KeyCode key) => down.Add(key);
		public static void SetAxis(string name, float value) => axes[name] = value;
		public static void SetTouch(TouchPhase phase, Vector2 position) => touches.Add(new Touch { phase = phase, position = position });

		internal static void EndFrame() {
			down.Clear();
			touches.Clear();
		}

		internal static void Reset() {
			EndFrame();
			axes.Clear();
		}

		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		/// <summary>
		/// An axis never set gives 0 here, where Unity reports an error for an axis that is not set
		/// up.
		/// </summary>
		public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0;
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];
	}

	public static class Random {
		static readonly System.Random r = new System.Random();
		public static int Range(int min, int max) => r.Next(min, max);
	}

	public static class Mathf {
		public static float Ceil(float f) => MathF.Ceiling(f);
		public static float Floor(float f) => MathF.Floor(f);
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
	}

	/// <summary>Kept in the JSON file that PLAYERPREFS names (playerprefs.json by default).</summary>
	public static class PlayerPrefs {
		static Dictionary<string, string> keys;
		static string loaded;
		static string FileName => Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "playerprefs.json";

		static Dictionary<string, string> Keys {
			get {
				if (loaded != FileName) {
					loaded = FileName;
					keys = File.Exists(loaded) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loaded)) : new Dictionary<string, string>();
				}
				return keys;
			}
		}

		public static string GetString(string key) => Keys.TryGetValue(key, out var v) ? v : "";
		/// <summary>
		/// Nothing reaches the file until Save is called; unlike Unity, nothing is written on quit.
		/// </summary>
		public static void SetString(string key, string value) => Keys[key] = value;
		public static void DeleteKey(string key) => Keys.Remove(key);
		public static void Save() => File.WriteAllText(FileName, JsonSerializer.Serialize(Keys));
	}

	public enum SystemLanguage { English, Russian }

	public static class Application {
		public static event Action quitting;
		public static SystemLanguage systemLanguage =>
			(Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("ru") ? SystemLanguage.Russian : SystemLanguage.English;
		public static void OpenURL(string url) => Console.WriteLine("open " + url);
		/// <summary>
		/// This only raises quitting and returns to the caller, whereas in Unity the player then
		/// closes.
		/// </summary>
		public static void Quit() => quitting?.Invoke();
	}

	public class WWWForm {
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value));
		public void AddField(string name, int value) => AddField(name, value.ToString());
	}

	/// <summary>
	/// A real HTTP GET, or a POST of a form's fields. WWW_BASE, when set, replaces the scheme, host and
	/// port of every URL (e.g. http://127.0.0.1:5080 for the score-server stand-in). Reading text or
	/// error waits for the answer.
	/// </summary>
	public class WWW {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<(string text, string error)> answer;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form) {
			var b = Environment.GetEnvironmentVariable("WWW_BASE");
			if (!string.IsNullOrEmpty(b)) url = b.TrimEnd('/') + new Uri(url).PathAndQuery;
			answer = Fetch(url, form);
		}

		static async Task<(string, string)> Fetch(string url, WWWForm form) {
			try {
				using var r = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
				var body = await r.Content.ReadAsStringAsync();
				return (body, r.IsSuccessStatusCode ? null : (int)r.StatusCode + " " + r.ReasonPhrase);
			} catch (Exception e) {
				return ("", e.Message);
			}
		}

		public string text => answer.Result.text;
		public string error => answer.Result.error;
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text = "";
	}
}
