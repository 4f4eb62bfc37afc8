/*
 * A component carrying an empty nested Proxy class and nothing else.
 */
using UnityEngine;

public class VisionGyro : MonoBehaviour {
	public class Proxy {
	}
}
