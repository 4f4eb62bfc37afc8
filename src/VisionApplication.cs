/*
 * A component whose nested Proxy class is empty and holds nothing.
 */
using UnityEngine;

public class VisionApplication : MonoBehaviour {
	public class Proxy {
	}
}
