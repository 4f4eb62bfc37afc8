using UnityEngine;
using UnityEngine.UI;

// A menu slider that sets its parameter on the host.
public class VisionSlider : MonoBehaviour {
	public string parameter;

	void Awake() {
		GetComponent<Slider>().onValueChanged.AddListener(Slide);
	}

	void Slide(float value) {
		if (Synthesizer.singleton != null && Synthesizer.singleton.realPlayer != null)
			Synthesizer.singleton.realPlayer.CallCmdParameter(0, parameter, value);
	}
}
