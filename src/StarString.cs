/*
 * A star kind whose only addition is a Lua proxy over it.
 */
using MoonSharp.Interpreter;

public class StarString : Star {
	public class Proxy : StarProxy<StarString> {
		[MoonSharpHidden]
		public Proxy(StarString r) {
			real = r;
		}
	}
}
