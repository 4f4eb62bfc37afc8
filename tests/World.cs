using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh scene built with the example's own code, with its own user folder and Bonjour folder; logs are kept.
public abstract class World : IDisposable {
	protected readonly StringWriter log = new StringWriter();
	readonly TextWriter error = Console.Error;
	protected readonly string folder = Directory.CreateTempSubdirectory().FullName;

	protected World() {
		Application.persistentDataPath = folder;
		Bonjour.folder = Path.Combine(folder, "bonjour");
		Console.SetError(log);
		Game.Build();
		Game.Frames(3);
	}

	public void Dispose() {
		Console.SetError(error);
		Bonjour.StopPublishingService();
		Directory.Delete(folder, true);
	}

	protected static Synthesizer Synth => Synthesizer.singleton;
	protected static StarTrack Track1 => Synth.tracks[0];

	protected void Host() => Run("click Host");

	// One input line as the example hands it on, then some frames.
	protected static void Run(string line, int frames = 1) {
		Game.Input(line);
		Game.Frames(frames);
	}

	protected static T[] Stars<T>() where T : Star => Synth.stars.OfType<T>().Where(s => s != null).ToArray();

	protected static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);
}
