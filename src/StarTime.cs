/*
 * A component that only wraps itself in a Lua proxy.
 */
using UnityEngine;
using MoonSharp.Interpreter;

public class StarTime : MonoBehaviour {
	public class Proxy : StarProxy<StarTime> {
		[MoonSharpHidden]
		public Proxy(StarTime r) {
			real = r;
		}
	}
}
