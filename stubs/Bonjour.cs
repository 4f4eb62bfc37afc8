// Stand-in for the Bonjour plug-in: services published and looked up on this machine only, as files (holding the port) in a folder per type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static class Bonjour {
	// Where services are published; a setting, so a test points it at its own folder.
	public static string folder = Path.Combine(Path.GetTempPath(), "bonjour");
	static string lookup;
	static List<string> published = new List<string>();
	static HashSet<int> resolved = new HashSet<int>();

	static Bonjour() { AppDomain.CurrentDomain.ProcessExit += (s, e) => StopPublishingService(); }

	// Reversible and safe as a file or folder name ('.' escaped too).
	static string Safe(string s) { return Uri.EscapeDataString(s).Replace(".", "%2E"); }

	public static void StartLookup(string type, string domain) {
		lookup = type;
		resolved.Clear();
	}

	public static void StopLookup() {
		lookup = null;
		resolved.Clear();
	}

	public static string[] GetServiceNames() {
		string dir = lookup == null ? null : Path.Combine(folder, Safe(lookup));
		if (dir == null || !Directory.Exists(dir))
			return new string[0];
		return Directory.GetFiles(dir).Select(f => Uri.UnescapeDataString(Path.GetFileName(f))).OrderBy(n => n, StringComparer.Ordinal).ToArray();
	}

	public static void ResolveService(int i) {
		if (i >= 0 && i < GetServiceNames().Length)
			resolved.Add(i);
	}

	public static string[] GetServiceIPs(int i) {
		return resolved.Contains(i) ? new[] { "127.0.0.1" } : new string[0];
	}

	public static void StartPublishingService(string name, string type, int port) {
		string dir = Path.Combine(folder, Safe(type));
		Directory.CreateDirectory(dir);
		published.Add(Path.Combine(dir, Safe(name)));
		File.WriteAllText(published[published.Count - 1], port.ToString());
	}

	// Stops every service that this process publishes.
	public static void StopPublishingService() {
		published.ForEach(File.Delete);
		published.Clear();
	}
}
