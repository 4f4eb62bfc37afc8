/*
 * Sends real OSC packets over UDP to port 1111 on the local machine, then advances frames until
 * the game reflects them. /set and /do change the track voice and run menu actions, /sky sets the
 * background color, /move moves the navigator from the player's pose, and /select steps the
 * selection. Start hosts and retries creating the OSC server until the log reports the port, and
 * Osc asserts with the whole log if the change never appears.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class OscTests : World {
	static Transform Nav => Navigator.single.transform;
	static Voice V => Track1.voice;

	static byte[] Pad(string s) {
		var b = Encoding.UTF8.GetBytes(s);
		// Rounds the length up past the last byte to a multiple of four, so at least one zero byte
		// ends the string: (5 + 4) & ~3 gives 8, and so does (4 + 4) & ~3.
		Array.Resize(ref b, b.Length + 4 & ~3);
		return b;
	}

	// An OSC message: padded address, type tags and strings, big-endian numbers.
	static byte[] M(string address, params object[] args) =>
		args.Aggregate(Pad(address).Concat(Pad("," + string.Concat(args.Select(a => a is int ? 'i' : a is float ? 'f' : 's')))),
			(m, a) => m.Concat(a is string s ? Pad(s) : BitConverter.GetBytes(a is int i ? i : BitConverter.SingleToInt32Bits((float)a)).Reverse())).ToArray();

	// Hosts; binds port 1111 if it was busy.
	void Start() {
		Host();
		for (int i = 0; i < 100 && !log.ToString().Contains("UDP port 1111"); i++)
			try { OSCHandler.Instance.CreateServer("test", 1111); } catch (SocketException) { Thread.Sleep(50); }
	}

	// Sends over UDP, then lets frames pass until done.
	void Osc(Func<bool> done, params byte[][] messages) {
		using var udp = new UdpClient();
		foreach (byte[] m in messages)
			udp.Send(m, m.Length, "127.0.0.1", 1111);
		for (int i = 0; i < 50 && !done(); i++)
			Game.Frames(1, 10);
		Assert.True(done(), log.ToString());
	}

	void Move(Vector3 p, Vector3 d, string a, params object[] v) =>
		Osc(() => (Nav.position - p).magnitude + (Nav.rotation * new Vector3(1, 2, 3) - d).magnitude < 1e-3f, M("/move/" + a, v));

	void Select(int i, params string[] a) => Osc(() => Synth.selected == (i < 0 ? null : Synth.stars[i]), a.Select(s => M("/select/" + s)).ToArray());

	[Fact]
	public void MessagesSetVoiceAndRunMenuAction() {
		Start();
		Osc(() => V.emit.hue == 0.25f && Stars<StarForm>().Length == 1, M("/set/Emit.Hue", 0.25f), M("/do/form", 1));
	}

	[Fact]
	public void SetAndDoTakeIntAndStringAndIgnoreZeroOrNone() {
		Start();
		// A non-numeric string, zero or no argument to /set/Level, and a zero or missing argument
		// to /do, leave level at 1 and spawn no form, while an int or a numeric string still
		// applies.
		Osc(() => V.tempo == 120 && V.emit.value == 0.5f, M("/set/Level", "x"), M("/set/Level", 0), M("/set/Level"), M("/do/FORM", 0f), M("/do/form"),
			M("/set/Tempo", 120), M("/set/Emit.Value", "0.5"));
		Assert.Equal(1, V.level);
		Assert.Empty(Stars<StarForm>());
	}

	[Fact]
	public void SkySetsBackgroundAsHsv() {
		Start();
		Osc(() => Camera.main.backgroundColor + "" == "RGBA(0.000, 1.000, 1.000, 1.000)",
			M("/sky/value"), M("/sky/saturation", "1"), M("/sky/hue", 0.5f));
	}

	[Fact]
	public void MoveFromPlayersPose() {
		Start();
		Synth.realPlayer.transform.position = new Vector3(1, 2, 3);
		var d = new Vector3(1, 2, 3);
		Move(new Vector3(3, 2, 3), d, "x", 2);
		Move(new Vector3(1, 3, 3), d, "y");
		Move(new Vector3(1, 2, 2), d, "z", -1f);
		Move(d, new Vector3(3, 2, -1), "turn", 90);
		Move(d, new Vector3(1, 3, -2), "pitch", 90f);
		Move(d, new Vector3(2, -1, 3), "roll", "90");
		Move(Vector3.back * 2, d, "home");
		Move(Vector3.zero, d, "zero");
	}

	[Fact]
	public void SelectSteps() {
		Start();
		Run("form{}");
		Select(1, "next", "next");
		Select(0, "first");
		Select(1, "last", "previous");
		Select(-1, "none");
	}
}
