/*
 * listen asks for audio recording only when Synthesizer reports it cannot record yet.
 */
using UnityEngine;
using MoonSharp.Interpreter;

public class VisionDeck : MonoBehaviour {
	public class Proxy : StarProxy<VisionDeck> {
		[MoonSharpHidden]
		public Proxy(VisionDeck r) {
			real = r;
		}

		public void listen() {
			if (!Synthesizer.CanRecordAudio()) Synthesizer.AskRecordAudio();
		}
	}
}
