/*
 * Checks the Hosts page and the connection address it keeps. Services published on the local
 * network show up as buttons after a Scan. Clicking one sets the sync manager's address and stores
 * it under the connection key in PlayerPrefs. Hosting clears that key, and a stored address is
 * rejoined on a timer at startup. Buttons reads the text of each child of the hosts page, joined
 * with " | ", so each assertion compares the whole visible list in order.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HostsTests : World {
	/// <summary>
	/// PlayerPrefs key for the last joined address; tests seed it to see what Host, hosts() and the
	/// startup rejoin do with it.
	/// </summary>
	const string Key = "connection.address";
	static void Publish(string n) => Bonjour.StartPublishingService(n, Hosts.OSC_TYPE, 1111);
	static string Buttons => string.Join(" | ", Hosts.singleton.page.transform.Cast<Transform>().Select(t => t.GetComponentInChildren<Text>().text));
	static string Address => SyncManager.single.networkAddress;

	[Fact]
	public void ScanListsGalaxyAndClickJoinsIt() {
		Publish("Vega");
		Assert.Equal("Scan | Host", Buttons);
		Run("click Scan", 10);
		Assert.Equal("Scan | Host | Vega", Buttons);
		Run("click Vega", 3);
		Assert.Equal("127.0.0.1", Address);
		Assert.Equal("127.0.0.1", PlayerPrefs.GetString(Key));
	}

	[Fact]
	public void ListLeavesOutOwnName() {
		Host();
		Publish("Vega");
		Assert.Contains(SyncManager.single.nickname, Bonjour.GetServiceNames());
		Run("click Scan", 10);
		Assert.Equal("Scan | Host | Vega", Buttons);
	}

	[Fact]
	public void ListStopsAt11() {
		// Thirteen services are published, but the list ends at G10 with 13 buttons in all: Scan,
		// Host and eleven galaxies, so G11 and G12 are left out.
		for (int i = 0; i < 13; i++) Publish("G" + i.ToString("00"));
		Run("click Scan", 20);
		Assert.EndsWith("| G09 | G10", Buttons);
		Assert.Equal(13, Buttons.Split(" | ").Length);
	}

	[Fact]
	public void GoneGalaxyJoinsNothing() {
		Publish("Vega");
		Run("click Scan", 10);
		Bonjour.StopPublishingService();
		Run("click Vega", 3);
		Assert.Equal("localhost", Address);
		Assert.DoesNotContain("SyncManager.Client", log.ToString());
	}

	[Fact]
	public void HostForgetsAddress() {
		PlayerPrefs.SetString(Key, "127.0.0.3");
		Host();
		Assert.Equal("", PlayerPrefs.GetString(Key));
		Assert.True(Synth.realPlayer != null);
	}

	[Fact]
	public void StartRejoinsEvery11Seconds() {
		PlayerPrefs.SetString(Key, "127.0.0.3");
		Game.Build();
		// For 545 frames nothing is joined yet; the next 15 frames bring the first join to the
		// stored address, and 550 more frames bring a second attempt.
		Game.Frames(545);
		Assert.Equal("localhost", Address);
		Game.Frames(15);
		Assert.Equal("127.0.0.3", Address);
		Game.Frames(550);
		Assert.Contains("attempt 2 to 127.0.0.3", log.ToString());
	}

	[Fact]
	public void UnloadStopsLookupAndPublishing() {
		Host();
		Run("loadScene('Stage')");
		Assert.Contains("SyncManager.LoadScene Stage", log.ToString());
		Run("unloadScene('Hosts')", 3);
		Publish("Vega");
		Assert.Empty(Bonjour.GetServiceNames());
		Bonjour.StartLookup(Hosts.OSC_TYPE, "local");
		Assert.Equal(new[] { "Vega" }, Bonjour.GetServiceNames());
	}

	[Fact]
	public void LuaHostsAndEngage() {
		Host();
		PlayerPrefs.SetString(Key, "127.0.0.3");
		Run("hosts()");
		Assert.Equal("", PlayerPrefs.GetString(Key));
		Assert.True(Synth.realPlayer == null);
		Host();
		Run("engage('127.0.0.2')", 3);
		Assert.Equal("127.0.0.2", Address);
		Assert.Equal("127.0.0.2", PlayerPrefs.GetString(Key));
		Assert.True(Synth.realPlayer == null);
	}
}
