/*
 * An empty component; Build stores it in Synthesizer's angel field.
 */
using UnityEngine;

public class Angel : MonoBehaviour {
}
