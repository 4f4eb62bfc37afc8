// Stand-in for Unity's UNet (UnityEngine.Networking): this machine can host (server and local client at once);
// StartClient has no transport here, so it only records the address that it would join. Writer and reader really
// write and read bytes.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine.Networking {
	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute {
		public string hook;
	}

	public struct NetworkInstanceId {
		public uint Value;
		public override string ToString() => Value.ToString();
	}

	public class NetworkIdentity : Behaviour {
		internal NetworkInstanceId id;
		internal bool localPlayer;
		public NetworkInstanceId netId => id;
		public bool isLocalPlayer => localPlayer;
	}

	public class NetworkBehaviour : MonoBehaviour {
		public uint syncVarDirtyBits;
		protected bool syncVarHookGuard;
		NetworkIdentity identity => GetComponent<NetworkIdentity>();
		public NetworkInstanceId netId => identity?.netId ?? default;
		public bool isServer => NetworkServer.active && netId.Value != 0;
		public bool isClient => NetworkServer.localClientActive && netId.Value != 0;
		public bool isLocalPlayer => identity != null && identity.isLocalPlayer;
		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit) {
			if (Equals(value, fieldValue)) return;
			syncVarDirtyBits |= dirtyBit;
			fieldValue = value;
		}
		public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
		public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
		public virtual void OnNetworkDestroy() { }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
	}

	public static class NetworkServer {
		static uint next;
		public static bool active { get; internal set; }
		public static bool localClientActive { get; internal set; }
		internal static void Reset() { active = localClientActive = false; }
		// Marks the object as spawned on this host: it gets its netId, then OnStartServer and OnStartClient.
		public static void Spawn(GameObject obj) => Spawn(obj, false);
		internal static void Spawn(GameObject obj, bool localPlayer) {
			if (!active) {
				Debug.LogError("NetworkServer.Spawn " + obj.name + ": the server is not active");
				return;
			}
			NetworkIdentity identity = obj.GetComponent<NetworkIdentity>() ?? obj.AddComponent<NetworkIdentity>();
			identity.id.Value = ++next;
			identity.localPlayer = localPlayer;
			foreach (NetworkBehaviour b in obj.GetComponentsInChildren<NetworkBehaviour>()) {
				b.OnStartServer();
				b.OnStartClient();
				if (localPlayer) b.OnStartLocalPlayer();
			}
		}
	}

	public class NetworkManager : MonoBehaviour {
		public string networkAddress = "localhost";
		public GameObject playerPrefab;
		GameObject player;
		public virtual void StartHost() {
			Debug.Log("NetworkManager.StartHost");
			NetworkServer.active = NetworkServer.localClientActive = true;
			player = Instantiate(playerPrefab);
			NetworkServer.Spawn(player, true);
		}
		public virtual void StopHost() {
			if (player != null) Destroy(player);
			NetworkServer.Reset();
		}
		public virtual void StartClient() => Debug.Log("NetworkManager.StartClient would join " + networkAddress + " (no transport here)");
		/// <summary>
		/// StopClient does nothing in this stub, while Unity's NetworkManager.StopClient shuts down
		/// the running client.
		/// </summary>
		public virtual void StopClient() { }
	}

	public class NetworkWriter {
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer;
		public NetworkWriter() { writer = new BinaryWriter(stream); }
		public void Write(int value) => writer.Write(value);
		public void Write(float value) => writer.Write(value);
		public void Write(bool value) => writer.Write(value);
		public void Write(string value) => writer.Write(value ?? "");
		public void Write(Vector3 value) { writer.Write(value.x); writer.Write(value.y); writer.Write(value.z); }
		/// <summary>
		/// The packed value uses the 7-bit length encoding of BinaryWriter rather than Unity's own
		/// packed format, so these bytes only read back through this stub's ReadPackedUInt32.
		/// </summary>
		public void WritePackedUInt32(uint value) => writer.Write7BitEncodedInt((int)value);
		public byte[] ToArray() => stream.ToArray();
	}

	public class NetworkReader {
		BinaryReader reader;
		public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }
		public int ReadInt32() => reader.ReadInt32();
		public float ReadSingle() => reader.ReadSingle();
		public bool ReadBoolean() => reader.ReadBoolean();
		public string ReadString() => reader.ReadString();
		public Vector3 ReadVector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
		public uint ReadPackedUInt32() => (uint)reader.Read7BitEncodedInt();
	}
}
