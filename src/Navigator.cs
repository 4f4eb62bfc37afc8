/*
 * Hosts a MoonSharp Lua interpreter on a Unity component and gives scripts a vocabulary of globals
 * for moving a current track, spawning networked objects and driving the scene. Start builds the
 * sandboxed Script, registers proxy types and binds engine objects, indexers and C# delegates as
 * globals. Do routes a script: text containing "function client()" runs locally through DoClient,
 * and anything else goes to the real player's CallCmdTarget and CallCmdDo. DoServer stores the
 * caller's track, note and velocity before running the text, and most bound functions then act on
 * Synthesizer.singleton.tracks[doTrack - 1]. Awake keeps one instance in the static field single.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;
using MoonSharp.Interpreter;

public partial class Navigator :MonoBehaviour {

    // to host a script in the server or a client

    public static Navigator single;
    /// <summary>
    /// Gates trace: when false, trace returns at once, so nothing is logged and no point is added
    /// to the tracer line.
    /// </summary>
    public bool tracing;
    public float launchForce;
    public Guide guide;
    /// <summary>
    /// Handed to scripts as the global "time" in Start.
    /// </summary>
    public StarTime time;
    /// <summary>
    /// Prefab templates cloned by the spawn functions; starSeed and starForm go through Spawn, and
    /// the others are instantiated directly at this navigator's pose.
    /// </summary>
    public StarLight starLight;
    public StarDust starDust;
    public StarSeed starSeed;
    public StarLine starLine;
    public StarForm starForm;
    public StarString starString;
    public StarText starText;
    public StarImage starImage;
    public VisionServer visionServer;
    public VisionProduct visionProduct;
    /// <summary>
    /// Single saved pose shared by Push and Pop; Push creates the "Push" GameObject on first use,
    /// so Pop needs a Push before it.
    /// </summary>
    public Transform push;
    /// <summary>
    /// Set by DoServer to the player whose script is running; Target only includes it in its trace
    /// text.
    /// </summary>
    public NetworkIdentity targetPlayer;
    public LineRenderer tracer;
    /// <summary>
    /// Every point plotted by trace, kept so the whole path can be handed to tracer again each time
    /// one is added.
    /// </summary>
    public List<Vector3> tracerPositions;

    /// <summary>
    /// One interpreter shared by DoClient and DoServer, so globals set by one chunk stay visible to
    /// later chunks, apart from the "client" and "server" entries those methods remove.
    /// </summary>
    Script script;

    /// <summary>
    /// The three indexers are exposed to scripts as the globals "player", "track" and "bank" in
    /// Start.
    /// </summary>
    VisionPlayerIndexer playerIndexer;
    VisionTrackIndexer trackIndexer;
    VisionBankIndexer bankIndexer;

    /// <summary>
    /// Script context set by DoServer; doTrack is 1-based and every track lookup subtracts one, so
    /// track 1 is tracks[0].
    /// </summary>
    public int doNote;
    public float doVelocity;
    public int doTrack;
    /// <summary>
    /// Kept between 1 and banks by BankDown and BankUp.
    /// </summary>
    public int doBank;

    /// <summary>
    /// Counter appended to names of objects made by Spawn; it is shared by seeds and forms, so a
    /// seed then a form get suffixes ".0" and ".1".
    /// </summary>
    int serial;
    const int banks = 8;

    /// <summary>
    /// Sets the starting context so scripts run before any DoServer call act on track 1, bank 1,
    /// note 36 at velocity 127.
    /// </summary>
    public Navigator() {
        tracerPositions = new List<Vector3>();
        playerIndexer = new VisionPlayerIndexer();
        trackIndexer = new VisionTrackIndexer();
        bankIndexer = new VisionBankIndexer();
        doNote = 36; // C3
        doVelocity = 127f;
        doTrack = 1;
        doBank = 1;
    }

    /// <summary>
    /// Without plot the text is logged with a "&gt; " prefix; with plot the current position is
    /// logged, appended to tracerPositions and the full list is re-sent, so after three plotted
    /// calls positionCount is 3.
    /// </summary>
    void trace(string s, bool plot = false) {
        if ( ! tracing) {
            return;
        }
        if (! plot) {
            Debug.Log("> "+ s);
            return;
        }
        Debug.Log(s +" to "+ transform.position);
        tracerPositions.Add(transform.position);
        tracer.positionCount = tracerPositions.Count;
        tracer.SetPositions(tracerPositions.ToArray());
    }

    /// <summary>
    /// Rotation helpers such as this one fetch the current track and pass the angle to a new
    /// StarTrack.Proxy; this navigator's own transform is not turned. The track is returned so the
    /// script receives it.
    /// </summary>
    StarTrack Left(float degrees) {
        StarTrack t = Synthesizer.singleton.tracks[doTrack- 1];
        new StarTrack.Proxy(t).Left(degrees);
        return t;
    }

    StarTrack Right(float degrees) {
        StarTrack t = Synthesizer.singleton.tracks[doTrack- 1];
        new StarTrack.Proxy(t).Right(degrees);
        return t;
    }

    StarTrack Up(float degrees) {
        StarTrack t = Synthesizer.singleton.tracks[doTrack- 1];
        new StarTrack.Proxy(t).Up(degrees);
        return t;
    }

    StarTrack Down(float degrees) {
        StarTrack t = Synthesizer.singleton.tracks[doTrack- 1];
        new StarTrack.Proxy(t).Down(degrees);
        return t;
    }

    StarTrack Roll(float degrees) {
        StarTrack t = Synthesizer.singleton.tracks[doTrack- 1];
        new StarTrack.Proxy(t).Roll(degrees);
        return t;
    }

    StarTrack Unroll(float degrees) {
        StarTrack t = Synthesizer.singleton.tracks[doTrack- 1];
        new StarTrack.Proxy(t).Unroll(degrees);
        return t;
    }

    /// <summary>
    /// Moves this navigator's transform along its own forward axis in world space, then passes the
    /// same distance to the track's proxy; the two move independently.
    /// </summary>
    StarTrack Forward(float distance) {
        transform.position += transform.forward * distance;
        StarTrack t = Synthesizer.singleton.tracks[doTrack- 1];
        new StarTrack.Proxy(t).Forward(distance);
        return t;
    }

    StarTrack Backward(float distance) {
        // Negating forward moves back, e.g. forward (0,0,1) and distance 2 shifts the position by
        // (0,0,-2).
        transform.position += - transform.forward * distance;
        StarTrack t = Synthesizer.singleton.tracks[doTrack- 1];
        new StarTrack.Proxy(t).Backward(distance);
        return t;
    }

    StarTrack Upward(float distance) {
        // Translate with no Space argument uses local space, so Vector3.up moves along this
        // transform's own up axis before the track is moved through its proxy.
        transform.Translate(Vector3.up * distance);
        StarTrack t = Synthesizer.singleton.tracks[doTrack - 1];
        new StarTrack.Proxy(t).Upward(distance);
        return t;
    }

    StarTrack Downward(float distance) {
        // Same as Upward with the opposite local direction.
        transform.Translate(Vector3.down * distance);
        StarTrack t = Synthesizer.singleton.tracks[doTrack - 1];
        new StarTrack.Proxy(t).Downward(distance);
        return t;
    }

    StarTrack Leftward(float distance) {
        // Local-space sideways move of this transform, then the same distance through the track's
        // proxy.
        transform.Translate(Vector3.left * distance);
        StarTrack t = Synthesizer.singleton.tracks[doTrack - 1];
        new StarTrack.Proxy(t).Leftward(distance);
        return t;
    }

    StarTrack Rightward(float distance) {
        transform.Translate(Vector3.right * distance);
        StarTrack t = Synthesizer.singleton.tracks[doTrack - 1];
        new StarTrack.Proxy(t).Rightward(distance);
        return t;
    }

    /// <summary>
    /// Puts the current track at the world origin with no rotation; this navigator's transform is
    /// left where it is.
    /// </summary>
    public StarTrack Home() {
        StarTrack t = Synthesizer.singleton.tracks[doTrack - 1];
        t.transform.position = Vector3.zero;
        t.transform.rotation = Quaternion.identity;
        return t;
    }

    /// <summary>
    /// Restores the track's pose from its markPosition and markRotation, the latter read as Euler
    /// angles; the mark argument appears only in the trace, which prints this navigator's own pose.
    /// </summary>
    public int Mark(int mark =1) {
        StarTrack t = Synthesizer.singleton.tracks[doTrack - 1];
        t.transform.position = t.markPosition;
        t.transform.rotation = Quaternion.Euler(t.markRotation);
        trace("mark is "+ mark +" "+ transform.position +" "+ transform.rotation.eulerAngles);
        return 0;
    }

    /// <summary>
    /// Places the navigator one unit ahead of the main camera with the camera's rotation, e.g.
    /// camera at (0,1,0) facing +z gives (0,1,1).
    /// </summary>
    public int Target() {
        transform.position = Camera.main.transform.position + Camera.main.transform.forward;
        transform.rotation = Camera.main.transform.rotation;
        trace("target "+ targetPlayer, true);
        return 0;
    }

    /// <summary>
    /// Copies this pose into the one push slot, so a second Push overwrites the first rather than
    /// stacking; it returns 1 while its neighbours return 0.
    /// </summary>
    int Push() {
        if (push == null) push = new GameObject("Push").transform;
        push.position = transform.position;
        push.rotation = transform.rotation;
        trace("push "+ transform);
        return 1;
    }

    /// <summary>
    /// Restores the pose saved by the most recent Push and plots it on the tracer.
    /// </summary>
    int Pop() {
        transform.position = push.position;
        transform.rotation = push.rotation;
        trace("pop "+ push, true);
        return 0;
    }

    /// <summary>
    /// Copies the real player's pose; with no real player it logs an error and leaves the navigator
    /// unmoved.
    /// </summary>
    int Jump(GameObject go) {
        if (Synthesizer.singleton.realPlayer == null) {
            Debug.LogError("Navigator.Jump missing player");
            return 0;
        }
        transform.position = Synthesizer.singleton.realPlayer.transform.position;
        transform.rotation = Synthesizer.singleton.realPlayer.transform.rotation;
        trace("jump "+ Synthesizer.singleton.realPlayer.transform, true);
        return 0;
    }

    /// <summary>
    /// Sets a world position and keeps the rotation.
    /// </summary>
    int Go(float x, float y, float z) {
        transform.position = new Vector3(x, y, z);
        return 0;
    }

    /// <summary>
    /// Turns to face a world point, using the current up vector as the up hint.
    /// </summary>
    int Face(float x, float y, float z) {
        transform.LookAt(new Vector3(x, y, z), transform.up);
        return 0;
    }

    /// <summary>
    /// Camera indices are 0-based; an index below 0 or at or beyond the list count logs an error
    /// and leaves the pose unchanged.
    /// </summary>
    int GoCamera(int camera) {
        if (camera < 0 || camera >= Synthesizer.singleton.cameras.Count) {
            Debug.LogError("Player.Go camera "+ camera +" index out of range");
            return 0;
        }
        Camera c = Synthesizer.singleton.cameras[camera];
        trace("> go to "+ c.name +" at "+ c.transform.position);
        transform.position = c.transform.position;
        transform.rotation = c.transform.rotation;
        return 0;
    }

    /// <summary>
    /// Falls back to the selected star when no object is given; with neither it returns without
    /// turning.
    /// </summary>
    int Look(GameObject at =null) {
        if (at == null) {
            if (Synthesizer.singleton.selected == null) {
                return 0;
            }
            at = Synthesizer.singleton.selected.gameObject;
        }
        trace("> look "+ at);
        transform.LookAt(at.transform);
        return 0;
    }

    /// <summary>
    /// Zeroes linear and angular velocity of the given object or else the selected star, which must
    /// carry a Rigidbody.
    /// </summary>
    int Freeze(GameObject o =null) {
        if (o == null) {
            if (Synthesizer.singleton.selected == null) {
                return 0;
            }
            o = Synthesizer.singleton.selected.gameObject;
        }
        trace("> freeze "+ o);
        o.GetComponent<Rigidbody>().velocity = Vector3.zero;
        o.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        return 0;
    }

    /// <summary>
    /// Writes the current track's position and Euler rotation to PlayerPrefs under StarPlayer's
    /// mark keys; the mark argument appears only in the trace.
    /// </summary>
    public int MarkHere(int mark =1) {
        StarTrack t = Synthesizer.singleton.tracks[doTrack - 1];
        trace("markHere "+ mark +" at "+ t.transform.position +" "+ t.transform.rotation.eulerAngles);

        Synthesizer.PlayerPrefsSetVector3(StarPlayer.PLAYER_MARK_POSITION, t.transform.position);
        Synthesizer.PlayerPrefsSetVector3(StarPlayer.PLAYER_MARK_ROTATION, t.transform.rotation.eulerAngles);
        return 0;
    }

    /// <summary>
    /// Saves the track number in PlayerPrefs and on the real player's voice; doTrack is not
    /// changed, and a real player must exist for the trace line.
    /// </summary>
    public int SetTrack(int track) {
        trace("setTrack "+ track +" for "+ Synthesizer.singleton.realPlayer.nickname);
        PlayerPrefs.SetInt(StarPlayer.PLAYER_TRACK, track);
        Synthesizer.singleton.realPlayer.voice.track = track;
        return 0;
    }

    /// <summary>
    /// Starts from the current track's pose and voice, then applies script arguments: for
    /// {position={1,2,3}, rotation={0,90,0}, size=2} the clone appears at (1,2,3) turned 90 degrees
    /// about y, and "size" is handed to voice.SetParameter.
    /// </summary>
    T Spawn<T>(T o, DynValue args) where T : Star {
        
        StarTrack t = Synthesizer.singleton.tracks[doTrack - 1];
        
        Vector3 position = t.transform.position;
        Quaternion rotation = t.transform.rotation;
        Voice voice = t.voice;

        // A call with no argument arrives as DynValue.Void and skips the table walk, keeping the
        // track pose and voice as they are.
        if (args != DynValue.Void) {
            foreach(TablePair pair in args.Table.Pairs) {
                if (pair.Key.String == "position") {
                    position = pair.Value.ToVector3();
                } else if (pair.Key.String == "rotation") {
                    rotation = Quaternion.Euler(pair.Value.ToVector3());
                } else {
                    voice.SetParameter(pair.Key.String, pair.Value);
                }
            }
        }

        // Names the clone after the prefab plus a serial, so a prefab named Seed with serial 4
        // becomes "Seed.4".
        T star = Instantiate(o, position, rotation);
        star.name = o.name +"." + serial++;
        // The voice is assigned before NetworkServer.Spawn so it is already set when the object is
        // spawned over the network.
        star.Networkvoice = voice;
        NetworkServer.Spawn(star.gameObject);
        return star;
    }

    StarSeed SpawnSeed(DynValue args) {
        return Spawn<StarSeed>(starSeed, args);
    }

    StarForm SpawnForm(DynValue args) {
        return Spawn<StarForm>(starForm, args);
    }

    /// <summary>
    /// If a light already exists on the track, that light is updated with the arguments and
    /// returned; only when none exists is a new one spawned, at this navigator's pose with the
    /// track's voice, and then the arguments are not applied.
    /// </summary>
    StarLight SpawnLight(DynValue args) {
        trace("light");
        StarLight light = PrimaryLight(args);
        if (light != null) {
            return light;
        }
        StarLight l = Instantiate(starLight, transform.position, transform.rotation);
        l.Networkvoice = Synthesizer.singleton.tracks[doTrack - 1].voice;
        NetworkServer.Spawn(l.gameObject);
        return l;
    }

    // mutate the primary light
    StarLight PrimaryLight(DynValue args) {

        // The first star returned for Classification.light is taken as the primary light and cast
        // to StarLight.
        Star[] stars = Synthesizer.singleton.AllStarsOnTrack(Classification.light);
        if (stars.Length == 0) {
            return null;
        }

        StarLight light = (StarLight) stars[0];
        // The voice is read, updated from the argument table and written back through
        // Networkvoice, so an empty call returns the light unchanged.
        if (args.IsNotVoid()) {
            Voice voice = light.voice;
            voice.SetParameters(args.Table);
            light.Networkvoice = voice;
        }
        return light;
    }

    /// <summary>
    /// Applies the argument table to every player star on the track, then returns the real player
    /// in all cases, even when no arguments were given.
    /// </summary>
    StarPlayer PrimaryCamera(DynValue args) {
        if (args.IsNotVoid()) {
            foreach (Star star in Synthesizer.singleton.AllStarsOnTrack(Classification.player)) {
                Voice voice = star.voice;
                voice.SetParameters(args.Table);
                star.Networkvoice = voice;
            }
        }
        return Synthesizer.singleton.realPlayer;
    }

    /// <summary>
    /// Unlike Spawn, this and the following spawners use this navigator's pose rather than the
    /// track's, while still taking the track's voice.
    /// </summary>
    StarLine SpawnLine() {
        trace("line");
        StarLine l = Instantiate(starLine, transform.position, transform.rotation);
        l.Networkvoice = Synthesizer.singleton.tracks[doTrack - 1].voice;
        NetworkServer.Spawn(l.gameObject);
        return l;
    }

    StarString SpawnString() {
        trace("string");
        StarString l = Instantiate(starString, transform.position, transform.rotation);
        l.Networkvoice = Synthesizer.singleton.tracks[doTrack - 1].voice;
        NetworkServer.Spawn(l.gameObject);
        return l;
    }

    StarDust SpawnDust() {
        trace("dust");
        StarDust d = Instantiate(starDust, transform.position, transform.rotation);
        d.Networkvoice = Synthesizer.singleton.tracks[doTrack - 1].voice;
        NetworkServer.Spawn(d.gameObject);
        return d;
    }

    /// <summary>
    /// The text is set before NetworkServer.Spawn so the object carries it when spawned.
    /// </summary>
    StarText SpawnText(string text) {
        trace("text "+ text);
        StarText t = Instantiate(starText, transform.position, transform.rotation);
        t.Networkvoice = Synthesizer.singleton.tracks[doTrack - 1].voice;
        t.SetText(text);
        NetworkServer.Spawn(t.gameObject);
        return t;
    }

    /// <summary>
    /// The image name is stored through Networkresource before spawning.
    /// </summary>
    StarImage SpawnImage(string image) {
        trace("image "+ image);
        StarImage i = Instantiate(starImage, transform.position, transform.rotation);
        i.Networkvoice = Synthesizer.singleton.tracks[doTrack - 1].voice;
        i.Networkresource = image;
        NetworkServer.Spawn(i.gameObject);
        return i;
    }

    /// <summary>
    /// Instantiates a product at this navigator's pose, sets its id and spawns it over the network,
    /// with no track voice.
    /// </summary>
    VisionProduct SpawnProduct(string id) {
        trace("product "+ id);
        VisionProduct p = Instantiate(visionProduct, transform.position, transform.rotation);
        p.SetProduct(id);
        NetworkServer.Spawn(p.gameObject);
        return p;
    }

    /// <summary>
    /// Instantiates the server prefab at its own stored pose and does not network-spawn it.
    /// </summary>
    VisionServer SpawnServer() {
        trace("server");
        return Instantiate(visionServer);
    }

    /// <summary>
    /// The offer is parented to the real player and only instantiated locally, then destroyed after
    /// time seconds, e.g. time 5 removes it five seconds later.
    /// </summary>
    int Offer(string product, float time) {
        trace("offer "+ product +" for "+ time);
        VisionProduct p = Instantiate(visionProduct, transform.position, transform.rotation, Synthesizer.singleton.realPlayer.transform);
        p.name = "Offer " + product;
        p.SetProduct(product);
        Destroy(p.gameObject, time);
        return 0;
    }

    /// <summary>
    /// Asks the first Purchaser found in the scene to restore purchases.
    /// </summary>
    int Restore() {
        trace("restore");
        FindObjectOfType<Purchaser>().RestorePurchases();
        return 0;
    }

    /// <summary>
    /// Clears everything and returns to track 1; doNote, doVelocity and doBank keep their values.
    /// </summary>
    int Reset() {
        trace("reset");
        Clear();
        doTrack = 1;
        return 0;
    }

    int Clear() {
        trace("clearAll");
        Synthesizer.singleton.ClearAll();
        return 0;
    }

    /// <summary>
    /// Clears only the current track, passing the 1-based doTrack through unchanged.
    /// </summary>
    int ClearTrack() {
        trace("clear track "+ doTrack);
        Synthesizer.singleton.ClearTrack(doTrack);
        return 0;
    }

    /// <summary>
    /// Guides are dropped in two places: entries for this track are removed from the Synthesizer
    /// list, then each Guide object in the scene on the same track is destroyed.
    /// </summary>
    int ClearGuides() {
        trace("clearGuides on track "+ doTrack);
        Synthesizer.singleton.guides.RemoveAll(g => g.track == doTrack);
        foreach(Guide g in FindObjectsOfType<Guide>()) {
            if (g.track == doTrack) {
                Destroy(g.gameObject);
            }
        }
        return 0;
    }

    int Previous() {
        trace("previous");
        Synthesizer.singleton.Previous();
        return 0;
    }

    int Next() {
        trace("next");
        Synthesizer.singleton.Next();
        return 0;
    }

    /// <summary>
    /// Stars marked permanent are neither destroyed nor removed; Next runs in every case to move
    /// the selection on.
    /// </summary>
    int Delete() {
        trace("delete");
        Star s = Synthesizer.singleton.selected;
        if (s != null && ! s.permanent) {
            Destroy(s.gameObject);
            Synthesizer.singleton.stars.Remove(s);
        }
        Next();
        return 0;
    }

    /// <summary>
    /// Bounds a value to [min, max], e.g. Clamp(9, 1, 8) is 8 and Clamp(0, 1, 8) is 1.
    /// </summary>
    public static int Clamp(int value, int min, int max) {
        return value < min ? min : (value > max ? max : value);
    }

    /// <summary>
    /// Works through the static single instance and stops at 1, so BankDown from bank 1 stays at 1.
    /// </summary>
    int BankDown() {
        single.doBank = Clamp(single.doBank - 1, 1, banks);
        return 0;
    }

    /// <summary>
    /// Stops at banks, so BankUp from bank 8 stays at 8.
    /// </summary>
    int BankUp() {
        single.doBank = Clamp(single.doBank + 1, 1, banks);
        return 0;
    }

    /// <summary>
    /// Asks the real player to command a move of the selected star to this navigator's position;
    /// both the player and a selection must exist.
    /// </summary>
    int Move() {
        trace("move selected to " + single.transform.position);
        Synthesizer.singleton.realPlayer.CallCmdMove(Synthesizer.singleton.selected.gameObject, single.transform.position);
        return 0;
    }

    /// <summary>
    /// After cloning and spawning, the selection moves to the clone by trying StarForm, then
    /// StarSeed, then StarDust, and ends null if the clone has none of them.
    /// </summary>
    int Clone(GameObject o =null) {
        trace("clone");
        if (o == null) {
            if (Synthesizer.singleton.selected == null) {
                return 0;
            }
            o = Synthesizer.singleton.selected.gameObject;
        }
        GameObject c = Instantiate(o, transform.position, transform.rotation);
        NetworkServer.Spawn(c);

        Synthesizer.singleton.selected = c.GetComponent<StarForm>();
        if (Synthesizer.singleton.selected == null) {
            Synthesizer.singleton.selected = c.GetComponent<StarSeed>();
        }
        if (Synthesizer.singleton.selected == null) {
            Synthesizer.singleton.selected = c.GetComponent<StarDust>();
        }
        return 0;
        
    }

    /// <summary>
    /// Passes the force straight to the current track's Guide.
    /// </summary>
    public int Guide(float force = float.NaN) {
        StarTrack t = Synthesizer.singleton.tracks[doTrack - 1];
        trace("guide to "+ t.transform.position +" "+ t.transform.rotation +" force "+ force);
        t.Guide(force);
        return 0;
    }

    /// <summary>
    /// Runs SyncManager's client routine for the given host as a coroutine on this component.
    /// </summary>
    int Engage(string host) {
        trace("client "+ host);
        StartCoroutine(SyncManager.single.Client(host));
        return 0;
    }

    int LoadAssets() {
        trace("load assets");
        StartCoroutine(FindObjectOfType<Purchaser>().LoadAssets());
        return 0;
    }

    /// <summary>
    /// The old "client" global is removed first, so a chunk that defines no client function reports
    /// the error instead of calling one left by an earlier chunk.
    /// </summary>
    public void DoClient(string s) {
        trace("do client "+ s);

        script.Globals.Remove("client");
        script.DoString(s);
        DynValue c = script.Globals.Get("client");
        if (c.IsNil()) {
            Debug.LogError("Navigator.DoClient missing client function");
            return;
        }

        script.Call(c);
    }

    /// <summary>
    /// Valid tracks are 1 through the track count; with two tracks a request for track 3 logs an
    /// error and leaves the context untouched.
    /// </summary>
    public void DoServer(NetworkIdentity player, string s, int track, int note, float velocity) {
        trace("do server track "+ track +" player "+ player +" "+ s);

        if (track < 1 || track > Synthesizer.singleton.tracks.Count()) {
            Debug.LogError("Navigator.DoServer track "+ track +" index out of range");
            return;
        }

        // The context is stored before DoString so every function the script calls sees the
        // sender's track, note and velocity.
        targetPlayer = player;
        script.Globals.Remove("server");
        doTrack = track;
        doNote = note;
        doVelocity = velocity;

        script.DoString(s);
    }

    /// <summary>
    /// Scripts containing the exact text "function client()" run locally; any other script is sent
    /// to the server as the current track's pose followed by the text and context, and is dropped
    /// when there is no real player.
    /// </summary>
    public void Do(string script) {
        trace("do "+ script +" track "+ doTrack +" note "+ doNote);

        if (script.Contains("function client()")) {
            DoClient(script);
        } else if (Synthesizer.singleton.realPlayer != null) {
            Synthesizer.singleton.realPlayer.CallCmdTarget(Synthesizer.singleton.tracks[doTrack - 1].transform.position, Synthesizer.singleton.tracks[doTrack - 1].transform.rotation);
            Synthesizer.singleton.realPlayer.CallCmdDo(script, doTrack, doNote, doVelocity);
        }
    }

    /// <summary>
    /// Program and channel are taken 1-based and passed 0-based, so program 1 on the default
    /// channel 11 becomes OnProgramChange(10, 0).
    /// </summary>
    int Program(int program, int channel =11) {
        trace("program "+ program +" channel "+ channel);
        Synthesizer.singleton.realMapper.OnProgramChange(channel - 1, program - 1);
        return 0;
    }

    public int Adjust(int channel, string parameter, float value) {
        trace("adjust "+ parameter +" "+ value);
        return 0;
    }

    /// <summary>
    /// The scene load runs as a coroutine on this component, so it continues over several frames
    /// after this returns 0.
    /// </summary>
    public int LoadScene(string scene) {
        trace("load scene "+ scene);
        StartCoroutine(SyncManager.single.LoadScene(scene));
        return 0;
    }

    public int UnloadScene(string scene) {
        trace("unload scene "+ scene);
        StartCoroutine(SyncManager.single.UnloadScene(scene));
        return 0;
    }

    /// <summary>
    /// Clears the saved connection address, then stops both the host and the client.
    /// </summary>
    int Hosts() {
        PlayerPrefs.SetString("connection.address", null);
        SyncManager.single.StopHost();
        SyncManager.single.StopClient();
        return 0;
    }

    /// <summary>
    /// Builds the interpreter with MoonSharp's hard-sandbox module preset, registers this
    /// assembly's user data and pairs each engine type with its Proxy so scripts see the proxy's
    /// members.
    /// </summary>
    void Start() {
        script = new Script(CoreModules.Preset_HardSandbox);
        // Routes Lua print output to Unity's console.
        script.Options.DebugPrint = s => { print(s); };
        UserData.RegisterAssembly();

        UserData.RegisterProxyType<VisionApplication.Proxy, VisionApplication>(r => new VisionApplication.Proxy(), InteropAccessMode.Default);
        script.Globals["application"] = Synthesizer.singleton.application;

        UserData.RegisterProxyType<VisionDeck.Proxy, VisionDeck>(r => new VisionDeck.Proxy(r), InteropAccessMode.Default);
        script.Globals["deck"] = Synthesizer.singleton.deck;

        UserData.RegisterProxyType<VisionGyro.Proxy, VisionGyro>(r => new VisionGyro.Proxy(), InteropAccessMode.Default);
        UserData.RegisterProxyType<VisionEnvelope.Proxy, VisionEnvelope>(r => new VisionEnvelope.Proxy(r), InteropAccessMode.Default);
        script.Globals["gyro"] = Synthesizer.singleton.gyro;

        UserData.RegisterProxyType<VisionGrid.Proxy, VisionGrid>(r => new VisionGrid.Proxy(), InteropAccessMode.Default);
        script.Globals["grid"] = Synthesizer.singleton.grid;

        UserData.RegisterProxyType<VisionMapper.Proxy, VisionMapper>(r => new VisionMapper.Proxy(r), InteropAccessMode.Default);
        script.Globals["mapper"] = Synthesizer.singleton.mapper;

        UserData.RegisterProxyType<StarPlayer.Proxy, StarPlayer>(r => new StarPlayer.Proxy(r), InteropAccessMode.Default);
        // Player, track and bank are exposed as indexer objects rather than single instances.
        script.Globals["player"] = playerIndexer;

        UserData.RegisterProxyType<StarTrack.Proxy, StarTrack>(r => new StarTrack.Proxy(r), InteropAccessMode.Default);
        script.Globals["track"] = trackIndexer;

        UserData.RegisterProxyType<VisionBank.Proxy, VisionBank>(r => new VisionBank.Proxy(r), InteropAccessMode.Default);
        script.Globals["bank"] = bankIndexer;

        UserData.RegisterProxyType<VisionMenu.Proxy, VisionMenu>(r => new VisionMenu.Proxy(), InteropAccessMode.Default);
        script.Globals["menu"] = new VisionMenu();

        UserData.RegisterProxyType<VisionMic.Proxy, VisionMic>(r => new VisionMic.Proxy(r), InteropAccessMode.Default);
        script.Globals["mic"] = Synthesizer.singleton.mic;

        UserData.RegisterProxyType<VisionMixer.Proxy, VisionMixer>(r => new VisionMixer.Proxy(r), InteropAccessMode.Default);
        script.Globals["mixer"] = Synthesizer.singleton.mixer;

        UserData.RegisterProxyType<VisionSequencer.Proxy, VisionSequencer>(r => new VisionSequencer.Proxy(r), InteropAccessMode.Default);
        script.Globals["sequencer"] = Synthesizer.singleton.sequencer;

        UserData.RegisterProxyType<VisionConsole.Proxy, VisionConsole>(r => new VisionConsole.Proxy(r), InteropAccessMode.Default);
        script.Globals["status"] = Status.singleton.GetComponent<VisionConsole>();

        UserData.RegisterProxyType<StarTime.Proxy, StarTime>(r => new StarTime.Proxy(r), InteropAccessMode.Default);
        script.Globals["time"] = time;

        // Methods are cast to System.Func delegates so MoonSharp can expose them as callable
        // globals.
        script.Globals["camera"] = (System.Func<DynValue, StarPlayer>)PrimaryCamera;

        UserData.RegisterProxyType<StarLight.Proxy, StarLight>(r => new StarLight.Proxy(r), InteropAccessMode.Default);
        script.Globals["light"] = (System.Func<DynValue, StarLight>)SpawnLight;

        UserData.RegisterProxyType<StarForm.Proxy, StarForm>(r => new StarForm.Proxy(r), InteropAccessMode.Default);
        script.Globals["form"] = (System.Func<DynValue, StarForm>)SpawnForm;

        UserData.RegisterProxyType<StarSeed.Proxy, StarSeed>(r => new StarSeed.Proxy(r), InteropAccessMode.Default);
        script.Globals["seed"] = (System.Func<DynValue, StarSeed>)SpawnSeed;
        
        UserData.RegisterProxyType<Guide.Proxy, Guide>(r => new Guide.Proxy(r), InteropAccessMode.Default);
        script.Globals["guide"] = (System.Func<float, int>)Guide;

        UserData.RegisterProxyType<StarDust.Proxy, StarDust>(r => new StarDust.Proxy(r), InteropAccessMode.Default);
        script.Globals["dust"] = (System.Func<StarDust>)SpawnDust;

        UserData.RegisterProxyType<StarText.Proxy, StarText>(r => new StarText.Proxy(r), InteropAccessMode.Default);
        script.Globals["text"] = (System.Func<string, StarText>)SpawnText;

        script.Globals["image"] = (System.Func<string, StarImage>)SpawnImage;
        UserData.RegisterProxyType<StarImage.Proxy, StarImage>(r => new StarImage.Proxy(r), InteropAccessMode.Default);

        script.Globals["line"] = (System.Func<StarLine>)SpawnLine;
        UserData.RegisterProxyType<StarLine.Proxy, StarLine>(r => new StarLine.Proxy(r), InteropAccessMode.Default);

        script.Globals["string"] = (System.Func<StarString>)SpawnString;
        UserData.RegisterProxyType<StarString.Proxy, StarString>(r => new StarString.Proxy(r), InteropAccessMode.Default);

        script.Globals["engage"] = (System.Func<string, int>)Engage;

        script.Globals["reset"] = (System.Func<int>)Reset;
        script.Globals["clearTrack"] = (System.Func<int>)ClearTrack;
        script.Globals["clear"] = (System.Func<int>)Clear;
        script.Globals["clearGuides"] = (System.Func<int>)ClearGuides;
        script.Globals["loadAssets"] = (System.Func<int>)LoadAssets;
        script.Globals["loadScene"] = (System.Func<string, int>)LoadScene;
        script.Globals["unloadScene"] = (System.Func<string, int>)UnloadScene;
        script.Globals["hosts"] = (System.Func<int>)Hosts;

        script.Globals["program"] = (System.Func<int, int, int>)Program;

        script.Globals["backward"] = (System.Func<float, StarTrack>)Backward;
        script.Globals["forward"] = (System.Func<float, StarTrack>)Forward;
        script.Globals["downward"] = (System.Func<float, StarTrack>)Downward;
        script.Globals["upward"] = (System.Func<float, StarTrack>)Upward;
        script.Globals["leftward"] = (System.Func<float, StarTrack>)Leftward;
        script.Globals["rightward"] = (System.Func<float, StarTrack>)Rightward;

        script.Globals["left"] = (System.Func<float, StarTrack>)Left;
        script.Globals["right"] = (System.Func<float, StarTrack>)Right;
        script.Globals["down"] = (System.Func<float, StarTrack>)Down;
        script.Globals["up"] = (System.Func<float, StarTrack>)Up;
        script.Globals["unroll"] = (System.Func<float, StarTrack>)Unroll;
        script.Globals["roll"] = (System.Func<float, StarTrack>)Roll;

        script.Globals["home"] = (System.Func<StarTrack>)Home;
        script.Globals["mark"] = (System.Func<int, int>)Mark;
        script.Globals["markHere"] = (System.Func<int, int>)MarkHere;
        script.Globals["target"] = (System.Func<int>)Target;
        script.Globals["push"] = (System.Func<int>)Push;
        script.Globals["pop"] = (System.Func<int>)Pop;
        script.Globals["jump"] = (System.Func<GameObject, int>)Jump;
        script.Globals["go"] = (System.Func<float, float, float, int>)Go;
        script.Globals["face"] = (System.Func<float, float, float, int>)Face;
        script.Globals["gocamera"] = (System.Func<int, int>)GoCamera;
        script.Globals["look"] = (System.Func<GameObject, int>)Look;
        script.Globals["clone"] = (System.Func<GameObject, int>)Clone;
        script.Globals["freeze"] = (System.Func<GameObject, int>)Freeze;
        script.Globals["setTrack"] = (System.Func<int, int>)SetTrack;

        script.Globals["previous"] = (System.Func<int>)Previous;
        script.Globals["next"] = (System.Func<int>)Next;
        script.Globals["delete"] = (System.Func<int>)Delete;
        script.Globals["bankDown"] = (System.Func<int>)BankDown;
        script.Globals["bankUp"] = (System.Func<int>)BankUp;

        script.Globals["move"] = (System.Func<int>)Move;
        script.Globals["adjust"] = (System.Func<int, string, float, int>)Adjust;
        script.Globals["offer"] = (System.Func<string, float, int>)Offer;
        script.Globals["restore"] = (System.Func<int>)Restore;
    }

    /// <summary>
    /// A second instance destroys its whole GameObject, leaving the first one in single.
    /// </summary>
    private void Awake() {
        if (single != null) {
            Destroy(gameObject);
            return;
        }
        single = this;
    }
}
