/*
 * A plain class, not a component, with only a Lua proxy.
 */
using MoonSharp.Interpreter;

public class VisionEnvelope {
	public class Proxy : StarProxy<VisionEnvelope> {
		[MoonSharpHidden]
		public Proxy(VisionEnvelope r) {
			real = r;
		}
	}
}
