/*
 * Networked visual voices: each Star carries a synced Voice and, on any instance that is not a
 * dedicated server, runs an attack/decay/release envelope and a low-frequency oscillator every
 * physics step, turning them into colours, texture and form indices and a scale, and optionally
 * steering toward a guide. GateOn and GateOff switch the envelope between attack and release, and
 * a star flagged for destruction removes its object once release reaches zero. Subclasses read
 * those outputs each frame: StarForm swaps form prefabs and pushes textures and colours to
 * renderers, StarLight drives a Light, StarDust sets particle start values, and StarImage loads a
 * sprite named by a second synced field. The voice travels under dirty bit 1 and the image
 * resource under bit 2, and the nested Proxy classes wrap an instance for MoonSharp scripts.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using MoonSharp.Interpreter;

public partial class Star : NetworkBehaviour {
	[System.NonSerialized] [SyncVar] public Voice voice;
	public bool permanent;
	public int channel;
	public Guide guide;
	public float velocity;
	public bool gate;
	public bool destroy;
	public int stage;
	public float envelope;
	public float envLevel;
	public float lfoClock;
	public float lfo;
	public float modForm;
	public float modHue;
	public float modSaturation;
	public float modScale;
	public float modSize;
	public float modRadius;
	public float modRotation;
	public float modValue;
	public float modTexture;
	public float outHue;
	public Color albedoColor;
	public int outEmitTexture;
	public int outAlbedoTexture;
	public Texture emitTexture;
	public Texture albedoTexture;
	public Color emitColor;
	public int outForm;
	public Rigidbody body;
	public Vector3 face;
	public Vector3 outScale;
	public List<Vector3> positions;
	
	public Star() {
		face = Vector3.negativeInfinity;
	}
	
	/// <summary>
	/// Moves at guide.force units per second and, for a facing guide, turns at 11 times that in
	/// degrees per second. For example, force 2 with a 0.02 s step gives 0.04 units and 0.44
	/// degrees per step. Arrival means within 0.01 units, plus within 0.1 degrees when facing; the
	/// star then snaps exactly onto the guide and drops it.
	/// </summary>
	void Tour() {
		if (guide == null) return;
		bool arrive = true;
		if (guide.face && Quaternion.Angle(transform.rotation, guide.transform.rotation) > 0.1f) arrive = false;
		if ((transform.position - guide.transform.position).magnitude > 0.01f) arrive = false;
		Debug.Log("Star.Tour " + guide.name + " " + arrive + " " + guide.transform.position + " " + guide.transform.rotation);
		if (arrive) {
			Debug.Log("Star.Tour arrived at " + guide.name + " " + guide.transform.position + " " + guide.transform.rotation);
			transform.position = guide.transform.position;
			transform.rotation = guide.transform.rotation;
			guide = null;
			return;
		}
		if (guide.face) {
			face = Vector3.negativeInfinity;
			transform.rotation = Quaternion.RotateTowards(transform.rotation, guide.transform.rotation, guide.force * 11 * Time.fixedDeltaTime);
		}
		transform.position = Vector3.MoveTowards(transform.position, guide.transform.position, guide.force * Time.fixedDeltaTime);
	}
	
	/// <summary>
	/// Attack always restarts from zero, so retriggering a sounding star drops its level before it
	/// rises again.
	/// </summary>
	public void GateOn() {
		gate = true;
		stage = 0;
		envelope = 0;
	}
	
	/// <summary>
	/// Release starts from the current level; the object is removed later in FixedUpdate, once the
	/// envelope reaches zero.
	/// </summary>
	public void GateOff() {
		gate = false;
		stage = 2;
		if (!voice.retain) destroy = true;
	}
	
	public virtual void FixedUpdate() {
		// A dedicated server skips all of this, while a host, which is both server and client,
		// still runs it.
		if (!isClient && isServer) return;

		Tour();
		
		float dt = Time.fixedDeltaTime;

		// The 0.001 s floor keeps the per-step increments below finite when a time is set to zero.
		float attack = Mathf.Max(voice.envelope1.attack, 0.001f);
		float decay = Mathf.Max(voice.envelope1.decay, 0.001f);
		float release = Mathf.Max(voice.envelope1.release, 0.001f);
		switch (stage) {
		case 0:
			// Each step adds dt/attack. For example, attack 0.5 s with dt 0.02 adds 0.04, so the
			// peak of 1 is reached after 25 steps.
			envelope = Mathf.Min(1.0f, envelope + 1 / (attack / dt));
			if (envelope >= 1) stage = 1;
			break;
		case 1:
			// Stage 1 never ends on its own; the level falls by dt/decay per step and is clamped
			// at sustain, jumping straight to sustain if it was already below it.
			envelope = Mathf.Max(voice.envelope1.sustain, envelope - 1 / (decay / dt));
			break;
		case 2:
			envelope = Mathf.Max(0, envelope - 1 / (release / dt));
			if (envelope <= 0) {
				envelope = 0;
				if (destroy) Destroy(gameObject);
			}
			break;
		}
		
		// lfoClock counts cycles, so multiplying by 2π turns it into the phase in radians used by
		// both waveforms.
		lfoClock += voice.modulator1.frequency * dt;
		float sin = Mathf.Sin(lfoClock * 2 * Mathf.PI) * voice.modulator1.level;
		float wav = Sq(lfoClock * 2 * Mathf.PI, voice.modulator1.width) * voice.modulator1.level;
		// shape crossfades between the two waves: 0 gives the pure sine, 1 the pure pulse, and 0.5
		// an even mix, all already scaled by level.
		lfo = (sin * (1 - voice.modulator1.shape)) + wav * voice.modulator1.shape;
		float level = lfo;
		
		// Cleared every step so that only the target chosen below carries the oscillator; a
		// parameter outside 0–7 leaves these at zero.
		modHue = 0;
		modValue = 0;
		modSaturation = 0;
		modScale = 0;
		modSize = 0;
		modTexture = 0;
		modForm = 0;
		
		switch (voice.modulator1.parameter) {
		case 0: modHue = level; break;
		case 1: modSaturation = level; break;
		case 2: modValue = level; break;
		case 3: modScale = level; break;
		case 4: modRotation = level; break;
		case 5: modSize = level; break;
		case 6: modTexture = level; break;
		case 7: modForm = level; break;
		}
		
		// Modulation shifts the index by up to 16 either way, and the cast truncates toward zero.
		// For example, form 3 with modForm 0.3 gives 7.8, which becomes 7.
		outForm = (int)(voice.form + modForm * 16);
		outEmitTexture = (int)(voice.emit.texture + modTexture * 16);
		outAlbedoTexture = voice.albedo.texture;
		emitTexture = SyncManager.single.GetTexture(outEmitTexture);
		albedoTexture = SyncManager.single.GetTexture(outAlbedoTexture);
		albedoColor = Color.HSVToRGB(voice.albedo.hue, voice.albedo.saturation, voice.albedo.value);
		albedoColor.a = voice.albedo.alpha;
		// Velocity sensitivity scales the level down for soft notes. For example, velocity 0.5
		// with sensitivity 1 halves the envelope, while sensitivity 0 ignores velocity.
		envLevel = envelope * (1 - (1 - velocity) * voice.envelope1.velocitySensitivity);
		// Saw wraps the modulated hue back into range, and the value channel carries the envelope,
		// so emission fades with release.
		emitColor = Color.HSVToRGB(Saw(voice.emit.hue + modHue), voice.emit.saturation + modSaturation, (voice.emit.value + modValue) * envLevel);
		outScale = voice.scale + Vector3.one * (modScale * 8);
		transform.localScale = outScale;
		if (body != null) {
			// Torque is added on every physics step, so spin keeps building unless the body's drag
			// limits it.
			body.AddRelativeTorque(voice.torque);
		}
	}

	float Sq(float x, float pw) {
		// This gives +1 for the first pw of each cycle and -1 after it; pw 0.5 is a square wave.
		return (x % (2 * Mathf.PI)) > 2 * Mathf.PI * pw ? -1 : 1;
	}
	
	/// <summary>
	/// Keeps the fractional part, wrapping negatives upward. For example, 1.3 gives 0.3 and -0.25
	/// gives 0.75.
	/// </summary>
	float Saw(float x) {
		if (x >= 0) return x % 1;
		return 1 + x % 1;
	}
	
	/// <summary>
	/// Adding in Start and removing here keep Synthesizer.singleton.stars in step with live stars;
	/// StarTrack is left out of both.
	/// </summary>
	public override void OnNetworkDestroy() {
		if (this is StarTrack) return;
		Synthesizer.singleton.stars.Remove(this);
	}
	
	public virtual void Start() {
		if (this is StarTrack) return;
		Synthesizer.singleton.stars.Add(this);
	}

	// NETWORK CODE BELOW

	private void UNetVersion() {}
	
    public Voice Networkvoice {
        get {
            return voice;
        }
        [param: In]
        set {
            SetSyncVar<Voice>(value, ref voice, 1u);
        }
    }
	
	/// <summary>
	/// With forceAll the voice is written with no mask; otherwise exactly one dirty mask is
	/// written, followed by the voice only when bit 1 is set. The result reports whether anything
	/// changed.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		if (forceAll) {
			Unity.GeneratedNetworkCode._WriteVoice_None(writer, voice);
			return true;
		}
		bool flag = false;

		if ((syncVarDirtyBits & 1u) != 0u) {
			if (!flag) {
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			Unity.GeneratedNetworkCode._WriteVoice_None(writer, voice);
		}
		if (!flag) {
			writer.WritePackedUInt32(syncVarDirtyBits);
		}
		return flag;
	}
	/// <summary>
	/// Reads must follow the same order as OnSerialize: the bare voice for initial state, otherwise
	/// the mask first.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		if (initialState) {
			voice = Unity.GeneratedNetworkCode._ReadVoice_None(reader);
			return;
		}
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 1) != 0) {
			voice = Unity.GeneratedNetworkCode._ReadVoice_None(reader);
		}
	}
}

public partial class StarForm : Star {
	public int currentForm;
	public GameObject formObject;

	public StarForm() {
		currentForm = -1;
	}

	/// <summary>
	/// currentForm is set before the lookup, so a form with no prefab is not retried every frame.
	/// Materials are destroyed because reading Renderer.material creates per-renderer copies that
	/// would otherwise leak.
	/// </summary>
	public void SetForm(int form) {
		currentForm = form;
		if (formObject != null) {
			foreach (var r in formObject.GetComponentsInChildren<Renderer>()) Destroy(r.material);
			Destroy(formObject);
		}
		formObject = null;
		var go = SyncManager.single.GetForm(form);
		if (go == null) return;
		formObject = Instantiate(go, transform);
	}
	
	void Update() {
		if (!isClient && isServer) return;

		if (outForm != currentForm) SetForm(outForm);
		if (formObject == null) return;
		formObject.transform.localPosition = voice.translate;
		formObject.transform.localRotation = Quaternion.Euler(voice.rotate);
		// Accessing r.material here is what creates the material copies that SetForm later
		// destroys.
		foreach (var r in formObject.GetComponentsInChildren<Renderer>()) {
			r.material.SetTexture("_MainTex", albedoTexture);
			r.material.SetTexture("_EmissionMap", emitTexture);
			r.material.SetColor("_EmissionColor", emitColor);
			if (r.material.HasProperty("_Color")) r.material.SetColor("_Color", albedoColor);
		}
	}
	
	// NETWORK CODE BELOW

	private void UNetVersion() {}
	
	/// <summary>
	/// Adds no synced fields of its own, so the stream is exactly Star's.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		bool flag = false;
		
		bool flag2 = base.OnSerialize(writer, forceAll);
		return flag | flag2;
	}
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		base.OnDeserialize(reader, initialState);
	}
	
	public class Proxy : StarProxy<StarForm> {
		[MoonSharpHidden]
		public Proxy(StarForm form) {
			real = form;
		}
	}
}

public class StarImage : Star {
	/// <summary>
	/// The hook runs SetImage on clients when the value arrives.
	/// </summary>
	[SyncVar(hook="SetImage")] public string resource;
	public UnityEngine.UI.Image image;

	public StarImage() {
	}

	public void SetImage(string name) {
		image.sprite = SyncManager.single.Load<Sprite>(name);
	}
	
	// NETWORK CODE BELOW

	private void UNetVersion() {}
	
    public string Networkresource {
        get {
            return resource;
        }
        [param: In]
        set {
            var newResource = value;
            ref var syncVarRef = ref resource;
            uint dirtyBit = 2u;
            // On a host the hook is invoked directly, and the guard stops SetImage from
            // re-entering this path through the same setter.
            if (NetworkServer.localClientActive && !syncVarHookGuard) {
                syncVarHookGuard = true;
                SetImage(value);
                syncVarHookGuard = false;
            }
            SetSyncVar<string>(newResource, ref syncVarRef, dirtyBit);
        }
    }
	
	/// <summary>
	/// Star's block comes first. After it, forceAll appends the bare string; otherwise a second
	/// dirty mask follows the base's mask, and the string is written when bit 2 is set.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		bool result = base.OnSerialize(writer, forceAll);
		if (forceAll) {
			writer.Write(resource);
			return true;
		}
		var flag = false;
		if ((syncVarDirtyBits & 2u) != 0u) {
			if (!flag) {
				writer.WritePackedUInt32(syncVarDirtyBits);
				flag = true;
			}
			writer.Write(resource);
		}
		if (!flag) {
			writer.WritePackedUInt32(syncVarDirtyBits);
		}
		return flag || result;
	}
	/// <summary>
	/// Reads the base block, then this class's own mask, matching the write order in OnSerialize.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		base.OnDeserialize(reader, initialState);
		if (initialState) {
			resource = reader.ReadString();
			SetImage(resource);
			return;
		}
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 2) != 0) {
			SetImage(reader.ReadString());
		}
	}
	
	public class Proxy : StarProxy<StarImage> {
		[MoonSharpHidden]
		public Proxy(StarImage o) {
			real = o;
		}
		
		/// <summary>
		/// Scales uniformly and returns the star so that script calls can chain.
		/// </summary>
		public StarImage scaleImage(float s) {
			real.image.transform.localScale = new Vector3(s, s, s);
			return real;
		}
	}
}

public class StarLight : Star {
	public Light realLight;

	public StarLight() {
	}
	
	void Update() {
		realLight.color = emitColor;
		// Brightness follows voice.level alone, while the envelope reaches the light only through
		// the value of emitColor.
		realLight.intensity = voice.level * 1.6f;
	}
	
	// NETWORK CODE BELOW

	private void UNetVersion() {}
	
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		bool flag = false;
		
		bool flag2 = base.OnSerialize(writer, forceAll);
		return flag | flag2;
	}
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		base.OnDeserialize(reader, initialState);
	}
	
	public class Proxy : StarProxy<StarLight> {
		[MoonSharpHidden]
		public Proxy(StarLight light) {
			real = light;
		}
	}
}

public class StarDust : Star {
	public ParticleSystem system;

	public StarDust() {
	}
	
	void Update() {
		if (!isClient && isServer) return;

		var m = system.main;
		m.startColor = emitColor;
		m.startSizeX = voice.size.x;
		m.startSizeY = voice.size.y;
		m.startSizeZ = voice.size.z;
		m.startRotationX = voice.rotate.x;
		m.startRotationY = voice.rotate.y;
		m.startRotationZ = voice.rotate.z;
		// Lifetime is 22 times the release time, and speed is the average of voice.force.
		m.startLifetime = voice.envelope1.release * 22;
		m.startSpeed = Extensions.Average(voice.force);
	}

	public override void OnStartClient() {
	}

	// NETWORK CODE BELOW

	private void UNetVersion() {}
	
	public override bool OnSerialize(NetworkWriter writer, bool forceAll) {
		bool flag = false;
		
		bool flag2 = base.OnSerialize(writer, forceAll);
		return flag | flag2;
	}
	public override void OnDeserialize(NetworkReader reader, bool initialState) {
		base.OnDeserialize(reader, initialState);
	}
	
	public class Proxy : StarProxy<StarDust> {
		[MoonSharpHidden]
		public Proxy(StarDust particles) {
			real = particles;
		}
	}
}
