/*
 * Checks that the game opens on the Hosts buttons, ignores Lua until Host spawns a local player,
 * and afterwards spawns a form on track 1.
 */
using System.Linq;
using Xunit;

public class StartTests : World {
	[Fact]
	public void OpensOnHostsAndHostRunsScripts() {
		Assert.Contains("buttons: ", Game.Print());
		Assert.EndsWith("Scan | Host\n", Game.Print());
		Run("form{}");
		Assert.Empty(Stars<StarForm>());
		Host();
		Assert.True(Synth.realPlayer != null && Synth.realPlayer.isLocalPlayer);
		Run("form{}");
		Assert.Single(Stars<StarForm>());
		Assert.Contains("StarForm.0 track 1", Game.Print());
	}
}
