/*
 * A star showing text; SetText writes into the Text component that Build attaches.
 */
using UnityEngine.UI;
using MoonSharp.Interpreter;

public class StarText : Star {
	public Text text;

	public void SetText(string s) {
		text.text = s;
	}

	public class Proxy : StarProxy<StarText> {
		[MoonSharpHidden]
		public Proxy(StarText r) {
			real = r;
		}
	}
}
