/*
 * A component whose nested Proxy class has no members.
 */
using UnityEngine;

public class VisionGrid : MonoBehaviour {
	public class Proxy {
	}
}
