/*
 * Reads Lua tables as vectors; each axis tries its name, then its 1-based position.
 */
using UnityEngine;
using MoonSharp.Interpreter;

public static class Extensions {
	public static float Average(Vector3 v) {
		return (v.x + v.y + v.z) / 3;
	}

	// A Lua table {x=..,y=..,z=..} or {1, 2, 3}; missing entries are 0.
	public static Vector3 ToVector3(this DynValue v) {
		return new Vector3(Axis(v.Table, "x", 1), Axis(v.Table, "y", 2), Axis(v.Table, "z", 3));
	}

	/// <summary>
	/// A nil or unconvertible entry gives 0.
	/// </summary>
	static float Axis(Table t, string name, int i) {
		DynValue d = t.Get(name);
		if (d.IsNil()) d = t.Get(i);
		return (float)(d.CastToNumber() ?? 0);
	}
}
