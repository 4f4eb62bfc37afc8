/*
 * Covers several host-side features: offered products shown for a limited time, restore with
 * nothing paid, asset loading that reloads the menu once, and audio permission requests. It also
 * tests generated names, Vector3 preferences with per-axis fallbacks, wrapping selection, and
 * speed limits on star bodies. Count tallies how often a literal string appears in the log.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;

public class StoreTests : World {
	const string Audio = "android.permission.RECORD_AUDIO";
	int Count(string s) => Regex.Matches(log.ToString(), Regex.Escape(s)).Count;

	[Fact]
	public void OfferShowsProductForItsTime() {
		Host();
		Run("offer('Nova', 1)", 40);
		VisionProduct p = Synth.realPlayer.GetComponentInChildren<VisionProduct>();
		Assert.Equal("Nova", p.GetComponentInChildren<Text>().text);
		Game.Frames(15);
		Assert.True(p == null);
	}

	[Fact]
	public void RestoreAnswersUnpaid() {
		Host();
		Run("restore()");
		Assert.Contains("Purchaser.RestorePurchases nothing: unpaid", log.ToString());
	}

	[Fact]
	public void LoadAssetsOnceAndReloadsMenu() {
		Host();
		int menus = Count("Menu.LoadPrograms");
		Run("loadAssets()", 3);
		Assert.Single(SyncManager.single.assets);
		Assert.Equal(menus + 1, Count("Menu.LoadPrograms"));
	}

	[Fact]
	public void ListenAsksOnlyWhenNotGranted() {
		Host();
		try {
			Run("deck:listen()");
			// Permission is asked once with XR off and once with it on; after it is granted
			// neither mode asks again, so the Denied count stays at 2.
			Assert.Equal(1, Count("askRecordAudio " + Audio + ": Denied"));
			XRSettings.enabled = true;
			Run("deck:listen()");
			Assert.Equal(2, Count(Audio + ": Denied"));
			GvrPermissionsRequester.granted.Add(Audio);
			Run("deck:listen()");
			XRSettings.enabled = false;
			Run("deck:listen()");
			Assert.Equal(0, Count(": Granted"));
			Assert.Equal(2, Count(Audio + ": Denied"));
		} finally {
			XRSettings.enabled = false;
			GvrPermissionsRequester.granted.Remove(Audio);
		}
	}

	[Fact]
	public void NameHasSevenLettersFirstUpper() {
		for (int i = 0; i < 500; i++)
			Assert.Matches("^[A-Z][a-z]{6}$", Synthesizer.GenerateProunouncableName());
	}

	[Fact]
	public void MissingVector3KeyFallsBack() {
		Synthesizer.PlayerPrefsSetVector3("v", new Vector3(1, 2, 3));
		PlayerPrefs.DeleteKey("v.y");
		// Each axis has its own key, so deleting v.y makes only y fall back to the default's 8.
		Near(new Vector3(1, 8, 3), Synthesizer.PlayerPrefsGetVector3("v", new Vector3(7, 8, 9)));
	}

	[Fact]
	public void PreviousAndNextWrap() {
		Synth.Inventory();
		var s = Synth.stars;
		Assert.Equal(17, s.Count);
		Synth.selected = null;
		Synth.Next();
		Assert.Same(s[0], Synth.selected);
		Synth.Previous();
		Assert.Same(s[16], Synth.selected);
		Synth.Next();
		Assert.Same(s[0], Synth.selected);
		Synth.selected = s[5];
		s.RemoveAt(5);
		// The selected star is no longer in the list, so Previous wraps to the last entry, s[15].
		Synth.Previous();
		Assert.Same(s[15], Synth.selected);
	}

	[Fact]
	public void LimitPhysicsHoldsStarSpeed() {
		Host();
		Run("form{torque=1000}", 5);
		Rigidbody b = Stars<StarForm>()[0].body;
		Assert.Equal(5, b.angularVelocity.magnitude, 3);
		// Speed is capped at 10: (6,8,0), of length 10, is kept, while (12,0,-16), of length 20,
		// is halved to (6,0,-8).
		foreach (var (v, w) in new[] { (new Vector3(6, 8, 0), new Vector3(6, 8, 0)), (new Vector3(12, 0, -16), new Vector3(6, 0, -8)) }) {
			b.velocity = v;
			Game.Frames(1);
			Near(w, b.velocity);
		}
	}
}
