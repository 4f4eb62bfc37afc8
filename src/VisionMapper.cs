/*
 * Gives Lua designer menus the Mapper's calls: each proxy method passes its arguments straight to
 * the Mapper that Synthesizer holds.
 */
using UnityEngine;
using MoonSharp.Interpreter;

public class VisionMapper : MonoBehaviour {
	// Lua's mapper: Mapper's API as used by designer menus.
	public class Proxy : StarProxy<VisionMapper> {
		[MoonSharpHidden]
		public Proxy(VisionMapper r) {
			real = r;
		}

		/// <summary>
		/// Looked up on every call, so it follows Synthesizer.realMapper if that field changes.
		/// </summary>
		Mapper mapper { get { return Synthesizer.singleton.realMapper; } }

		public void Reset() { mapper.Reset(); }
		public void Run(string program) { mapper.Run(program); }
		public void Action(string action) { mapper.Action(action); }
		public void Launch(string action) { mapper.Launch(action); }
		public void Set(string parameter, float scale) { mapper.Set(parameter, scale); }
		public void Parameter(string parameter, float scale) { mapper.Parameter(parameter, scale); }
		public void Send(int track, int control) { mapper.Send(track, control); }
		public void Label(string label) { mapper.Label(label); }
	}
}
