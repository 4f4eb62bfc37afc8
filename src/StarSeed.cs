/*
 * A star kind that adds only a Lua proxy holding it.
 */
using MoonSharp.Interpreter;

public class StarSeed : Star {
	public class Proxy : StarProxy<StarSeed> {
		[MoonSharpHidden]
		public Proxy(StarSeed r) {
			real = r;
		}
	}
}
