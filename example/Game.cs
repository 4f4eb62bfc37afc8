// The engine's part, which Unity does in the game: builds the scene that the scripts expect, steps its frames, hands
// the scripts their input as the devices would, and prints the scene (this example's renderer).
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Game {
	/// <summary>
	/// Parents with worldPositionStays false, so the new object keeps its default local pose under
	/// the parent rather than a world pose.
	/// </summary>
	static GameObject Child(GameObject parent, string name) {
		var g = new GameObject(name);
		g.transform.SetParent(parent.transform, false);
		return g;
	}

	/// <summary>
	/// The label goes into a child Text, which is where Label finds it with GetComponentInChildren;
	/// the "click" input and Print both read labels that way.
	/// </summary>
	static GameObject Labelled(GameObject g, string label) {
		Child(g, "Text").AddComponent<Text>().text = label;
		return g;
	}

	/// <summary>
	/// Every star prefab gets the same set: a NetworkIdentity, the star component, a Rigidbody
	/// assigned to its body field, and a LimitPhysics capped at velocity 10 and angular velocity 5.
	/// </summary>
	static T StarPrefab<T>(string name) where T : Star, new() {
		GameObject g = GameObject.Prefab(name);
		g.AddComponent<NetworkIdentity>();
		T star = g.AddComponent<T>();
		star.body = g.AddComponent<Rigidbody>();
		LimitPhysics limit = g.AddComponent<LimitPhysics>();
		(limit.maxVelocity, limit.maxAngularVelocity) = (10, 5);
		return star;
	}

	/// <summary>
	/// The label names both the child object and its Text, so "click Load" finds this button by
	/// that text.
	/// </summary>
	static void Button(GameObject parent, string label, Action click) =>
		Labelled(Child(parent, label), label).AddComponent<Button>().onClick.AddListener(() => click());

	/// <summary>
	/// The slider is found by its object name in "slide" input; e.g. "slide Track 3" sets value 3
	/// and the listener passes it on.
	/// </summary>
	static void Slider(GameObject parent, string name, float min, float max, Action<float> slide) {
		Slider s = Labelled(Child(parent, name), name).AddComponent<Slider>();
		s.minValue = min;
		s.maxValue = max;
		s.onValueChanged.AddListener(v => slide(v));
	}

	// A voice that a track gives its stars: they rise, decay to sustain and glow in the track's hue.
	static Voice TrackVoice(int track) {
		var v = new Voice { track = track, level = 1, scale = Vector3.one, size = Vector3.one };
		v.envelope1.attack = 0.1f;
		v.envelope1.decay = 0.3f;
		v.envelope1.sustain = 0.8f;
		v.envelope1.release = 1;
		v.modulator1.width = 0.5f;
		// Hue comes from the track modulo 16 in sixteenths: track 1 gives 0.0625, track 16 gives
		// 0, and the light's track 17 wraps round to 0.0625, the same as track 1.
		v.emit.hue = v.albedo.hue = track % 16 / 16f;
		v.emit.saturation = v.emit.value = v.albedo.saturation = v.albedo.value = v.albedo.alpha = 1;
		return v;
	}

	/// <summary>
	/// Walks up from the program's base directory to the first folder holding
	/// Assembly-CSharp.csproj and uses its assets folder; if none is found it falls back to the
	/// relative path assets, resolved from the working directory.
	/// </summary>
	static string FindAssets() {
		for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (File.Exists(Path.Combine(d.FullName, "Assembly-CSharp.csproj"))) return Path.Combine(d.FullName, "assets");
		return "assets";
	}

	// The scene, as the game's scene file lays it out.
	public static void Build() {
		Engine.Clear();
		// Set before any component exists, so Purchaser.LoadAssets, started later by Purchaser,
		// reads this path.
		Application.streamingAssetsPath = FindAssets();
		SceneManager.LoadSceneAsync("Hosts", LoadSceneMode.Additive);

		var camera = new GameObject("Main Camera").AddComponent<Camera>();
		// Vector3.back * 2 puts the camera at (0, 0, -2).
		camera.transform.position = Vector3.back * 2;

		var prefabText = StarPrefab<StarText>("StarText");
		prefabText.text = prefabText.gameObject.AddComponent<Text>();
		var prefabImage = StarPrefab<StarImage>("StarImage");
		prefabImage.image = Child(prefabImage.gameObject, "Image").AddComponent<Image>();
		var prefabLight = StarPrefab<StarLight>("StarLight");
		prefabLight.realLight = prefabLight.gameObject.AddComponent<Light>();
		var prefabDust = StarPrefab<StarDust>("StarDust");
		prefabDust.system = prefabDust.gameObject.AddComponent<ParticleSystem>();
		var prefabLine = StarPrefab<StarLine>("StarLine");
		prefabLine.spline = prefabLine.gameObject.AddComponent<LineRenderer>();
		var prefabForm = StarPrefab<StarForm>("StarForm");
		var player = StarPrefab<StarPlayer>("StarPlayer");
		player.permanent = true;
		var guide = GameObject.Prefab("Guide").AddComponent<Guide>();
		guide.force = 1;
		// Each of these UI prefabs gets an empty Text child first: VisionProduct.SetProduct writes
		// into it, and VisionServer reads it to choose Scan, Host or a galaxy.
		var product = Labelled(GameObject.Prefab("VisionProduct"), "").AddComponent<VisionProduct>();
		product.gameObject.AddComponent<NetworkIdentity>();
		var server = Labelled(GameObject.Prefab("VisionServer"), "").AddComponent<VisionServer>();
		server.gameObject.AddComponent<Button>();
		var slider = Labelled(GameObject.Prefab("VisionSlider"), "").AddComponent<VisionSlider>();
		slider.gameObject.AddComponent<Slider>();
		GameObject button = Labelled(GameObject.Prefab("Button"), "");
		button.AddComponent<Button>();

		// All the managers live on this one object; the fields set below are how Synthesizer and
		// Navigator reach their parts.
		var game = new GameObject("Synthesizer");
		var synthesizer = game.AddComponent<Synthesizer>();
		var navigator = game.AddComponent<Navigator>();
		var sync = game.AddComponent<SyncManager>();
		sync.playerPrefab = player.gameObject;
		game.AddComponent<Status>();
		game.AddComponent<VisionConsole>();
		game.AddComponent<Edit>().input = game.AddComponent<InputField>();
		synthesizer.realMapper = game.AddComponent<Mapper>();
		synthesizer.realMapper.nextBank = 1;
		game.AddComponent<MIDIOSC>();
		game.AddComponent<Purchaser>();
		synthesizer.angel = game.AddComponent<Angel>();
		synthesizer.mixer = game.AddComponent<VisionMixer>();
		synthesizer.sequencer = game.AddComponent<VisionSequencer>();
		synthesizer.deck = game.AddComponent<VisionDeck>();
		synthesizer.mic = game.AddComponent<VisionMic>();
		synthesizer.mapper = game.AddComponent<VisionMapper>();
		synthesizer.gyro = game.AddComponent<VisionGyro>();
		synthesizer.grid = game.AddComponent<VisionGrid>();
		synthesizer.application = game.AddComponent<VisionApplication>();
		synthesizer.cameras.Add(camera);
		navigator.tracer = game.AddComponent<LineRenderer>();
		navigator.time = game.AddComponent<StarTime>();
		(navigator.guide, navigator.starLight, navigator.starDust, navigator.starLine) = (guide, prefabLight, prefabDust, prefabLine);
		(navigator.starForm, navigator.starText, navigator.starImage) = (prefabForm, prefabText, prefabImage);
		navigator.starSeed = StarPrefab<StarSeed>("StarSeed");
		navigator.starString = StarPrefab<StarString>("StarString");
		(navigator.visionServer, navigator.visionProduct) = (server, product);

		// Index i holds track i + 1, the offset that VisionTrackIndexer and CmdParameter subtract
		// back.
		synthesizer.tracks = new StarTrack[16];
		for (int i = 0; i < 16; i++) {
			var track = new GameObject("Track " + (i + 1));
			track.AddComponent<NetworkIdentity>();
			synthesizer.tracks[i] = track.AddComponent<StarTrack>();
			synthesizer.tracks[i].permanent = true;
			synthesizer.tracks[i].voice = TrackVoice(i + 1);
		}
		var light = new GameObject("Primary Light");
		light.AddComponent<NetworkIdentity>();
		synthesizer.starLight = light.AddComponent<StarLight>();
		synthesizer.starLight.realLight = light.AddComponent<Light>();
		synthesizer.starLight.permanent = true;
		// The light's voice sits on Classification.light, outside 1..16, so it is not part of the
		// tracks array.
		synthesizer.starLight.voice = TrackVoice(Classification.light);

		var canvas = new GameObject("Menu");
		canvas.AddComponent<GvrPointerGraphicRaycaster>();
		canvas.AddComponent<GraphicRaycaster>();
		var menu = canvas.AddComponent<Menu>();
		(menu.visionServer, menu.visionSlider, menu.visionButton) = (server, slider, button);
		menu.userPrograms = Child(canvas, "Programs");
		(menu.slidersA, menu.slidersB, menu.slidersC) = (Child(canvas, "Sliders A"), Child(canvas, "Sliders B"), Child(canvas, "Sliders C"));
		menu.pages = new[] { Child(canvas, "Page 1"), Child(canvas, "Page 2") };
		menu.toolbar = new GameObject("Toolbar");
		Button(menu.toolbar, "Load", () => menu.mode = Menu.LOAD);
		Button(menu.toolbar, "Save", () => menu.mode = Menu.SAVE);
		Button(menu.toolbar, "Hide", menu.Hide);
		Button(menu.toolbar, "Clear", menu.ClearTrack);
		Button(menu.toolbar, "Clear All", menu.ClearAllTracks);
		// The slider value is cast to int, which truncates: 3.7 selects track 3.
		Slider(menu.toolbar, "Track", 1, 16, v => menu.SelectTrack((int)v));
		Slider(menu.toolbar, "Scroll", -24, 24, v => menu.Scroll(v, 0));
		Button(new GameObject("Menu Button"), "Menu", menu.Toggle);

		var hostsCanvas = new GameObject("Hosts");
		hostsCanvas.AddComponent<GvrPointerGraphicRaycaster>();
		hostsCanvas.AddComponent<GraphicRaycaster>();
		var hosts = hostsCanvas.AddComponent<Hosts>();
		hosts.visionServer = server;
		hosts.page = Child(hostsCanvas, "Page").AddComponent<GridLayoutGroup>();
	}

	/// <summary>
	/// With a delay, 50 frames at 20 ms pace about a second of real time; with the default 0 the
	/// frames run back to back.
	/// </summary>
	public static void Frames(int count, int milliseconds = 0) {
		for (int i = 0; i < count; i++) {
			Engine.Frame();
			if (milliseconds > 0) System.Threading.Thread.Sleep(milliseconds);
		}
	}

	/// <summary>
	/// Picks the first component of type T, in FindObjectsOfType order, whose object is active in
	/// the hierarchy and matches; null when none does.
	/// </summary>
	static T Active<T>(Func<T, bool> match) where T : Component =>
		Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy && match(c));

	/// <summary>
	/// Null when c has no Text on itself or its children.
	/// </summary>
	static string Label(Component c) => c.GetComponentInChildren<Text>()?.text;

	// One input line, as the devices hand it on: MIDI, a touch on a button, a drag of a slider, or a Lua script.
	public static void Input(string line) {
		// Words are split on spaces with empties dropped, e.g. "note 1 60 0.8" calls OnNoteOn(1,
		// 60, 0.8); an empty line gives no first word and falls through to the script.
		string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		try {
			switch (w.FirstOrDefault()) {
			case "note": Synthesizer.OnNoteOn(int.Parse(w[1]), int.Parse(w[2]), float.Parse(w[3])); return;
			case "off": Synthesizer.OnNoteOff(int.Parse(w[1]), int.Parse(w[2]), float.Parse(w[3])); return;
			case "cc": Synthesizer.OnControlChange(int.Parse(w[1]), int.Parse(w[2]), float.Parse(w[3])); return;
			case "program": Synthesizer.OnProgramChange(int.Parse(w[1]), int.Parse(w[2])); return;
			case "click":
				// Cut from the trimmed line past "click ", so a label with spaces such as "Clear
				// All" stays whole; a bare "click" throws here and is logged below.
				string label = line.Trim().Substring(6);
				Button b = Active<Button>(x => Label(x) == label);
				if (b == null) Debug.LogError("no active button " + label);
				else b.onClick.Invoke();
				return;
			case "slide":
				// Matched by object name, not label, e.g. "slide Scroll -5" calls Scroll(-5, 0).
				Slider s = Active<Slider>(x => x.name == w[1]);
				if (s == null) Debug.LogError("no active slider " + w[1]);
				else s.value = float.Parse(w[2]);
				return;
			}
			// Any other first word, including none, sends the whole untrimmed line to Navigator as
			// a script.
			Navigator.single.Do(line);
		} catch (Exception e) {
			Debug.LogError(e);
		}
	}

	// The renderer: a line a star, and the labels of the active buttons.
	public static string Print() {
		var text = new StringBuilder();
		// Null entries in the star list are skipped.
		foreach (Star s in Synthesizer.singleton.stars.Where(s => s != null))
			text.AppendLine(s.name + " track " + s.voice.track + " at " + s.transform.position + " emit " + s.emitColor + " scale " + s.transform.localScale);
		// Only buttons whose object is active in the hierarchy are listed, each by its Text label,
		// joined with " | ".
		text.AppendLine("buttons: " + string.Join(" | ", Object.FindObjectsOfType<Button>().Where(b => b.gameObject.activeInHierarchy).Select(Label)));
		return text.ToString();
	}
}
