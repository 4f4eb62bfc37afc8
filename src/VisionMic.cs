/*
 * A component that only defines a Lua proxy holding it.
 */
using UnityEngine;
using MoonSharp.Interpreter;

public class VisionMic : MonoBehaviour {
	public class Proxy : StarProxy<VisionMic> {
		[MoonSharpHidden]
		public Proxy(VisionMic r) {
			real = r;
		}
	}
}
