/*
 * Feeds note, off, cc and program commands through Run and checks the mapper. Drum notes gate
 * forms of the same note, mapped keys and programs run scripts, and mapped knobs set Track1's
 * voice fields per bank. Sustain is read for one channel or for any channel, Reset drops the
 * mappings, and events sent before hosting change nothing.
 */
using System.Linq;
using Xunit;

public class MidiTests : World {
	[Fact]
	public void DrumNoteGatesStarsOfItsNote() {
		Host();
		Run("form{note=38} form{note=38} form{note=37}", 20);
		var f = Stars<StarForm>();
		f[1].channel = 10;
		Run("note 9 38 1");
		// Only form 0 is gated: form 1 is kept out by its channel and form 2 by its note.
		Assert.Equal((true, 0), (f[0].gate, f[0].stage));
		Assert.True(f.Skip(1).All(s => !s.gate && s.stage == 1));
		Run("off 9 38 0");
		Assert.Equal((false, 2), (f[0].gate, f[0].stage));
		Assert.Equal(1, f[1].stage);
	}

	[Fact]
	public void MappedKeyRunsItsScript() {
		Host();
		Run("mapper:Launch('form')");
		Run("note 0 1 100");
		Assert.Empty(Stars<StarForm>());
		Run("note 0 0 100");
		Assert.Single(Stars<StarForm>());
	}

	[Fact]
	public void MappedProgramRuns() {
		Host();
		Run("mapper:Run('dust')");
		Run("program 0 0");
		Assert.Single(Stars<StarDust>());
	}

	[Fact]
	public void MappedKnobsSetTrackVoice() {
		Host();
		Run("mapper:Set('Emit.Hue', 1) mapper:Set('device.1', 1) mapper:Parameter('Scale.X', 2)");
		Run("cc 0 0 0.25");
		Run("cc 0 1 0.25");
		Assert.Equal(0.25f, Track1.voice.emit.hue);
		Assert.Equal(0.5f, Track1.voice.scale.x);
		(Synth.realMapper.nextBank, Synth.realMapper.nextParameter) = (2, 0);
		Run("mapper:Parameter('Scale.Y', 3) bankUp()");
		Run("cc 0 1 0.25");
		Assert.Equal((0.5f, 0.75f), (Track1.voice.scale.x, Track1.voice.scale.y));
		var v = Track1.voice;
		// Knob 5 has no mapping, so it must leave the voice unchanged without throwing.
		Run("cc 0 5 0.75");
		Assert.DoesNotContain("NullReferenceException", log.ToString());
		Assert.Equal(v, Track1.voice);
	}

	[Fact]
	public void SustainOfAnyOrOneChannel() {
		var m = Synth.realMapper;
		// Sustain(n) reads sustain[n - 1], so channel 3 sees the pedal set at index 2 and channel
		// 2 does not, while -1 reports it from any channel.
		Assert.Equal(0, m.Sustain(-1));
		m.sustain[2] = 1;
		Assert.Equal(1, m.Sustain(-1));
		Assert.Equal(1, m.Sustain(3));
		Assert.Equal(0, m.Sustain(2));
	}

	[Fact]
	public void ResetClearsMapping() {
		Host();
		Run("mapper:Launch('form') mapper:Run('dust') mapper:Set('Emit.Hue', 1) mapper:Reset()");
		Run("note 0 0 100");
		Run("program 0 0");
		Run("cc 0 0 0.25");
		Assert.DoesNotContain(Synth.stars, s => s is StarForm || s is StarDust);
		// 1/16 is Track1's starting hue, so the cc had no effect after Reset.
		Assert.Equal(1 / 16f, Track1.voice.emit.hue);
	}

	[Fact]
	public void ForwardersDropEventsBeforeHost() {
		var m = Synth.realMapper;
		m.Set("Emit.Hue", 1);
		m.Run("dust");
		Run("note 9 0 1", 5);
		Run("off 9 0 1");
		Run("cc 0 0 0.25");
		Run("program 0 0");
		Assert.Equal(1, Synth.starLight.stage);
		Assert.Equal(1 / 16f, Track1.voice.emit.hue);
		Assert.DoesNotContain("NullReference", log.ToString());
	}
}
