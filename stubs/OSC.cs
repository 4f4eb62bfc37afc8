// Stand-in for UnityOSC (OSCHandler, UnityOSC.OSCPacket): a small OSC 1.0 message receiver on UDP.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityOSC {
	public class OSCPacket {
		public string Address;
		public List<object> Data = new List<object>();
	}
}

public class OSCHandler {
	public static OSCHandler Instance { get; } = new OSCHandler();
	readonly Dictionary<int, UdpClient> servers = new Dictionary<int, UdpClient>();
	readonly List<UnityOSC.OSCPacket> list = new List<UnityOSC.OSCPacket>(), pending = new List<UnityOSC.OSCPacket>();

	// Received packets; the receiver thread adds to pending, the caller's thread moves them here.
	public List<UnityOSC.OSCPacket> packets {
		get {
			lock (pending) {
				list.AddRange(pending);
				pending.Clear();
			}
			return list;
		}
	}

	public void CreateServer(string name, int port) {
		lock (servers) {
			if (servers.ContainsKey(port)) {
				UnityEngine.Debug.Log("OSCHandler.CreateServer " + name + " reuses UDP port " + port);
				return;
			}
			var udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
			servers[port] = udp;
			new Thread(() => Receive(udp)) { IsBackground = true, Name = "OSC " + port }.Start();
			UnityEngine.Debug.Log("OSCHandler.CreateServer " + name + " on UDP port " + port);
		}
	}

	void Receive(UdpClient udp) {
		var from = new IPEndPoint(IPAddress.Any, 0);
		while (true) {
			byte[] b;
			try {
				b = udp.Receive(ref from);
			} catch (SocketException) {
				continue;
			} catch (ObjectDisposedException) {
				return;
			}
			var p = Parse(b);
			if (p != null)
				lock (pending) pending.Add(p);
		}
	}

	// An OSC message, or null (malformed, or not a message): ints, floats and strings become Data.
	static UnityOSC.OSCPacket Parse(byte[] b) {
		int i = 0;
		string address = Str(b, ref i), tags = Str(b, ref i);
		// Only int, float and string arguments are read here. Any other type tag, or a bundle
		// (whose address does not start with '/'), gives null and the packet is dropped, while
		// UnityOSC also unpacks bundles.
		if (address == null || !address.StartsWith("/") || tags == null || !tags.StartsWith(","))
			return null;
		var p = new UnityOSC.OSCPacket { Address = address };
		foreach (char t in tags.Substring(1)) {
			if (t == 's') {
				string s = Str(b, ref i);
				if (s == null)
					return null;
				p.Data.Add(s);
			} else if (t == 'i' || t == 'f') {
				if (i + 4 > b.Length)
					return null;
				int v = b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
				i += 4;
				p.Data.Add(t == 'i' ? (object)v : BitConverter.Int32BitsToSingle(v));
			} else
				return null;
		}
		return i == b.Length ? p : null;
	}

	// A NUL-terminated string padded to 4 bytes, or null.
	static string Str(byte[] b, ref int i) {
		int end = i < b.Length ? Array.IndexOf(b, (byte)0, i) : -1;
		if (end < 0 || (end + 4 & ~3) > b.Length)
			return null;
		string s = Encoding.UTF8.GetString(b, i, end - i);
		i = end + 4 & ~3;
		return s;
	}
}
