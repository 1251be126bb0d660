// Stand-in for the rest of the UnityEngine surface the plugin calls: renderers, materials, textures,
// rigidbodies, cameras, keyboard input, asset bundles (a plain text listing, format below),
// Addressables and the networking flag. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>
		/// Any name yields a new shader carrying that name in this stub, unlike Unity, which
		/// returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Texture : Object { }
	public class Texture2D : Texture { }
	public class Sprite : Object { public Texture2D texture; }

	public class Material : Object
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; name = shader?.name; }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public void SetFloat(string property, float value) => properties[property] = value;
		public void SetTexture(string property, Texture value) => properties[property] = value;
		public Texture GetTexture(string property) => properties.TryGetValue(property, out var v) ? (Texture)v : null;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		/// <summary>
		/// Reading material hands back the shared material itself in this stub, unlike Unity, which
		/// gives the renderer its own copy on first access.
		/// </summary>
		public Material material { get => sharedMaterial; set => sharedMaterial = value; }
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		public int positionCount;
		public float widthMultiplier;
		public int numCapVertices;
		public Gradient colorGradient;
		/// <summary>
		/// Only two points are kept whatever positionCount says, unlike Unity, which sizes the line
		/// by positionCount.
		/// </summary>
		private readonly Vector3[] positions = new Vector3[2];
		public void SetPosition(int index, Vector3 position) => positions[index] = position;
	}

	public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
	public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }
	public class Gradient
	{
		public GradientColorKey[] colorKeys;
		public GradientAlphaKey[] alphaKeys;
		public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { colorKeys = colors; alphaKeys = alphas; }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -30f, 0f);
	}

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool useGravity = true;
	}

	public class Camera : Behaviour
	{
		private static readonly List<Camera> all = new List<Camera>();
		public Camera() { all.Add(this); }
		/// <summary>
		/// The first live camera in the scene is returned with no tag check, unlike Unity, which
		/// looks for an enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => all.FirstOrDefault(c => c && c.gameObject.inScene);
	}

	public enum KeyCode { None, Insert = 277, F3 = 284, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

	public static class Input
	{
		private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		/// <summary>Host side: the key reads as pressed during the next frame.</summary>
		public static void PressKey(KeyCode key) => down.Add(key);
		internal static void EndFrame() => down.Clear();
	}

	/// <summary>
	/// Reads a placeholder bundle: a text file, one asset a line as "kind name [extra]", where kind
	/// is prefab, texture, sprite or material (extra: its texture). Lines indented under a prefab
	/// are its children, two spaces a level: "name [mesh [material]] [x y z]".
	/// </summary>
	public class AssetBundle : Object
	{
		private readonly List<Object> assets = new List<Object>();

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path)) { Debug.Log("AssetBundle: no file " + path); return null; }
			var bundle = new AssetBundle { name = Path.GetFileName(path) };
			var stack = new List<Transform>();
			foreach (var raw in File.ReadAllLines(path))
			{
				var words = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0 || words[0].StartsWith("#")) continue;
				int depth = (raw.Length - raw.TrimStart().Length) / 2;
				if (depth == 0)
				{
					stack.Clear();
					string extra = words.Length > 2 ? words[2] : null;
					switch (words[0])
					{
						case "prefab":
							var go = Stubs.Engine.NewAsset(words[1]);
							stack.Add(go.transform);
							bundle.assets.Add(go);
							break;
						case "texture": bundle.assets.Add(new Texture2D { name = words[1] }); break;
						case "sprite": bundle.assets.Add(new Sprite { name = words[1], texture = new Texture2D { name = words[1] } }); break;
						case "material":
							var mat = new Material(Shader.Find("Standard")) { name = words[1] };
							if (extra != null) mat.mainTexture = bundle.LoadAsset<Texture>(extra);
							bundle.assets.Add(mat);
							break;
					}
					continue;
				}
				var child = new GameObject(words[0]);
				child.transform.SetParent(stack[depth - 1], false);
				if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
				stack.Add(child.transform);
				var numbers = words.Skip(1).Where(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
					.Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
				if (numbers.Length == 3) child.transform.localPosition = new Vector3(numbers[0], numbers[1], numbers[2]);
				int m = Array.IndexOf(words, "mesh");
				if (m > 0)
					child.AddComponent<MeshRenderer>().sharedMaterial = m + 1 < words.Length && !float.TryParse(words[m + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out _)
						? bundle.LoadAsset<Material>(words[m + 1]) : new Material(Shader.Find("Standard"));
			}
			return bundle;
		}

		public T LoadAsset<T>(string name) where T : Object =>
			assets.OfType<T>().FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
	}
}

namespace UnityEngine.Networking
{
	public static class NetworkServer
	{
		/// <summary>
		/// Always true in this stub, unlike Unity, where it is true only while a server is running.
		/// </summary>
		public static bool active => true;
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public struct AsyncOperationHandle<T>
	{
		internal T result;
		public T WaitForCompletion() => result;
	}
}

namespace UnityEngine.AddressableAssets
{
	using UnityEngine.ResourceManagement.AsyncOperations;

	/// <summary>Serves the game's assets by address from the same table as LegacyResourcesAPI.</summary>
	public static class Addressables
	{
		public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
			new AsyncOperationHandle<T> { result = RoR2.LegacyResourcesAPI.Load<T>(key.ToString()) };
	}
}
