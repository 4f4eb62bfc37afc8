/*
 * Discovers OSC services over Bonjour, shows them as buttons, and joins or hosts a shared session
 * through SyncManager. Start begins the lookup, stops any running host or client, and fills the
 * button page twice, two seconds apart, so that services found late still appear. Connect turns a
 * service name into an index into Bonjour's current name list and asks Bonjour to resolve it.
 * Update then polls each frame until an address arrives and starts a client coroutine on the first
 * address. If an address was saved under "connection.address", Start also runs a loop that retries
 * a client connection to it every 11 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
public class Hosts : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so other scripts can reach this instance from their Start.
    /// </summary>
    public static Hosts singleton;
    public VisionServer visionServer;
    public GridLayoutGroup page; 
    public const string OSC_SERVER = "Brabevo"; // OSC bonjour name
    public const string OSC_TYPE   = "_osc._udp."; // OSC bonjour type
    public const int    OSC_PORT   = 1111;          // common OSC port number
    const string        BONJOUR_DOMAIN = "local";   // should be required for linux/windows [http://forum.unity3d.com error 2915]
    /// <summary>
    /// Position in Bonjour's service name list that is waiting to be resolved, or -1 when nothing
    /// is pending. Connect sets it and Update sets it back to -1 once an address is known.
    /// </summary>
    int resolve = -1;

    private static Color HSVAToRGB(float h, float s, float v, float a) {
        Color c = Color.HSVToRGB(h, s, v);
        c.a = a;
        return c;
    }
    /// <summary>
    /// Coroutine that rebuilds the page of buttons from the fixed entries "Scan" and "Host" plus
    /// the discovered service names. It yields one frame after clearing and one frame after each
    /// button.
    /// </summary>
    public IEnumerator Load() {
        List<string> hosts = Bonjour.GetServiceNames().ToList();
        // Only the first 11 service names are shown. GetRange with Math.Min also handles lists
        // shorter than 11, including an empty one.
        List<string> galaxies = hosts.GetRange(0, Math.Min(hosts.Count,11));
        List<string> names = new List<string>();
        names.Add("Scan");
        names.Add("Host");
        foreach(string g in galaxies)
            names.Add(g);

// A single teal tint is shared by all buttons. The normal color is at alpha 0.6 and the highlight
// at 0.9, while the pressed and disabled colors drop saturation to 0 and show white.
float hue = 0.44f;
ColorBlock cb = ColorBlock.defaultColorBlock;
cb.normalColor = HSVAToRGB(hue,1f,1f,0.6f);
cb.highlightedColor = HSVAToRGB(hue,1f,1f,0.9f);
cb.pressedColor = HSVAToRGB(hue,0f,1f,1f);
cb.disabledColor = HSVAToRGB(hue,0f,1f,0.3f); 

        foreach (Transform c in page.transform)
            Destroy(c.gameObject);
        // Destroy only takes effect at the end of the frame, so waiting one frame keeps the old
        // buttons from sitting beside the new ones in the grid.
        yield return null;
        foreach(string n in names) {
            // Skips the entry that matches this player's own nickname, so a device that is
            // publishing does not list itself.
            if (n.Equals(SyncManager.single.nickname))
                continue;
            VisionServer g = Instantiate(visionServer, page.transform, false);
            g.GetComponentInChildren<Text>().text = n;
            g.GetComponentInChildren<Button>().colors = cb;
            yield return null;
        }
    }
    public void Connect(string host) {
        Debug.Log("Hosts.Connect " + host);
        // The index is valid only for the name list as it stands now, and it is what Update later
        // passes to GetServiceIPs.
        resolve = Array.IndexOf(Bonjour.GetServiceNames(), host);
        Debug.Log("Hosts.Connect resolve " + resolve);
        if (resolve == -1) return; // name not found
        Bonjour.ResolveService(resolve);
    }
    public void Host () {
        Debug.Log("Hosts.Host");
        PlayerPrefs.DeleteKey("connection.address");
        SyncManager.single.StopHost();
        SyncManager.single.Host();
    }
    /// <summary>
    /// Polls for the result of a pending ResolveService call. Nothing happens until Bonjour reports
    /// at least one IP.
    /// </summary>
    void Update () {
        if (resolve == -1) return; // nobody waiting for resolve
        string[] ips = Bonjour.GetServiceIPs(resolve);
        if (ips.Length < 1) return; // name still unresolved
        // Cleared before the client starts, so the connection is attempted only once per Connect.
        resolve = -1; // reset index
        StartCoroutine(SyncManager.single.Client(ips[0]));
    }
    /// <summary>
    /// Stops publishing and lookup when any scene unloads, then unsubscribes, so the handler runs
    /// at most once per Start.
    /// </summary>
    void OnSceneUnloaded(Scene scene) {
        Debug.Log("Hosts.OnSceneUnloaded scene " + scene);
        Bonjour.StopPublishingService();
        Bonjour.StopLookup();
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }
    public void Scan() {
        StartCoroutine(Load());
    }
    /// <summary>
    /// The second Load, two seconds after the first, picks up services that answered the lookup
    /// after the first pass.
    /// </summary>
    IEnumerator First() {
        yield return Load();
        yield return new WaitForSeconds(2);
        yield return Load();
    }
    /// <summary>
    /// The loop has no exit. It starts a new client attempt every 11 seconds, beginning 11 seconds
    /// after Start, for as long as this object stays active.
    /// </summary>
    IEnumerator Reconnect(string a) {
        Debug.Log("Hosts.Reconnect to " + a);
        int i = 1;
        while (true) {
            yield return new WaitForSeconds(11);
            Debug.Log("Hosts.Reconnect attempt " + i++ + " to " + a);
            StartCoroutine(SyncManager.single.Client(a));
        }
    }
    void Start() {
        Bonjour.StopLookup();
        Bonjour.StartLookup(OSC_TYPE,BONJOUR_DOMAIN); // find Brabevo OSC
        SceneManager.sceneUnloaded += OnSceneUnloaded;
        // Any host or client still running is stopped before discovery starts again.
        SyncManager.single.StopHost();
        SyncManager.single.StopClient();
        StartCoroutine(First());
        string a = PlayerPrefs.GetString("connection.address"); // reconnect to last galaxy
        if (!string.IsNullOrEmpty(a))
            StartCoroutine(Reconnect(a));
    }
    /// <summary>
    /// Without XR, only the first GvrPointerGraphicRaycaster found among the children is disabled.
    /// With XR, every GraphicRaycaster found among the children is disabled instead.
    /// </summary>
    void Awake() {
        singleton = this;
        if (!XRSettings.enabled) { // non VR 360 views require disabling GVR raycasters
            GetComponentInChildren<GvrPointerGraphicRaycaster>().enabled = false; // should always be in menu transform tree
            return;
        }
        foreach (GraphicRaycaster c in GetComponentsInChildren<GraphicRaycaster>())
            c.enabled = false;
    }
}
