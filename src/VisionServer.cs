using UnityEngine;
using UnityEngine.UI;

// A hosts button: Scan, Host or a galaxy to join.
public class VisionServer : MonoBehaviour {
	void Awake() {
		GetComponentInChildren<Button>().onClick.AddListener(Click);
	}

	void Click() {
		string text = GetComponentInChildren<Text>().text;
		Debug.Log("VisionServer.Click " + text);
		if (text == "Scan") Hosts.singleton.Scan();
		else if (text == "Host") Hosts.singleton.Host();
		else Hosts.singleton.Connect(text);
	}
}
