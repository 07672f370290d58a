// Stand-in for the Unity engine: not Unity. It holds only the members that the game's scripts and the
// example call, and a small driver of its own (Engine) that runs frames, key presses and mouse clicks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static float Distance(Vector3 a, Vector3 b) { Vector3 d = a - b; return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }
	}

	/// <summary>
	/// identity is the default value here, all zeros, while Unity's identity is (0, 0, 0, 1).
	/// </summary>
	public struct Quaternion { public static Quaternion identity; }

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		/// <summary>
		/// Each channel prints in the default float format, e.g. RGBA(1, 0, 0, 1), where Unity
		/// shows three decimals.
		/// </summary>
		public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
	}

	public enum KeyCode { Escape }

	public static class Mathf
	{
		public static float Round(float f) => MathF.Round(f);
		public static float Floor(float f) => MathF.Floor(f);
	}

	public static class Random
	{
		static System.Random random = new System.Random();
		public static float value => (float)random.NextDouble();
		public static float Range(float min, float max) => min + value * (max - min);
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public static class Time { public static float deltaTime; }

	public static class Input
	{
		internal static KeyCode? down;
		public static bool GetKeyDown(KeyCode key) => down == key;
	}

	public static class Debug
	{
		/// <summary>
		/// Both print to standard output with a prefix instead of going to Unity's console log; the
		/// tests search this text.
		/// </summary>
		public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
		public static void LogError(object message) => Console.WriteLine("error: " + message);
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory and Engine.Reset clears them, while Unity keeps PlayerPrefs
		/// between runs.
		/// </summary>
		internal static Dictionary<string, int> values = new Dictionary<string, int>();
		public static int GetInt(string key) => values.TryGetValue(key, out int value) ? value : 0;
		public static void SetInt(string key, int value) => values[key] = value;
	}

	public class Object
	{
		public virtual string name { get; set; }
		internal virtual bool dead => false;
		public static implicit operator bool(Object o) => o != null && !o.dead;

		/// <summary>
		/// The rotation argument is ignored and the copy keeps the original's eulerAngles, where
		/// Unity applies the given rotation.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Component c = (Component)original;
			GameObject copy = c.gameObject.Copy(null, position - c.transform.position, c.name + "(Clone)");
			return copy.components[c.gameObject.components.IndexOf(c)];
		}

		/// <summary>
		/// Only a GameObject is accepted; a component passed here fails the cast, while Unity
		/// removes that component.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f) => Engine.destroys.Add(((GameObject)obj, t));
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool active = true, destroyed, prefab;

		public GameObject(string name)
		{
			this.name = name;
			AddComponent(typeof(Transform));
			Engine.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];
		internal override bool dead => destroyed;
		public bool activeSelf => active;
		internal bool activeInHierarchy => active && !prefab && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public void SetActive(bool value) => active = value;
		public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

		public void SendMessage(string methodName)
		{
			if(!Engine.Send(this, methodName))
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		internal GameObject Copy(Transform parent, Vector3 shift, string copyName)
		{
			GameObject copy = new GameObject(copyName) { active = active };
			copy.transform.parent = parent;
			copy.transform.position = transform.position + shift;
			copy.transform.localScale = transform.localScale;
			copy.transform.eulerAngles = transform.eulerAngles;
			foreach(Component c in components.Skip(1))
			{
				Component clone = c.Clone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			foreach(Transform child in transform)
			{
				child.gameObject.Copy(copy.transform, shift, child.name);
			}
			return copy;
		}

		internal void Kill()
		{
			destroyed = true;
			Engine.objects.Remove(this);
			foreach(Transform child in transform)
			{
				child.gameObject.Kill();
			}
			transform.parent = null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		internal override bool dead => gameObject.dead;
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
		public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
		internal Component Clone() => (Component)MemberwiseClone();
	}

	public class Transform : Component, IEnumerable
	{
		List<Transform> children = new List<Transform>();
		Transform parentTransform;
		/// <summary>
		/// position is a plain world-space field, so moving a parent does not move its children,
		/// unlike Unity.
		/// </summary>
		public Vector3 position, localScale = new Vector3(1f, 1f, 1f), eulerAngles;

		public Transform parent
		{
			get => parentTransform;
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		// Finds a child by name, or a descendant by an "A/B" path.
		public Transform Find(string path)
		{
			Transform found = this;
			foreach(string part in path.Split('/'))
			{
				found = found?.children.FirstOrDefault(c => c.name == part);
			}
			return found;
		}

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
		public void StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
	}

	public class AudioClip : Object { }

	public class AnimationClip : Object { public float length; }

	public class AudioSource : Component
	{
		public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound: " + clip.name);
	}

	public class Animation : Component
	{
		/// <summary>
		/// This only prints the object and clip name and returns nothing, where Unity plays the
		/// clip and returns whether it could.
		/// </summary>
		public void Play(string animation) => Console.WriteLine("animation: " + name + " " + animation);
		// Plays the default clip; nothing is drawn here, so nothing shows.
		public void Play() { }
	}

	public class TextMesh : Component { public string text; }

	public class SpriteRenderer : Component { public Color color; }

	public class CircleCollider2D : Component { public float radius = 0.5f; }

	public class BoxCollider2D : Component { public Vector2 size = new Vector2(1f, 1f); }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;

		internal void Step()
		{
			velocity.y -= 9.81f * Time.deltaTime;
			transform.position += new Vector3(velocity.x, velocity.y, 0f) * Time.deltaTime;
			transform.eulerAngles.z += angularVelocity * Time.deltaTime;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// The stand-in's own driver: frames of frameTime seconds, key presses and mouse clicks.
	public static class Engine
	{
		public const float frameTime = 0.02f;
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<(GameObject obj, float t)> destroys = new List<(GameObject, float)>();
		static List<Routine> routines = new List<Routine>();
		static Vector2? click;
		static int frame;

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator body;
			public float wait;
			public int born;
		}

		public static void Reset()
		{
			objects.Clear();
			destroys.Clear();
			routines.Clear();
			PlayerPrefs.values.Clear();
		}

		// Marks an object as a prefab: it neither updates nor takes clicks; its copies do.
		public static Transform Prefab(GameObject g)
		{
			g.prefab = true;
			return g.transform;
		}

		public static void Wait(float seconds)
		{
			for(int i = (int)MathF.Round(seconds / frameTime); i > 0; i--)
			{
				Frame();
			}
		}

		public static void Press(KeyCode key)
		{
			Input.down = key;
			Frame();
			Input.down = null;
		}

		public static void Click(float x, float y)
		{
			click = new Vector2(x, y);
			Frame();
			click = null;
		}

		public static void Frame()
		{
			frame++;
			Time.deltaTime = frameTime;
			List<MonoBehaviour> behaviours = Active().OfType<MonoBehaviour>().ToList();
			foreach(MonoBehaviour b in behaviours.Where(b => !b.started))
			{
				b.started = true;
				Call(b, "Start");
			}
			if(click is Vector2 p)
			{
				GameObject hit = objects.Where(g => g.activeInHierarchy && Hits(g, p)).OrderBy(g => g.transform.position.z).FirstOrDefault();
				if(hit)
				{
					Send(hit, "OnMouseDown");
				}
			}
			foreach(MonoBehaviour b in behaviours.Where(b => b.gameObject.activeInHierarchy))
			{
				Call(b, "Update");
			}
			foreach(Routine r in routines.Where(r => r.born != frame).ToList())
			{
				if(!r.owner.gameObject.activeInHierarchy || (r.wait -= frameTime) <= 0.0001f && !Resume(r))
				{
					routines.Remove(r);
				}
			}
			foreach(Rigidbody2D body in Active().OfType<Rigidbody2D>().ToList())
			{
				body.Step();
			}
			destroys = destroys.Select(d => (d.obj, d.t - frameTime)).ToList();
			foreach((GameObject obj, float t) in destroys.Where(d => d.t <= 0.0001f).ToList())
			{
				obj.Kill();
				destroys.RemoveAll(d => d.obj == obj);
			}
		}

		static IEnumerable<Component> Active() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components);

		static bool Hits(GameObject g, Vector2 p)
		{
			Transform t = g.transform;
			float dx = p.x - t.position.x, dy = p.y - t.position.y;
			foreach(Component c in g.components)
			{
				if(c is CircleCollider2D circle && MathF.Sqrt(dx * dx + dy * dy) <= circle.radius * t.localScale.x)
				{
					return true;
				}
				if(c is BoxCollider2D box && MathF.Abs(dx) <= box.size.x * t.localScale.x / 2f && MathF.Abs(dy) <= box.size.y * t.localScale.y / 2f)
				{
					return true;
				}
			}
			return false;
		}

		internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
		{
			Routine r = new Routine { owner = owner, body = body, born = frame };
			if(Resume(r))
			{
				routines.Add(r);
			}
		}

		static bool Resume(Routine r)
		{
			if(!r.body.MoveNext())
			{
				return false;
			}
			r.wait = r.body.Current is WaitForSeconds w ? w.seconds : 0f;
			return true;
		}

		// Calls the method of that name on each behaviour of the object; false when none has it.
		internal static bool Send(GameObject g, string methodName)
		{
			bool found = false;
			foreach(MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
			{
				found |= Call(b, methodName);
			}
			return found;
		}

		static bool Call(MonoBehaviour b, string methodName)
		{
			MethodInfo method = b.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes);
			if(method == null)
			{
				return false;
			}
			if(method.Invoke(b, null) is IEnumerator routine)
			{
				b.StartCoroutine(routine);
			}
			return true;
		}
	}
}
