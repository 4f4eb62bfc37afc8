using UnityEngine;

// Carries the VisionConsole that Lua's status reaches.
public class Status : MonoBehaviour {
	public static Status singleton;

	void Awake() {
		singleton = this;
	}
}
