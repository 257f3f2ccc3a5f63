// Stands in for Unity's renderers, colliders, camera, textures, sprites, materials, text meshes,
// animations and audio sources (values kept, nothing drawn or played), and for the phone's Java
// side (AndroidJavaClass/AndroidJavaObject) answering the classes the project names.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _materials;

		public bool enabled { get; set; } = true;

		/// <summary>The world box of a unit cube on this transform.</summary>
		public virtual Bounds bounds { get { return WorldBox(transform, Vector3.zero, Vector3.one); } }

		public Material[] materials
		{
			get { return _materials ?? (_materials = new[] { new Material() }); }
			set { _materials = value; }
		}

		public Material material { get { return materials[0]; } }

		/// <summary>Enabled, active, and its box's centre in front of the Main Camera and inside the screen.</summary>
		public bool isVisible
		{
			get
			{
				Camera c = Camera.main;
				if (!enabled || !gameObject.activeInHierarchy || c == null) return false;
				Vector3 p = c.WorldToScreenPoint(bounds.center);
				return p.z > 0 && p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
			}
		}

		/// <summary>Axis-aligned world box of a local box (centre, size) under the transform.</summary>
		internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 s = t.lossyScale, p = t.position;
			Quaternion r = t.rotation;
			Bounds b = new Bounds(p + r * Vector3.Scale(center, s), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3(((i & 1) - 0.5f) * size.x, ((i >> 1 & 1) - 0.5f) * size.y, ((i >> 2) - 0.5f) * size.z);
				b.Encapsulate(p + r * Vector3.Scale(center + corner, s));
			}
			return b;
		}
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }

		/// <summary>The sprite's size in world units times the scale; an empty box without a sprite.</summary>
		public override Bounds bounds
		{
			get
			{
				if (sprite == null) return new Bounds(transform.position, Vector3.zero);
				float w = sprite.rect.width / sprite.pixelsPerUnit, h = sprite.rect.height / sprite.pixelsPerUnit;
				Vector3 center = new Vector3((0.5f - sprite.pivot.x) * w, (0.5f - sprite.pivot.y) * h, 0);
				return WorldBox(transform, center, new Vector3(w, h, 0));
			}
		}
	}

	/// <summary>Its bounds are those of a unit cube on its transform.</summary>
	public class MeshCollider : Component
	{
		public Bounds bounds { get { return Renderer.WorldBox(transform, Vector3.zero, Vector3.one); } }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60;

		public static Camera main
		{
			get
			{
				GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
				return go == null ? null : go.GetComponent<Camera>();
			}
		}

		/// <summary>Perspective projection to pixels (origin bottom left); z is the depth in world units.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2), aspect = (float)Screen.width / Screen.height;
			float z = Math.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
			return new Vector3(Screen.width * 0.5f * (1 + f * p.x / (aspect * z)), Screen.height * 0.5f * (1 + f * p.y / z), p.z);
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>Takes the size from a PNG or JPEG header; pixels are not decoded. False for other data.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = Int(data, 16, 4);
				height = Int(data, 20, 4);
				return true;
			}
			if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
			int i = 2;
			while (i + 9 < data.Length && data[i] == 0xFF)
			{
				byte m = data[i + 1];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					height = Int(data, i + 5, 2);
					width = Int(data, i + 7, 2);
					return true;
				}
				i += 2 + Int(data, i + 2, 2);
			}
			return false;
		}

		static int Int(byte[] d, int at, int n)
		{
			int v = 0;
			for (int k = 0; k < n; k++) v = v << 8 | d[at + k];
			return v;
		}

		/// <summary>Blank RGBA pixels of the texture's size.</summary>
		public byte[] GetRawTextureData() { return new byte[width * height * 4]; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>Normalised within the rect: (0.5, 0.5) is the centre.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		/// <summary>The blank image that stands for missing art.</summary>
		internal Sprite() : this(new Texture2D(Resources.ImageSize, Resources.ImageSize), new Rect(0, 0, Resources.ImageSize, Resources.ImageSize), new Vector2(0.5f, 0.5f), 100) { }

		Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			this.texture = texture;
			this.rect = rect;
			this.pivot = pivot;
			this.pixelsPerUnit = pixelsPerUnit;
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
		{
			if (texture == null || rect.x < 0 || rect.y < 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
				throw new ArgumentException("Sprite rect is outside the texture");
			return new Sprite(texture, rect, pivot, pixelsPerUnit) { name = texture.name };
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetTexture(string property, Texture texture) { _textures[property] = texture; }
		public Texture GetTexture(string property) { Texture t; return _textures.TryGetValue(property, out t) ? t : null; }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	/// <summary>No clips exist, so nothing ever plays.</summary>
	public class Animation : Behaviour
	{
		public bool isPlaying { get { return false; } }
		public bool Play() { return false; }
		public bool Play(string animation) { return false; }
		public void Rewind() { }
		public void Stop() { }
	}

	/// <summary>No sound is played.</summary>
	public class AudioSource : Behaviour
	{
		public bool mute { get; set; }
		public bool isPlaying { get { return false; } }
		public void Play() { }
		public void Stop() { }
	}

	public delegate void AndroidJavaRunnable();

	/// <summary>
	/// A Java object on the phone: the current activity, or the DeviceInfo or LocationService
	/// singleton. The location is the one the host set with AndroidJavaClass.SetLocation.
	/// </summary>
	public class AndroidJavaObject
	{
		internal readonly string className;
		AndroidJavaObject _context;
		bool _updated;

		internal AndroidJavaObject(string className) { this.className = className; }

		public void Call(string methodName, params object[] args) { Invoke(methodName, args); }

		public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }

		object Invoke(string method, object[] args)
		{
			if (className == AndroidJavaClass.Activity && method == "runOnUiThread")
			{
				((AndroidJavaRunnable)args[0])();
				return null;
			}
			if (method == "setContext" && (className == AndroidJavaClass.Device || className == AndroidJavaClass.Location))
			{
				_context = (AndroidJavaObject)args[0];
				return null;
			}
			if (className != AndroidJavaClass.Device && className != AndroidJavaClass.Location) throw NoMethod(method);
			if (_context == null) throw new InvalidOperationException(className + "." + method + ": setContext was not called");
			string coordinates = AndroidJavaClass.place == null ? "" : string.Format(CultureInfo.InvariantCulture, "{0},{1}", AndroidJavaClass.latitude, AndroidJavaClass.longitude);
			if (className == AndroidJavaClass.Device && method == "getDeviceInfo")
				return "vendor_id=" + SystemInfo.deviceType + ";name=" + SystemInfo.deviceName + ";model=" + SystemInfo.deviceModel +
					";platform=Android;sw_version=" + SystemInfo.operatingSystem + ";hw_version=" + SystemInfo.processorType;
			if (className == AndroidJavaClass.Location)
				switch (method)
				{
					case "updateLocation": _updated = AndroidJavaClass.place != null; return null;
					case "isLocationUpdated": return _updated && AndroidJavaClass.place != null;
					case "getLastLocation": return AndroidJavaClass.place ?? "";
					case "getLastCoordinates": return coordinates;
					case "getLocationFromLatLon":
						bool same = AndroidJavaClass.place != null && (double)args[0] == AndroidJavaClass.latitude && (double)args[1] == AndroidJavaClass.longitude;
						return same ? AndroidJavaClass.place : "";
				}
			throw NoMethod(method);
		}

		internal Exception NoMethod(string method) { return new MissingMethodException(className, method); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		internal const string Player = "com.unity3d.player.UnityPlayer";
		internal const string Device = "com.taltelor.belbetia.DeviceInfo";
		internal const string Location = "com.taltelor.belbetia.LocationService";
		internal const string Activity = "android.app.Activity";
		static readonly Dictionary<string, AndroidJavaObject> singletons = new Dictionary<string, AndroidJavaObject>();
		internal static string place;
		internal static double latitude, longitude;

		public AndroidJavaClass(string className) : base(className)
		{
			if (className != Player && className != Device && className != Location)
				throw new TypeLoadException("Java class not found: " + className);
		}

		/// <summary>Host: the phone's location (a place name and its coordinates); null place for none.</summary>
		public static void SetLocation(string placeName, double lat, double lon)
		{
			place = placeName;
			latitude = lat;
			longitude = lon;
		}

		public T GetStatic<T>(string fieldName)
		{
			if (className != Player || fieldName != "currentActivity") throw new MissingFieldException(className, fieldName);
			return (T)(object)Singleton(Activity);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (className == Player || methodName != "instance") throw NoMethod(methodName);
			return (T)(object)Singleton(className);
		}

		static AndroidJavaObject Singleton(string name)
		{
			AndroidJavaObject o;
			if (!singletons.TryGetValue(name, out o)) singletons[name] = o = new AndroidJavaObject(name);
			return o;
		}
	}
}
