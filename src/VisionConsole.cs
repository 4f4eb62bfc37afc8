/*
 * A component that adds nothing beyond a Lua proxy holding it.
 */
using UnityEngine;
using MoonSharp.Interpreter;

public class VisionConsole : MonoBehaviour {
	public class Proxy : StarProxy<VisionConsole> {
		[MoonSharpHidden]
		public Proxy(VisionConsole r) {
			real = r;
		}
	}
}
