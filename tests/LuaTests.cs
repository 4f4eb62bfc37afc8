/*
 * Drives the navigator's Lua commands through Run and checks their effects on stars, tracks and
 * the navigator's transform. It covers spawning each star kind with its fields, moving the current
 * track by steps and marks, guides, editing and selection, banks and programs, client-only
 * scripts, and rejected track or camera indexes. Nav.doTrack picks which track the motion commands
 * move, and Near compares the resulting vectors.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LuaTests : World {
	static Navigator Nav => Navigator.single;
	static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

	[Fact]
	public void Spawns() {
		Host();
		// One script spawns every kind; line():add(1,2,3):add() records (1,2,3) and then (0,0,2),
		// the point reached after forward(2), and camera{level=0.3} sets the player's voice level.
		Run("light{level=0.5} form{position={1,2,3}, level=0.5} seed{rotation={0,90,0}} dust() text('hi') image('blank') string() camera{level=0.3} forward(2) line():add(1,2,3):add()", 2);
		Assert.Equal(Synth.starLight, Stars<StarLight>().Single());
		Assert.Equal(0.5f, Synth.starLight.voice.level);
		StarForm f = Stars<StarForm>().Single();
		Near(V(1, 2, 3), f.transform.position);
		Assert.Equal(0.5f, f.voice.level);
		Assert.Equal(1, Track1.voice.level);
		Near(V(0, 90, 0), Stars<StarSeed>().Single().transform.rotation.eulerAngles);
		Assert.Single(Stars<StarDust>());
		Assert.Single(Stars<StarString>());
		Assert.Equal("hi", Stars<StarText>().Single().text.text);
		Assert.Equal("blank", Stars<StarImage>().Single().image.sprite.name);
		Assert.Equal(new[] { V(1, 2, 3), V(0, 0, 2) }, Stars<StarLine>().Single().positions);
		Assert.Equal(0.3f, Synth.realPlayer.voice.level);
	}

	[Fact]
	public void NavigatesCurrentTrack() {
		Host();
		// doTrack 2 selects Synth.tracks[1], so the steps below move that track while Track1 stays
		// at the origin.
		Nav.doTrack = 2;
		StarTrack t = Synth.tracks[1];
		Run("right(90) forward(1) left(90) up(90) forward(1) down(90) roll(90) rightward(1) unroll(90) forward(1) upward(3) downward(1) leftward(2) backward(1)");
		Near(V(-1, 2, 0), t.transform.position);
		Near(Vector3.zero, Track1.transform.position);
		Run("right(90) markHere(1) home()");
		Near(Vector3.zero, t.transform.position);
		Run("mark(1)");
		Near(V(-1, 2, 0), t.transform.position);
		Near(V(0, 90, 0), t.transform.rotation.eulerAngles);
		Run("go(1,2,3) face(2,2,3) push()");
		Run("pop()");
		Near(V(1, 2, 3), Nav.transform.position);
		Near(Vector3.right, Nav.transform.forward);
		Run("target()");
		Near(V(0, 0, -1), Nav.transform.position);
		Run("gocamera(0)");
		Near(V(0, 0, -2), Nav.transform.position);
		Synth.realPlayer.transform.position = V(7, 0, 0);
		Run("jump()");
		Near(V(7, 0, 0), Nav.transform.position);
		Run("form{position={3,0,4}}");
		Run("previous() go(0,0,0) look()");
		// Looking from the origin toward the selected form at (3,0,4) gives the unit direction
		// (3,0,4)/5 = (0.6,0,0.8).
		Near(V(0.6f, 0, 0.8f), Nav.transform.forward);
		Run("setTrack(5)");
		Assert.Equal(5, Synth.realPlayer.voice.track);
		Assert.Equal(5, PlayerPrefs.GetInt(StarPlayer.PLAYER_TRACK));
	}

	[Fact]
	public void GuidesAndClears() {
		Host();
		Run("form{}");
		Run("forward(1) guide(5)", 5);
		Transform f = Stars<StarForm>()[0].transform;
		// forward(1) takes the navigator to (0,0,1), and after the guide the form is expected
		// halfway there, at (0,0,0.5).
		Near(V(0, 0, 0.5f), f.position);
		Run("clearGuides()");
		Vector3 p = f.position;
		Game.Frames(3);
		Near(p, f.position);
		Assert.Empty(Synth.guides);
	}

	[Fact]
	public void Edits() {
		Host();
		Run("form{} seed{track=2}", 2);
		Run("clearTrack()", 2);
		Assert.Empty(Stars<StarForm>());
		Assert.Single(Stars<StarSeed>());
		Run("adjust(1, 'level', 1) clear()", 2);
		Assert.Empty(Stars<StarSeed>());
		Assert.Contains(Synth.starLight, Synth.stars);
		Run("form{}", 2);
		StarForm f = Stars<StarForm>()[0];
		f.body.velocity = Vector3.one;
		Run("previous() freeze() go(1,2,3) move() go(0,0,4) clone()", 2);
		Assert.Equal(Vector3.zero, f.body.velocity);
		Near(V(1, 2, 3), f.transform.position);
		Assert.Equal(2, Stars<StarForm>().Length);
		Near(V(0, 0, 4), Synth.selected.transform.position);
		Run("previous() delete()", 2);
		Assert.Single(Stars<StarForm>());
		Synth.selected = null;
		Run("next() delete()", 2);
		Assert.Contains(Synth.starLight, Synth.stars);
		Run("bankDown()");
		// bankDown leaves the bank at 1, and nine bankUp calls end at 8 rather than 10, so the
		// bank is held within that range.
		Assert.Equal(1, Nav.doBank);
		Run("for i=1,9 do bankUp() end");
		Assert.Equal(8, Nav.doBank);
		Synth.realMapper.Run("forms");
		// The forms program is mapped into the next program slot, then program(slot, 3) runs it on
		// track 3, and the form it makes at height 1 carries track 3.
		Run($"program({Synth.realMapper.nextProgram}, 3)", 2);
		Assert.Equal(3, Stars<StarForm>().Single(s => s.transform.position.y == 1).voice.track);
		Run("reset()", 2);
		Assert.Equal(1, Nav.doTrack);
		Assert.Empty(Stars<StarForm>());
	}

	[Fact]
	public void ClientScripts() {
		// Nothing is hosted here: the script's client function still runs, raising the bank to 2,
		// and jump only logs because no player was spawned.
		Run("function client() bankUp() jump() end");
		Assert.Equal(2, Nav.doBank);
		Assert.Contains("Navigator.Jump missing player", log.ToString());
		Nav.DoClient("x = 1");
		Assert.Contains("missing client function", log.ToString());
	}

	[Fact]
	public void RangesChecked() {
		Host();
		// Tracks 0 and 17 fall outside the accepted range, so each call is only logged and spawns
		// nothing.
		Nav.DoServer(null, "form{}", 0, 36, 1);
		Nav.DoServer(null, "form{}", 17, 36, 1);
		Run("gocamera(1)");
		Assert.Empty(Stars<StarForm>());
		Assert.Contains("DoServer track 0 index", log.ToString());
		Assert.Contains("DoServer track 17 index", log.ToString());
		Assert.Contains("camera 1 index out of range", log.ToString());
		Near(Vector3.zero, Nav.transform.position);
	}
}
