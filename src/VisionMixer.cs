/*
 * A component with nothing beyond a Lua proxy over it.
 */
using UnityEngine;
using MoonSharp.Interpreter;

public class VisionMixer : MonoBehaviour {
	public class Proxy : StarProxy<VisionMixer> {
		[MoonSharpHidden]
		public Proxy(VisionMixer r) {
			real = r;
		}
	}
}
