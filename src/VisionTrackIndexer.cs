using MoonSharp.Interpreter;

// Lua's track[n]: track n of 16.
[MoonSharpUserData]
public class VisionTrackIndexer {
	public StarTrack this[int n] {
		get { return Synthesizer.singleton.tracks[n - 1]; }
	}
}
