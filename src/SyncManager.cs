/*
 * The network manager: Host starts hosting and advertises the nickname over Bonjour, Client
 * switches to another address, and the asset methods search the loaded bundles in list order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class SyncManager : NetworkManager {
	public static SyncManager single;
	public string nickname;
	public List<AssetBundle> assets = new List<AssetBundle>(); // the first is the base bundle

	public void Host() {
		StartHost();
		Bonjour.StartPublishingService(nickname, Hosts.OSC_TYPE, Hosts.OSC_PORT);
		Debug.Log("SyncManager.Host publishes galaxy " + nickname);
	}

	/// <summary>
	/// Both roles are stopped and a frame passes before the client starts at the new address, which
	/// is then saved under connection.address.
	/// </summary>
	public IEnumerator Client(string ip) {
		Debug.Log("SyncManager.Client " + ip);
		StopHost();
		StopClient();
		yield return null;
		networkAddress = ip;
		StartClient();
		PlayerPrefs.SetString("connection.address", ip);
	}

	/// <summary>
	/// The first bundle in list order that has the name wins, so the base bundle shadows later
	/// ones.
	/// </summary>
	public T Load<T>(string name) where T : Object {
		foreach (AssetBundle bundle in assets) {
			T asset = bundle.LoadAsset<T>(name);
			if (asset != null) return asset;
		}
		return null;
	}

	/// <summary>
	/// Indexes all bundles' textures concatenated in list order, e.g. with 3 in the base and 2 in
	/// the next, index 4 is the next bundle's second; out of range gives null.
	/// </summary>
	public Texture GetTexture(int i) {
		return assets.SelectMany(b => b.LoadAllAssets<Texture>()).ElementAtOrDefault(i);
	}

	public GameObject GetForm(int i) {
		return assets.SelectMany(b => b.LoadAllAssets<GameObject>()).ElementAtOrDefault(i);
	}

	public IEnumerator LoadScene(string name) {
		Debug.Log("SyncManager.LoadScene " + name);
		yield return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
	}

	public IEnumerator UnloadScene(string name) {
		Debug.Log("SyncManager.UnloadScene " + name);
		yield return SceneManager.UnloadSceneAsync(name);
	}

	void Awake() {
		single = this;
		nickname = Synthesizer.GenerateProunouncableName();
	}
}
