/*
 * Loads an asset bundle from the streaming assets path into SyncManager's list, skipping one whose
 * name is already there, then waits a frame and has Menu load; RestorePurchases only logs what the
 * store returns.
 */
using System.Collections;
using UnityEngine;

// Loads the asset bundles and asks the store what is paid.
public class Purchaser : MonoBehaviour {
	public IEnumerator LoadAssets() {
		AssetBundle bundle = AssetBundle.LoadFromFile(Application.streamingAssetsPath);
		if (bundle != null && !SyncManager.single.assets.Exists(b => b.name == bundle.name)) {
			SyncManager.single.assets.Add(bundle);
			Debug.Log("Purchaser.LoadAssets loaded " + bundle.name);
		}
		yield return null;
		Menu.single.Load();
	}

	public void RestorePurchases() {
		string[] paid = AppStore.RestorePurchases();
		Debug.Log("Purchaser.RestorePurchases " + (paid.Length == 0 ? "nothing: unpaid" : string.Join(" ", paid)));
	}

	void Start() {
		StartCoroutine(LoadAssets());
	}
}
