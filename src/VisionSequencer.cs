/*
 * A component defining only a Lua proxy that holds it.
 */
using UnityEngine;
using MoonSharp.Interpreter;

public class VisionSequencer : MonoBehaviour {
	public class Proxy : StarProxy<VisionSequencer> {
		[MoonSharpHidden]
		public Proxy(VisionSequencer r) {
			real = r;
		}
	}
}
