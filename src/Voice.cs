/*
 * Holds a star's synthesis parameters and lets Lua set them by dotted name: SetParameter boxes the
 * struct, Set walks the name one field at a time by reflection, and the boxed result is copied
 * back only when every part of the name resolved.
 */
using System;
using System.Reflection;
using UnityEngine;
using MoonSharp.Interpreter;

// The synthesis parameters of a star, synced from the host.
[Serializable]
public struct Voice {
	[Serializable]
	public struct Envelope {
		public float attack, decay, sustain, release, velocitySensitivity;
	}
	[Serializable]
	public struct Modulator {
		public float level, frequency, shape, width;
		public int parameter;
	}
	[Serializable]
	public struct Colour {
		public float hue, saturation, value, alpha;
		public int texture;
	}

	public int note;
	public int track;
	public int form;
	public bool retain;
	public float level;
	public Envelope envelope1;
	public Modulator modulator1;
	public Colour emit;
	public Colour albedo;
	public Vector3 scale;
	public Vector3 size;
	public Vector3 translate;
	public Vector3 rotate;
	public Vector3 torque;
	public Vector3 force;
	public Vector3 radius;
	public float tempo;

	// A dotted name such as "Emit.Hue" or "Scale.X", in any case.
	public void SetParameter(string name, DynValue value) {
		// Reflection cannot write into this struct in place, so it works on a boxed copy; an
		// unknown name leaves the voice untouched.
		object boxed = this;
		if (!Set(boxed, name.Split('.'), 0, value)) {
			Debug.LogError("Voice.SetParameter unknown parameter " + name);
			return;
		}
		this = (Voice)boxed;
	}

	public void SetParameters(Table parameters) {
		foreach (TablePair pair in parameters.Pairs)
			SetParameter(pair.Key.String, pair.Value);
	}

	static bool Set(object o, string[] path, int i, DynValue value) {
		FieldInfo f = o.GetType().GetField(path[i], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
		if (f == null) return false;
		if (i < path.Length - 1) {
			object inner = f.GetValue(o);
			if (!Set(inner, path, i + 1, value)) return false;
			// inner is a boxed copy of the nested struct, so it must be written back into o; e.g.
			// "emit.hue" sets hue in the copy, then stores the copy as emit.
			f.SetValue(o, inner);
			return true;
		}
		Type t = f.FieldType;
		// Non-numbers cast to 0; a number fills all three axes of a Vector3, with 2 giving (2, 2,
		// 2), an int truncates 3.9 to 3, and a leaf of any other type fails.
		double n = value.CastToNumber() ?? 0;
		if (t == typeof(Vector3)) f.SetValue(o, value.Type == DataType.Table ? value.ToVector3() : Vector3.one * (float)n);
		else if (t == typeof(bool)) f.SetValue(o, value.Type == DataType.Number ? n != 0 : value.CastToBool());
		else if (t == typeof(int)) f.SetValue(o, (int)n);
		else if (t == typeof(float)) f.SetValue(o, (float)n);
		else return false;
		return true;
	}
}
