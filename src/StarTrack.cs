/*
 * A permanent track star: its proxy lets Lua steer the track's own pose, SetParameter edits its
 * voice, and Guide drops a copy of Navigator's guide at that pose and hands it to every star on
 * the track. The mark properties read the player's saved mark from PlayerPrefs.
 */
using UnityEngine;
using MoonSharp.Interpreter;

// One of the 16 permanent tracks: the pose and voice that a track's new stars start from.
public class StarTrack : Star {
	/// <summary>
	/// Read from PlayerPrefs on each access under one shared key, so every track returns the same
	/// mark; zero when none is saved.
	/// </summary>
	public Vector3 markPosition {
		get { return Synthesizer.PlayerPrefsGetVector3(StarPlayer.PLAYER_MARK_POSITION, Vector3.zero); }
	}

	public Vector3 markRotation {
		get { return Synthesizer.PlayerPrefsGetVector3(StarPlayer.PLAYER_MARK_ROTATION, Vector3.zero); }
	}

	public void SetParameter(string name, DynValue value) {
		Debug.Log("StarTrack.SetParameter " + name + " " + value);
		// Copy, change and assign back through Networkvoice, since the voice is a struct.
		Voice v = voice;
		v.SetParameter(name, value);
		Networkvoice = v;
	}

	public void Guide(float force) {
		Guide g = Instantiate(Navigator.single.guide, transform.position, transform.rotation);
		// NaN leaves the force that the guide prefab carries.
		if (!float.IsNaN(force)) g.force = force;
		g.track = voice.track;
		Synthesizer.singleton.guides.Add(g);
		foreach (Star star in Synthesizer.singleton.AllStarsOnTrack(voice.track))
			star.guide = g;
		Debug.Log("StarTrack.Guide track " + voice.track + " to " + g.transform.position + " force " + g.force);
	}

	public class Proxy : StarProxy<StarTrack> {
		[MoonSharpHidden]
		public Proxy(StarTrack r) {
			real = r;
		}

		/// <summary>
		/// Rotate and Translate work in the track's own space, so after Left(90), Forward(1) moves
		/// along the turned heading; each returns the track so that Lua calls can chain.
		/// </summary>
		public StarTrack Left(float degrees) { real.transform.Rotate(Vector3.down * degrees); return real; }
		public StarTrack Right(float degrees) { real.transform.Rotate(Vector3.up * degrees); return real; }
		public StarTrack Up(float degrees) { real.transform.Rotate(Vector3.left * degrees); return real; }
		public StarTrack Down(float degrees) { real.transform.Rotate(Vector3.right * degrees); return real; }
		public StarTrack Roll(float degrees) { real.transform.Rotate(Vector3.back * degrees); return real; }
		public StarTrack Unroll(float degrees) { real.transform.Rotate(Vector3.forward * degrees); return real; }
		public StarTrack Forward(float distance) { real.transform.Translate(Vector3.forward * distance); return real; }
		public StarTrack Backward(float distance) { real.transform.Translate(Vector3.back * distance); return real; }
		public StarTrack Upward(float distance) { real.transform.Translate(Vector3.up * distance); return real; }
		public StarTrack Downward(float distance) { real.transform.Translate(Vector3.down * distance); return real; }
		public StarTrack Leftward(float distance) { real.transform.Translate(Vector3.left * distance); return real; }
		public StarTrack Rightward(float distance) { real.transform.Translate(Vector3.right * distance); return real; }
	}
}
