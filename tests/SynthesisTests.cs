/*
 * Tests star synthesis on a host: envelope stages after spawning, release and retain, and voice
 * sync through OnSerialize and OnDeserialize. It also covers the modulator's shapes and its
 * routing to one parameter, hue wrapping, form switching, each star kind's look, and the image
 * sprite hook with dirty bits. Copy serializes one star into a NetworkWriter and deserializes
 * those bytes into another, with all choosing the full state or only the dirty fields.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class SynthesisTests : World {
	static StarForm[] Forms(string lua) {
		Run(lua);
		return Stars<StarForm>();
	}

	static void Copy(Star a, Star b, bool all) {
		var w = new NetworkWriter();
		a.OnSerialize(w, all);
		b.OnDeserialize(new NetworkReader(w.ToArray()), all);
	}

	[Fact]
	public void SpawnedStarRisesDecaysAndGlows() {
		Host();
		var s = Forms("form{}")[0];
		// The envelope is partway up at spawn, reaches stage 1 five frames later, and settles at
		// 0.8 by frame 15, the value that drives the emission color.
		Assert.InRange(s.envelope, 0.1f, 0.9f);
		Game.Frames(5);
		Assert.Equal(1, s.stage);
		Game.Frames(10);
		Assert.Equal(0.8f, s.envelope);
		Assert.Equal(Color.HSVToRGB(1 / 16f, 1, 0.8f), s.emitColor);
		Assert.Equal(s.emitColor, s.formObject.GetComponent<Renderer>().material.properties["_EmissionColor"]);
		Assert.Equal("blank", s.emitTexture.name);
	}

	[Fact]
	public void VoiceRoundTripsBetweenStars() {
		Host();
		var f = Forms("form{note=38, retain=true, tempo=2, torque=3, ['Modulator1.Parameter']=4, ['Emit.Texture']=5} form{}");
		f[1].voice = default;
		Copy(f[0], f[1], true);
		Assert.Equal(f[0].voice, f[1].voice);
	}

	[Fact]
	public void EnvelopeReleasesToDestroyUnlessRetained() {
		Host();
		var f = Forms("form{} form{retain=true, ['Envelope1.Attack']=0}");
		Assert.Equal((1, 1f), (f[1].stage, f[1].envelope));
		Game.Frames(20);
		Array.ForEach(f, s => s.GateOff());
		Game.Frames(1);
		// After GateOff the plain form is in stage 2 and is destroyed within 50 frames, while the
		// retained one rests at envelope 0 and can be gated on again.
		Assert.True(f[0].envelope < 0.8f && f[0].stage == 2);
		Game.Frames(50);
		Assert.True(f[0] == null);
		Assert.Equal(0, f[1].envelope);
		f[1].GateOn();
		Game.Frames(1);
		Assert.Equal((1, 1f), (f[1].stage, f[1].envelope));
	}

	[Fact]
	public void ModulatorMixesShapesAndRoutesByParameter() {
		Host();
		// Forms 0 to 7 route modulator 1 to parameter p with shape 0, form 8 uses parameter 0 with
		// shape 1, and form 9 uses shape 1 with width 0.9.
		var f = Forms("for p = 0, 8 do form{['Modulator1.Level']=0.5, ['Modulator1.Frequency']=12.5, ['Modulator1.Parameter']=p % 8, ['Modulator1.Shape']=p > 7 and 1 or 0} end form{['Modulator1.Level']=0.5, ['Modulator1.Frequency']=12.5, ['Modulator1.Shape']=1, ['Modulator1.Width']=0.9}");
		for (int p = 0; p < 8; p++) {
			var s = f[p];
			var mod = new[] { s.modHue, s.modSaturation, s.modValue, s.modScale, s.modRotation, s.modSize, s.modTexture, s.modForm };
			Assert.True(mod.Select((m, i) => (m != 0) == (i == p)).All(b => b), "parameter " + p);
		}
		Assert.True(f[3].transform.localScale.x > 1);
		Assert.NotEqual(0, f[6].outEmitTexture);
		Assert.Null(f[7].formObject);
		Game.Frames(1);
		// With shape 0 the lfo starts near 0; with shape 1 it reads 0.5, then -0.5 a frame later,
		// while form 9 still reads 0.5.
		Assert.InRange(f[0].lfo, -0.01f, 0.01f);
		Assert.Equal((0.5f, 0.5f), (f[8].lfo, f[8].modHue));
		Game.Frames(1);
		Assert.Equal((-0.5f, 0.5f), (f[8].lfo, f[9].lfo));
	}

	[Fact]
	public void HueWrapsAround() {
		Host();
		// Hues 1.25 and -0.75 both wrap to 0.25.
		var f = Forms("form{['Emit.Hue']=1.25} form{['Emit.Hue']=0.25} form{['Emit.Hue']=-0.75}");
		Assert.Equal(f[1].emitColor, f[0].emitColor);
		Assert.Equal(f[1].emitColor, f[2].emitColor);
	}

	[Fact]
	public void FormSwitchesScalesAndSpins() {
		Host();
		var s = Forms("form{scale=2, torque=1}")[0];
		var cube = s.formObject;
		Assert.NotNull(cube);
		Near(Vector3.one * 2, s.transform.localScale);
		float spin = s.body.angularVelocity.magnitude;
		var v = s.voice;
		v.form = 1;
		s.Networkvoice = v;
		Game.Frames(1);
		Assert.True(s.formObject == null && cube == null && s.currentForm == 1);
		Assert.True(s.body.angularVelocity.magnitude > spin && spin > 0);
	}

	[Fact]
	public void KindsShowTheirLook() {
		Host();
		Run("light{level=0.5} dust() line() text('hi') image('blank'):scaleImage(3)");
		var l = Synth.starLight;
		Assert.Equal(l.emitColor, l.realLight.color);
		Assert.Equal(0.8f, l.realLight.intensity, 3);
		var d = Stars<StarDust>()[0].system.main;
		Assert.Equal(Stars<StarDust>()[0].emitColor, d.startColor);
		Assert.Equal(22, d.startLifetime, 3);
		Assert.Equal(1.732f, Stars<StarLine>()[0].spline.startWidth, 3);
		Assert.Equal("hi", Stars<StarText>()[0].text.text);
		Assert.Same(SyncManager.single.Load<Sprite>("blank"), Stars<StarImage>()[0].image.sprite);
		Game.Frames(5);
		Near(Vector3.one * 3, Stars<StarImage>()[0].image.transform.localScale);
	}

	[Fact]
	public void ImageHookAndDirtyBits() {
		Host();
		Run("image('x') image('x')");
		var (a, b) = (Stars<StarImage>()[0], Stars<StarImage>()[1]);
		var blank = SyncManager.single.Load<Sprite>("blank");
		// With no dirty bits, a delta serialize returns false.
		a.syncVarDirtyBits = 0;
		Assert.False(a.OnSerialize(new NetworkWriter(), false));
		a.Networkresource = "blank";
		Assert.Same(blank, a.image.sprite);
		var v = b.voice;
		v.note = 9;
		a.Networkvoice = v;
		Copy(a, b, false);
		Assert.Same(blank, b.image.sprite);
		Assert.Equal(9, b.voice.note);
		// Setting voice directly marks no dirty bit, so the delta copy keeps note 9, while the
		// resource set through Networkresource does travel and clears b's sprite.
		a.syncVarDirtyBits = 0;
		a.Networkresource = "x";
		v.note = 1;
		a.voice = v;
		Copy(a, b, false);
		Assert.Equal(9, b.voice.note);
		Assert.Null(b.image.sprite);
		// A full copy sends every field, including the unmarked note.
		Copy(a, b, true);
		Assert.Equal((1, "x"), (b.voice.note, b.resource));
		a.Networkresource = "blank";
		Copy(a, b, true);
		Assert.Same(blank, b.image.sprite);
	}
}
