// Stand-in for Unity's Android Java bridge, knowing only the StarVisionPlugin class that src/ names.
using System;

namespace UnityEngine {
	public class AndroidJavaException : Exception {
		public AndroidJavaException(string message) : base(message) {}
	}

	public class AndroidJavaClass {
		internal const string Plugin = "com.dddstarvision.android.StarVisionPlugin";

		public AndroidJavaClass(string className) {
			if (className != Plugin)
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		public T GetStatic<T>(string field) {
			if (field == "instance" && typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject();
			throw new AndroidJavaException("java.lang.NoSuchFieldError: " + Plugin + "." + field);
		}
	}

	// StarVisionPlugin.instance; its answers come from GvrPermissionsRequester.granted.
	public class AndroidJavaObject {
		const string Audio = "android.permission.RECORD_AUDIO";

		internal AndroidJavaObject() {}

		public T Call<T>(string method) {
			if (method == "canRecordAudio" && typeof(T) == typeof(bool))
				return (T)(object)GvrPermissionsRequester.granted.Contains(Audio);
			throw Missing(method);
		}

		/// <summary>
		/// In this stub askRecordAudio only logs whether the permission is already granted; Unity's
		/// AndroidJavaObject.Call would invoke the Java method.
		/// </summary>
		public void Call(string method) {
			if (method != "askRecordAudio")
				throw Missing(method);
			Debug.Log("StarVisionPlugin.askRecordAudio " + Audio + ": " + (GvrPermissionsRequester.granted.Contains(Audio) ? "Granted" : "Denied"));
		}

		static Exception Missing(string method) {
			return new AndroidJavaException("java.lang.NoSuchMethodError: " + AndroidJavaClass.Plugin + "." + method);
		}
	}
}
