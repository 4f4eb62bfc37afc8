/*
 * Starts an OSC server on port 1111 and survives scene loads.
 */
using UnityEngine;

public class MIDIOSC : MonoBehaviour
{
	void Start ()
	{
		Debug.Log ("MIDIOSC.start");
		OSCHandler.Instance.CreateServer (SyncManager.single.nickname, 1111);
	}

	void Awake ()
	{
		// Keeps the server-owning object alive when scenes change.
		DontDestroyOnLoad (this);
	}
}
