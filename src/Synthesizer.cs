/*
 * Serves as the scene-wide hub that holds references to the vision components, cameras, guides and
 * the list of Star objects, plus static helpers. Awake keeps the first instance as the static
 * singleton and destroys the game objects of any later copies. The static note, knob and program
 * handlers forward to singleton.realPlayer only when both exist. The star list is filled by
 * Inventory, trimmed by ClearTrack and ClearAll, which spare permanent stars, and stepped through
 * cyclically by Previous and Next via selected.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.XR;
using System.Collections.Generic;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

public class Synthesizer : MonoBehaviour {
	static public Synthesizer singleton;

	public StarLight starLight;

	public Angel angel;
	public VisionMixer mixer;
	public VisionSequencer sequencer;
	public VisionDeck deck;
	public VisionMic mic;
	public VisionMapper mapper;
	public VisionGyro gyro;
	public VisionGrid grid;
	public VisionApplication application;


	public List<Camera> cameras = new List<Camera>();
	public List<Guide> guides = new List<Guide>();

	public Mapper realMapper;
	public StarPlayer realPlayer;

	public List<Star> stars = new List<Star>();
	public Star selected;

	public StarTrack[] tracks;

	/// <summary>
	/// Builds a seven-character name by alternating onsets and vowels, starting with either at
	/// random; a chunk that would pass seven characters is skipped and another is drawn, so at
	/// length six only one-letter chunks fit. The first chunk is capitalised, e.g. "gr" then "oa"
	/// then "n" gives "Groan".
	/// </summary>
	static public string GenerateProunouncableName() {
		string[] onsetsSimple = {
			"b", "c", "d", "f", "g", "h", "j", "k", "l", "m",
			"n", "p", "r", "s", "t", "v", "w", "x", "z",
			"pt", "gl", "gr", "ch", "ph", "ps", "sh", "st", "th", "wh" };
		string[] onsetsComplicated = {
			"ck", "cm", "dr", "ds", "ft", "gh", "gn",
			"kr", "ks", "ls", "lt", "lr", "mp", "mt", "ms",
			"ng", "ns", "rd", "rg", "rs", "rt", "ss", "ts",
			"tch" };
		string[] vowels = { "a", "e", "i", "o", "u", "y", "ee", "oa", "oo" };

		int COUNT = 7;

		bool useOnset = UnityEngine.Random.value > 0.5f;
		var xx = new StringBuilder ();
		while(xx.Length < COUNT) {
			// Length reaches 2 exactly once, since any chunk of at most three characters then
			// fits, so the complicated onsets are appended to the pool a single time.
			if (xx.Length == 2) {
				Array.Resize (ref onsetsSimple, onsetsSimple.Length + onsetsComplicated.Length);
				Array.Copy (onsetsComplicated, 0, onsetsSimple, onsetsSimple.Length - onsetsComplicated.Length,
					onsetsComplicated.Length);
			}
			var nextChunk = useOnset ? onsetsSimple[UnityEngine.Random.Range(0, onsetsSimple.Length)] :
				vowels[UnityEngine.Random.Range(0, vowels.Length)];
			if(xx.Length + nextChunk.Length <= COUNT) {
				xx.Append(xx.Length == 0 ? nextChunk.Substring(0, 1).ToUpper() + nextChunk.Substring(1) : nextChunk);
				useOnset = !useOnset;
			}
		}
		return xx.ToString();
	}

	/// <summary>
	/// A vector is stored as three float prefs with the suffixes .x, .y and .z; each missing
	/// component falls back to its own default component.
	/// </summary>
	static public Vector3 PlayerPrefsGetVector3(string pref, Vector3 def) {
		return new Vector3 (
			PlayerPrefs.GetFloat (pref + ".x", def.x),
			PlayerPrefs.GetFloat (pref + ".y", def.y),
			PlayerPrefs.GetFloat (pref + ".z", def.z));
	}

	static public void PlayerPrefsSetVector3(string pref, Vector3 v) {
		PlayerPrefs.SetFloat (pref + ".x", v.x);
		PlayerPrefs.SetFloat (pref + ".y", v.y);
		PlayerPrefs.SetFloat (pref + ".z", v.z);
	}

	static string[] permissionNames = { "android.permission.RECORD_AUDIO" };

	public static bool CanRecordAudio()
	{
		// With XR enabled the Gvr permissions requester answers; otherwise the Android plugin's
		// static instance is asked.
		if (XRSettings.enabled) {
			GvrPermissionsRequester permissionsRequester = GvrPermissionsRequester.Instance;
			if (permissionsRequester == null) {
				Debug.LogError ("StarDeck.CheckPermission error");
				return false;
			}
			return permissionsRequester.IsPermissionGranted (permissionNames[0]);
		} else {
			Debug.Log ("IsPermissionGranted 2D");
			AndroidJavaClass pluginClass = new AndroidJavaClass ("com.dddstarvision.android.StarVisionPlugin");
			AndroidJavaObject javaObj = pluginClass.GetStatic<AndroidJavaObject> ("instance");
			return javaObj.Call<bool> ("canRecordAudio");
		}
	}

	static List<GvrPermissionsRequester.PermissionStatus> permissionList = new List<GvrPermissionsRequester.PermissionStatus>();

	public static void AskRecordAudio()
	{
		if (XRSettings.enabled) {
			GvrPermissionsRequester permissionsRequester = GvrPermissionsRequester.Instance;
			if (permissionsRequester == null) {
				Debug.LogError ("StarDeck.AskRecordAudio error");
				return;
			}
			if (permissionsRequester.ShouldShowRational (permissionNames[0])) {
				Debug.Log("StarDeck.listen shouldShowRational");
			}
			// The results are copied into the static permissionList and logged as one "name:
			// Granted" or "name: Denied" line each; nothing is handed back to the caller.
			permissionsRequester.RequestPermissions (permissionNames,
				(GvrPermissionsRequester.PermissionStatus[] permissionResults) => {
					permissionList.Clear();
					permissionList.AddRange(permissionResults);

					string txt = string.Empty;
					foreach (GvrPermissionsRequester.PermissionStatus status in permissionList)
					{
						txt += status.Name + ": " + (status.Granted ? "Granted" : "Denied") + "\n";
					}

					Debug.Log(txt);
				});
		} else {
			Debug.Log ("RequestPermssion 2D");
			AndroidJavaClass pluginClass = new AndroidJavaClass ("com.dddstarvision.android.StarVisionPlugin");
			AndroidJavaObject javaObj = pluginClass.GetStatic<AndroidJavaObject> ("instance");
			javaObj.Call ("askRecordAudio");
		}
	}

	/// <summary>
	/// Each static MIDI-style handler is a no-op until a singleton with a realPlayer exists.
	/// </summary>
	public static void OnNoteOn(int channel, int note, float velocity)
	{
		if (singleton != null) {
			if (singleton.realPlayer != null) {
				singleton.realPlayer.CallCmdNoteOn (channel, note, velocity);
			}
		}
	}

	public static void OnNoteOff(int channel, int note, float velocity)
	{
		if (singleton != null) {
			if (singleton.realPlayer != null) {
				singleton.realPlayer.CallCmdNoteOff (channel, note, velocity);
			}
		}
	}

	public static void OnControlChange(int channel, int knob, float value)
	{
		if (singleton != null && singleton.realPlayer != null) {
			singleton.realPlayer.CallCmdKnob (channel, knob, value);
		}
	}

	public static void OnProgramChange(int channel, int program)
	{
		if (singleton != null && singleton.realPlayer != null) {
			singleton.realPlayer.CallCmdProgramChange (channel, program);
		}
	}

	/// <summary>
	/// Matches on star.voice.track and leaves out StarTrack objects, so track stars themselves are
	/// never returned or cleared.
	/// </summary>
	public Star[] AllStarsOnTrack(int track) {
		var list = new List<Star>();
		foreach (var star in stars) {
			if (star.voice.track == track && !(star is StarTrack)) {
				list.Add(star);
			}
		}
		return list.ToArray();
	}

	public void ClearTrack(int track) {
		var toClear = new List<Star>();
		foreach (var v in AllStarsOnTrack(track)) {
			if (!v.permanent)
				toClear.Add(v);
		}
		foreach (var victim in toClear) {
			Destroy (victim.gameObject);
			// Removes from the singleton's list, which is this list only when this instance is the
			// singleton.
			Synthesizer.singleton.stars.Remove (victim);
		}
	}

	public void ClearAll() {
		// Victims are gathered first because removing from stars while a foreach walks it would
		// throw.
		var toClear = new List<Star> ();
		foreach (var victim in stars) {
			if (!victim.permanent)
				toClear.Add (victim);
		}
		foreach (var victim in toClear) {
			Destroy (victim.gameObject);
			stars.Remove (victim);
		}
	}

	public void Inventory() {
		// Rebuilds the list from the active Star objects in the scene, so the order Next and
		// Previous walk is the order Unity returns.
		stars.Clear ();
		stars.AddRange(FindObjectsOfType<Star> ());
	}

	/// <summary>
	/// Needs a non-empty list; with no valid selection it picks the last star, otherwise it steps
	/// back and wraps, e.g. index 0 of 3 goes to 2.
	/// </summary>
	public void Previous() {
		if (selected == null || !stars.Contains(selected)) {
			selected = stars [stars.Count - 1];
		} else {
			var n = stars.IndexOf (selected) - 1;
			if (n < 0)
				n = stars.Count - 1;
			selected = stars [n];
		}
	}

	/// <summary>
	/// Needs a non-empty list; with no valid selection it picks the first star, otherwise it steps
	/// forward and wraps, e.g. index 2 of 3 goes to 0.
	/// </summary>
	public void Next() {
		if (selected == null || !stars.Contains(selected)) {
			selected = stars [0];
		} else {
			var n = stars.IndexOf (selected) + 1;
			if (n >= stars.Count)
				n = 0;
			selected = stars [n];
		}
	}


	/// <summary>
	/// A second Synthesizer destroys its own game object and returns, leaving the first one as
	/// singleton.
	/// </summary>
	void Awake() {
		if (singleton != null) {
			Destroy (this.gameObject);
			return;
		}
		singleton = this;
	}
}
