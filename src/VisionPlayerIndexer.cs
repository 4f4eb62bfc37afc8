using UnityEngine;
using MoonSharp.Interpreter;

// Lua's player[n]: the n-th player.
[MoonSharpUserData]
public class VisionPlayerIndexer {
	public StarPlayer this[int n] {
		get { return Object.FindObjectsOfType<StarPlayer>()[n - 1]; }
	}
}
