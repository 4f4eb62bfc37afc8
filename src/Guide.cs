using UnityEngine;
using MoonSharp.Interpreter;

// A pose that the stars of a track tour to.
public class Guide : MonoBehaviour {
	public bool face;
	public float force;
	public int track;

	public class Proxy : StarProxy<Guide> {
		[MoonSharpHidden]
		public Proxy(Guide r) {
			real = r;
		}
	}
}
