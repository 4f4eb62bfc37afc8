/*
 * Exercises the in-game menu on a host: the factory programs written to the user folder, loading,
 * saving and running programs through button clicks, and the Run, Load and Save modes that decide
 * what a program button does. It also covers sliders that set the current track's voice, the Hide
 * and Menu toggles, and scrolling. Buttons takes the text after "buttons: " in Game.Print, so
 * assertions read the labels in display order.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : World {
	static Menu M => Menu.single;
	static string Edited { get => Edit.single.input.text; set => Edit.single.input.text = value; }
	static string Buttons => Game.Print().Split("buttons: ")[1];

	[Fact]
	public void FactoryProgramsPagesSlidersAndToolbar() {
		Host();
		string forms = Path.Combine(M.userPath, "forms.sv");
		// A fresh host writes exactly two factory files, forms.sv and lights.sv.
		Assert.Equal(new[] { forms, Path.Combine(M.userPath, "lights.sv") }, Directory.GetFiles(M.userPath).Order());
		Assert.Contains("Lights", Buttons);
		Run("click Forms");
		Near(Vector3.up, Stars<StarForm>().Single().transform.position);
		// Save mode followed by a program click writes the editor text into that program's file,
		// which then shows as Mine after its first comment line. In Load mode, clicking Mine fills
		// the editor, and a second click runs it.
		Edited = "-- Mine\ndust()";
		Run("click Save");
		Run("click Forms");
		Assert.Equal(Edited, File.ReadAllText(forms));
		Edited = "";
		Run("click Load");
		Run("click Mine");
		Assert.Equal("-- Mine\ndust()", Edited);
		Run("click Mine");
		Assert.Single(Stars<StarDust>());
		Run("click form");
		Assert.Equal(2, Stars<StarForm>().Length);
		Run("slide Emit.Hue 0.5");
		Assert.Equal(0.5f, Track1.voice.emit.hue);
		Run("click Hide");
		Assert.Equal("Menu | Scan | Host\n", Buttons);
		Run("click Menu");
		Assert.StartsWith("Load | Save | Hide | Clear | Clear All | Menu | ", Buttons);
		Run("click Menu");
		Assert.StartsWith("Menu | ", Buttons);
		M.Show();
		Assert.StartsWith("Load | ", Buttons);
	}

	[Fact]
	public void ActionModesUnknownAndNull() {
		Host();
		Edited = "x";
		Run("click Load");
		M.Action("nothing");
		M.Action(null);
		// Unknown and null actions leave the menu in Run mode.
		Assert.Equal(Menu.RUN, M.mode);
		Run("click Save");
		Run("click form");
		Assert.Equal("x", Edited);
		Run("click Load");
		Run("click form");
		Assert.Contains("form{}", Edited);
		Assert.Empty(Stars<StarForm>());
		// The upper-case name still runs the form program, whose star appears a frame later.
		M.Action("FORM");
		Game.Frames(1);
		Assert.Single(Stars<StarForm>());
	}

	[Fact]
	public void ProgramNamedByFileAndMissingFolder() {
		Host();
		File.WriteAllText(M.userPath + "plain.sv", "form{}");
		File.WriteAllText(M.userPath + "empty.sv", "");
		M.LoadPrograms();
		Run("click plain");
		Assert.Single(Stars<StarForm>());
		// A file with no leading comment is named after its file name, and an empty file still
		// gets a button.
		Assert.Contains("| empty |", Buttons);
		Directory.Delete(M.userPath, true);
		M.LoadPrograms();
		Game.Frames(1);
		Assert.DoesNotContain("Error: Menu", log.ToString());
		Assert.Equal("Load | Save | Hide | Clear | Clear All | Menu | dust | form | Scan | Host\n", Buttons);
	}

	[Fact]
	public void TrackSelectRangesClearAndScroll() {
		Host();
		Run("slide Track 2");
		Run("form{}");
		Run("slide Rotate.Y -90");
		Run("slide Tempo 200");
		Run("slide Modulator1.Frequency 1");
		Voice v = Synth.tracks[1].voice;
		Assert.Equal((-90f, 200f, 0.3f), (v.rotate.y, v.tempo, v.modulator1.frequency));
		Run("slide Track 1");
		Run("form{}");
		Run("slide Track 2");
		Run("click Clear");
		Assert.Equal(1, Stars<StarForm>().Single().voice.track);
		Run("click Clear All");
		Run("form{}");
		Assert.Equal(2, Stars<StarForm>().Single().voice.track);
		foreach (var (pan, x) in new[] { (24, 6f), (20, 6f), (-24, 0f), (-16, -4f), (-20, -6f) }) {
			Run("slide Scroll " + pan);
			Assert.Equal(x, M.transform.localPosition.x);
		}
	}
}
