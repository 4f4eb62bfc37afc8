/*
 * Serializes a Voice for the network and reads it back: the writer emits every field in a fixed
 * order, and the reader consumes them in that same order, so the two methods must stay in step.
 * Adding, removing or reordering a field in Voice needs the same change in both places, or every
 * later field is read from the wrong bytes.
 */
using UnityEngine.Networking;

namespace Unity {
	// What Unity's network weaver generates for Voice: each field in declaration order.
	public class GeneratedNetworkCode {
		/// <summary>
		/// Each Write overload is picked by the field's type: ints for note, track, form, parameter
		/// and texture, a bool for retain, Vector3s for the seven vectors and floats for the rest.
		/// </summary>
		public static void _WriteVoice_None(NetworkWriter writer, Voice value) {
			writer.Write(value.note);
			writer.Write(value.track);
			writer.Write(value.form);
			writer.Write(value.retain);
			writer.Write(value.level);
			writer.Write(value.envelope1.attack);
			writer.Write(value.envelope1.decay);
			writer.Write(value.envelope1.sustain);
			writer.Write(value.envelope1.release);
			writer.Write(value.envelope1.velocitySensitivity);
			writer.Write(value.modulator1.level);
			writer.Write(value.modulator1.frequency);
			writer.Write(value.modulator1.shape);
			writer.Write(value.modulator1.width);
			writer.Write(value.modulator1.parameter);
			writer.Write(value.emit.hue);
			writer.Write(value.emit.saturation);
			writer.Write(value.emit.value);
			writer.Write(value.emit.alpha);
			writer.Write(value.emit.texture);
			writer.Write(value.albedo.hue);
			writer.Write(value.albedo.saturation);
			writer.Write(value.albedo.value);
			writer.Write(value.albedo.alpha);
			writer.Write(value.albedo.texture);
			writer.Write(value.scale);
			writer.Write(value.size);
			writer.Write(value.translate);
			writer.Write(value.rotate);
			writer.Write(value.torque);
			writer.Write(value.force);
			writer.Write(value.radius);
			writer.Write(value.tempo);
		}

		public static Voice _ReadVoice_None(NetworkReader reader) {
			// Starts from default(Voice), so any field not read below stays zero.
			Voice value = default(Voice);
			value.note = reader.ReadInt32();
			value.track = reader.ReadInt32();
			value.form = reader.ReadInt32();
			value.retain = reader.ReadBoolean();
			value.level = reader.ReadSingle();
			value.envelope1.attack = reader.ReadSingle();
			value.envelope1.decay = reader.ReadSingle();
			value.envelope1.sustain = reader.ReadSingle();
			value.envelope1.release = reader.ReadSingle();
			value.envelope1.velocitySensitivity = reader.ReadSingle();
			value.modulator1.level = reader.ReadSingle();
			value.modulator1.frequency = reader.ReadSingle();
			value.modulator1.shape = reader.ReadSingle();
			value.modulator1.width = reader.ReadSingle();
			// parameter is the one int inside Modulator, read between its floats and emit's hue
			// exactly where the writer put it.
			value.modulator1.parameter = reader.ReadInt32();
			value.emit.hue = reader.ReadSingle();
			value.emit.saturation = reader.ReadSingle();
			value.emit.value = reader.ReadSingle();
			value.emit.alpha = reader.ReadSingle();
			value.emit.texture = reader.ReadInt32();
			value.albedo.hue = reader.ReadSingle();
			value.albedo.saturation = reader.ReadSingle();
			value.albedo.value = reader.ReadSingle();
			value.albedo.alpha = reader.ReadSingle();
			value.albedo.texture = reader.ReadInt32();
			value.scale = reader.ReadVector3();
			value.size = reader.ReadVector3();
			value.translate = reader.ReadVector3();
			value.rotate = reader.ReadVector3();
			value.torque = reader.ReadVector3();
			value.force = reader.ReadVector3();
			value.radius = reader.ReadVector3();
			value.tempo = reader.ReadSingle();
			return value;
		}
	}
}
