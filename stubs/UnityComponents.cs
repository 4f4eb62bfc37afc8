// Stand-in for the Unity engine's built-in components and assets (Camera, Rigidbody, LineRenderer, Light, ParticleSystem,
// Renderer, Material, Texture, Sprite, TextAsset, AssetBundle): they keep the state that scripts set; the renderer is
// the example's print of the scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public class Camera : Behaviour {
		public Color backgroundColor;
		/// <summary>
		/// Any Camera on an active object in the scene counts, the first one found, while Unity's
		/// Camera.main takes only an enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => FindObjectOfType<Camera>();
	}

	public class Rigidbody : Component {
		public Vector3 velocity, angularVelocity;
		public float maxAngularVelocity = 7;
		public void AddRelativeTorque(Vector3 torque) {
			// The torque changes angularVelocity at once, scaled only by fixedDeltaTime and with
			// no mass or inertia, while Unity applies it in the next physics step through the
			// body's inertia tensor.
			angularVelocity += transform.rotation * torque * Time.fixedDeltaTime;
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
		}
	}

	public class LineRenderer : Renderer {
		Vector3[] points = new Vector3[0];
		public float startWidth, endWidth;
		public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
		public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
	}

	public class Light : Behaviour {
		public Color color;
		public float intensity = 1;
	}

	public class ParticleSystem : Component {
		public class MainModule {
			public Color startColor;
			public float startSizeX, startSizeY, startSizeZ, startRotationX, startRotationY, startRotationZ, startLifetime, startSpeed;
		}
		public MainModule main { get; } = new MainModule();
	}

	public class Renderer : Component {
		public Material material { get; } = new Material();
	}

	// A material of the standard shader: the properties it has, as the scripts last set them.
	public class Material : Object {
		public Dictionary<string, object> properties = new Dictionary<string, object> { { "_Color", null }, { "_MainTex", null }, { "_EmissionMap", null }, { "_EmissionColor", null } };
		public bool HasProperty(string name) => properties.ContainsKey(name);
		/// <summary>
		/// Setting a name that is not yet a key adds it, so HasProperty then answers true for it,
		/// while in Unity HasProperty depends only on the shader.
		/// </summary>
		public void SetColor(string name, Color value) => properties[name] = value;
		public void SetTexture(string name, Texture value) => properties[name] = value;
	}

	public class Texture : Object { }
	public class Sprite : Object { }
	public class TextAsset : Object {
		public string text;
	}

	// A folder opened as one asset bundle: text files are TextAssets, images blank textures and sprites, prefabs
	// blank forms (art is a placeholder).
	public class AssetBundle : Object {
		List<(string path, Object asset)> assets = new List<(string, Object)>();
		public static AssetBundle LoadFromFile(string path) {
			if (!Directory.Exists(path)) {
				Debug.LogError("AssetBundle.LoadFromFile " + path + " not found");
				return null;
			}
			var bundle = new AssetBundle { name = Path.GetFileName(Path.GetFullPath(path).TrimEnd('/')) };
			foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) {
				string asset = ("assets/" + Path.GetRelativePath(path, file).Replace('\\', '/')).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(file);
				switch (Path.GetExtension(file).ToLowerInvariant()) {
				case ".png": case ".jpg":
					bundle.assets.Add((asset, new Texture { name = name }));
					bundle.assets.Add((asset, new Sprite { name = name }));
					break;
				case ".prefab":
					GameObject form = GameObject.Prefab(name);
					form.AddComponent<Renderer>();
					bundle.assets.Add((asset, form));
					break;
				default:
					bundle.assets.Add((asset, new TextAsset { name = name, text = File.ReadAllText(file) }));
					break;
				}
			}
			return bundle;
		}
		public string[] GetAllAssetNames() => assets.Select(a => a.path).Distinct().ToArray();
		// By its path, its file name or its name, ignoring case.
		public T LoadAsset<T>(string name) where T : Object => assets.Where(a => a.asset is T).Select(a => a.asset).Cast<T>().FirstOrDefault(a =>
			string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase) || assets.Any(p => p.asset == a && (p.path == name?.ToLowerInvariant() || Path.GetFileName(p.path) == name?.ToLowerInvariant())));
		public T[] LoadAllAssets<T>() where T : Object => assets.Select(a => a.asset).OfType<T>().ToArray();
	}

}

namespace UnityEngine.XR {
	public static class XRSettings {
		public static bool enabled;
	}
}

namespace UnityEngine.EventSystems {
	// The namespace of Unity's event system; nothing in it is called.
	public class EventSystem : Behaviour { }
}

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T>(T arg);
	public class UnityEvent {
		List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void RemoveAllListeners() => calls.Clear();
		public void Invoke() => calls.ToList().ForEach(c => c());
	}
	public class UnityEvent<T> {
		List<UnityAction<T>> calls = new List<UnityAction<T>>();
		public void AddListener(UnityAction<T> call) => calls.Add(call);
		public void Invoke(T arg) => calls.ToList().ForEach(c => c(arg));
	}
}

namespace UnityEngine.UI {
	using UnityEngine.Events;
	public class Text : Behaviour {
		public string text;
	}
	public struct ColorBlock {
		public Color normalColor, highlightedColor, pressedColor, disabledColor;
		public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = new Color(1, 1, 1), highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
	}
	public class Button : Behaviour {
		public class ButtonClickedEvent : UnityEvent { }
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}
	public class Slider : Behaviour {
		public class SliderEvent : UnityEvent<float> { }
		public float minValue, maxValue = 1;
		float current;
		public SliderEvent onValueChanged { get; } = new SliderEvent();
		public float value {
			get => current;
			// onValueChanged fires on every set, even when the clamped value is unchanged, while
			// Unity's Slider skips the event then.
			set { current = Mathf.Clamp(value, minValue, maxValue); onValueChanged.Invoke(current); }
		}
	}
	public class Image : Behaviour {
		public Sprite sprite;
	}
	public class InputField : Behaviour {
		public string text = "";
	}
	public class GridLayoutGroup : Behaviour { }
	public class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine.SceneManagement {
	using UnityEngine.Events;
	public struct Scene {
		public string name;
		public override string ToString() => name;
	}
	public enum LoadSceneMode { Single, Additive }
	public class AsyncOperation { }
	// Scenes are not files here: the scene manager keeps the names of the loaded scenes and tells of unloads.
	public static class SceneManager {
		static List<string> loaded = new List<string>();
		public static event UnityAction<Scene> sceneUnloaded;
		internal static void Reset() { loaded.Clear(); sceneUnloaded = null; }
		/// <summary>
		/// mode is ignored: Single leaves earlier scenes in the list and raises no sceneUnloaded
		/// for them, while Unity unloads them.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) {
			loaded.Add(name);
			return new AsyncOperation();
		}
		public static AsyncOperation UnloadSceneAsync(string name) {
			if (loaded.Remove(name)) sceneUnloaded?.Invoke(new Scene { name = name });
			return new AsyncOperation();
		}
	}
}
