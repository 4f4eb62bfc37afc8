using UnityEngine;
using UnityEngine.UI;

// The script editor that Menu's LOAD fills and SAVE reads.
public class Edit : MonoBehaviour {
	public static Edit single;
	public InputField input;

	void Awake() {
		single = this;
	}
}
