/*
 * The player star: on the local player it takes the saved track and registers itself as
 * Synthesizer's real player. Each CallCmd method forwards to its Cmd method only when this
 * instance is the server; anywhere else it logs a warning and drops the call. The Cmd methods then
 * act on the host's Navigator, Mapper, camera or stars.
 */
using UnityEngine;
using UnityEngine.Networking;
using MoonSharp.Interpreter;

// The player prefab; its commands run on the host, as the weaver writes them.
public class StarPlayer : Star {
	/// <summary>
	/// PlayerPrefs keys; StarTrack reads the mark position and rotation from the same keys.
	/// </summary>
	public const string PLAYER_MARK_POSITION = "player.mark.position";
	public const string PLAYER_MARK_ROTATION = "player.mark.rotation";
	public const string PLAYER_TRACK = "player.track";
	public string nickname;

	public override void OnStartLocalPlayer() {
		nickname = SyncManager.single.nickname;
		// Falls back to Classification.player (18) when no track has been saved.
		voice.track = PlayerPrefs.GetInt(PLAYER_TRACK, Classification.player);
		Synthesizer.singleton.realPlayer = this;
		Debug.Log("StarPlayer.OnStartLocalPlayer " + nickname + " is the real player");
	}

	/// <summary>
	/// Returns true only on the server; a client has nothing to send the command through, so it
	/// only warns.
	/// </summary>
	bool OnHost(string command) {
		if (isServer) return true;
		Debug.LogWarning("StarPlayer." + command + " dropped: no transport to the host");
		return false;
	}

	public void CallCmdTarget(Vector3 position, Quaternion rotation) { if (OnHost("CmdTarget")) CmdTarget(position, rotation); }
	public void CallCmdDo(string script, int track, int note, float velocity) { if (OnHost("CmdDo")) CmdDo(script, track, note, velocity); }
	public void CallCmdNoteOn(int channel, int note, float velocity) { if (OnHost("CmdNoteOn")) CmdNoteOn(channel, note, velocity); }
	public void CallCmdNoteOff(int channel, int note, float velocity) { if (OnHost("CmdNoteOff")) CmdNoteOff(channel, note, velocity); }
	public void CallCmdKnob(int channel, int knob, float value) { if (OnHost("CmdKnob")) CmdKnob(channel, knob, value); }
	public void CallCmdProgramChange(int channel, int program) { if (OnHost("CmdProgramChange")) CmdProgramChange(channel, program); }
	public void CallCmdParameter(int netID, string name, float value) { if (OnHost("CmdParameter")) CmdParameter(netID, name, value); }
	public void CallCmdMove(GameObject gameObject, Vector3 position) { if (OnHost("CmdMove")) CmdMove(gameObject, position); }

	public void CmdTarget(Vector3 position, Quaternion rotation) {
		Navigator.single.transform.position = position;
		Navigator.single.transform.rotation = rotation;
	}

	public void CmdDo(string script, int track, int note, float velocity) {
		Navigator.single.DoServer(GetComponent<NetworkIdentity>(), script, track, note, velocity);
	}

	public void CmdNoteOn(int channel, int note, float velocity) {
		Synthesizer.singleton.realMapper.OnNoteOn(channel, note, velocity);
	}

	public void CmdNoteOff(int channel, int note, float velocity) {
		Synthesizer.singleton.realMapper.OnNoteOff(channel, note, velocity);
	}

	public void CmdKnob(int channel, int knob, float value) {
		Synthesizer.singleton.realMapper.OnControlChange(channel, knob, value);
	}

	public void CmdProgramChange(int channel, int program) {
		Synthesizer.singleton.realMapper.OnProgramChange(channel, program);
	}

	public void CmdParameter(int netID, string name, float value) {
		Debug.Log("StarPlayer.CmdParameter " + netID + " " + name + " " + value);
		// Sky parameters change the main camera's background through an HSV round trip, so
		// "sky.hue" 0.5 replaces the hue and keeps the current saturation and value.
		if (name.StartsWith("sky.")) {
			float h, s, v;
			Color.RGBToHSV(Camera.main.backgroundColor, out h, out s, out v);
			if (name == "sky.hue") h = value;
			if (name == "sky.saturation") s = value;
			if (name == "sky.value") v = value;
			Camera.main.backgroundColor = Color.HSVToRGB(h, s, v);
			return;
		}
		// netID 0 means the track selected in Navigator, with doTrack 1-based; any other id picks
		// the star whose netId matches.
		Star star = Synthesizer.singleton.tracks[Navigator.single.doTrack - 1];
		if (netID != 0) star = System.Array.Find(FindObjectsOfType<Star>(), x => x.netId.Value == (uint)netID);
		// Voice is a struct, so this is a copy; the change only reaches the star when the copy is
		// assigned back through Networkvoice.
		Voice voice = star.voice;
		voice.SetParameter(name, DynValue.NewNumber(value));
		star.Networkvoice = voice;
	}

	public void CmdMove(GameObject gameObject, Vector3 position) {
		gameObject.transform.position = position;
	}

	public class Proxy : StarProxy<StarPlayer> {
		[MoonSharpHidden]
		public Proxy(StarPlayer r) {
			real = r;
		}
	}
}
