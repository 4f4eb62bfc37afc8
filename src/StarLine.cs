/*
 * Draws a line whose LineRenderer width tracks the voice's scale each frame; Lua scripts append
 * points through the Proxy, either at given coordinates or at the Synthesizer singleton's
 * position.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Networking;

public class StarLine : Star {
	public LineRenderer spline;
	
	public StarLine() {
		this.positions = new List<Vector3>();
	}

	/// <summary>
	/// Both ends get the same width, so the line is uniform; for example, a scale of (3,4,0) gives
	/// a width of 5.
	/// </summary>
	void Update() {
		float v = this.voice.scale.magnitude;
		this.spline.endWidth = v;
		this.spline.startWidth = v;
	}

	void UNetVersion() { }
	
	public override bool OnSerialize (NetworkWriter writer, bool forceAll) {
		return base.OnSerialize(writer, forceAll);
	}

	public override void OnDeserialize (NetworkReader reader, bool initialState) {
		base.OnDeserialize(reader, initialState);
	}
	
	public class Proxy : StarProxy<StarLine> {
		[MoonSharp.Interpreter.MoonSharpHiddenAttribute]
		public Proxy(StarLine line) {
			real = line;
		}
		
		public StarLine add(float x, float y, float z) {
			real.positions.Add(new Vector3(x, y, z));
			// The point count is set before SetPositions, and the whole list is sent again on each
			// add.
			real.spline.positionCount = real.positions.Count;
			real.spline.SetPositions(real.positions.ToArray());
			return real;
		}
		
		public StarLine add() {
			real.positions.Add(Synthesizer.singleton.transform.position);
			real.spline.positionCount = real.positions.Count;
			real.spline.SetPositions(real.positions.ToArray());
			return real;
		}
	}
}
