/*
 * Shows a product id in the first Text under this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class VisionProduct : MonoBehaviour {
	public void SetProduct(string id) {
		GetComponentInChildren<Text>().text = id;
	}
}
