// Stand-in for Google VR's GvrPointerGraphicRaycaster and GvrPermissionsRequester (the device's permission dialog over an in-memory store).
using System;
using System.Collections.Generic;

public class GvrPointerGraphicRaycaster : UnityEngine.Behaviour {
}

public class GvrPermissionsRequester {
	public class PermissionStatus {
		public string Name;
		public bool Granted;
		public PermissionStatus(string name, bool granted) { Name = name; Granted = granted; }
	}

	// The device's store of granted permissions; only a test sets it.
	public static HashSet<string> granted = new HashSet<string>();
	public static GvrPermissionsRequester Instance { get; } = new GvrPermissionsRequester();

	public bool IsPermissionGranted(string name) { return granted.Contains(name); }
	public bool ShouldShowRational(string name) { return false; }

	// Reports each permission's current state at once; grants nothing.
	public void RequestPermissions(string[] names, Action<PermissionStatus[]> callback) {
		callback(Array.ConvertAll(names, n => new PermissionStatus(n, granted.Contains(n))));
	}
}
