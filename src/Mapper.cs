/*
 * Maps MIDI-style note, program and control events and incoming OSC packets onto scripts and
 * synthesizer parameters. Menu scripts fill per-track lookup tables by calling Run, Action,
 * Launch, Set, Parameter and Send. Each call writes into tracks[nextTrack] at one of the next*
 * cursors and advances that cursor. The MIDI handlers read those tables, taking channel n as track
 * n + 1 and keeping track 0 for the controller. Update drains the shared OSC packet list each
 * frame and dispatches each packet by its address path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Mapper : MonoBehaviour {
    public const int channels = 16;
    public int nextChannel;  // Increment on a Channel Change command (176, 194)
    public int nextProgram;  // Increment on a Program Change command (214)
    public int nextControl;  // Increment on a Control Change command (203)
    public int nextParameter;  // Increment on a Control Parameter command (210)
    public int nextBank;  // Increment on a Control Parameter command (? -1)
    public int nextKey;  // Get last note value and subtract 20

    /// <summary>
    /// One lookup table per track. Every array has 128 slots, so any MIDI note, program or
    /// controller number from 0 to 127 can index it directly.
    /// </summary>
    [Serializable]
    public struct Track {
        public int index;
        public int channel;
        public string[] programs;
        public string[] actions;
        public string[] keys;
        public string[] controls;
        public string[] parameters;
        public float[] parametersScales;
        public int[] sendsTrack;
        public int[] sendsControl;
        public Track(int index, int channel) {
            this.index = index;
            this.channel = channel;
            this.programs = new string[128];
            this.controls = new string[128];
            this.parameters = new string[128];
            this.actions = new string[128];
            this.keys = new string[128];
            this.parametersScales = new float[128];
            this.sendsTrack = new int[128];
            this.sendsControl = new int[128];
        }
    }
    public int nextTrack = 1; // Send data to specified track - will be channel for tracks 1-16
    /// <summary>
    /// Structs in this array start with null arrays. Awake replaces every element with a
    /// constructed Track before any handler can index it.
    /// </summary>
    public Track[] tracks = new Track[channels+1]; // 0 for controller, 1-16 for sequencer

    /// <summary>
    /// Per-channel state with 16 entries indexed 0 to 15. Sustain reads this array using channel -
    /// 1.
    /// </summary>
    public float[] volume = new float[channels];
    public float[] sustain = new float[channels];
    public float[] modulation = new float[channels];
    public float[] pitch = new float[channels];


// API as used by designer menus

    public void Reset() {
        // The foreach yields struct copies, but the arrays inside are shared references, so
        // clearing them does clear the stored tracks. The actions, parameters and send tables and
        // all next* cursors are left as they are.
        foreach (Track track in tracks) {
            Array.Clear(track.programs, 0, track.programs.Length);
            Array.Clear(track.controls, 0, track.controls.Length);
            Array.Clear(track.keys, 0, track.keys.Length);
            Array.Clear(track.parametersScales, 0, track.parametersScales.Length);
        }
    }
    public void Run(string program) { // for use in menus
        tracks[nextTrack].programs[nextProgram++] = program;
    }
    public void Action(string action) { // for use in menus
        // Action and Launch advance the same nextKey cursor. An Action call followed by a Launch
        // call therefore fills actions[k] and then keys[k + 1].
        tracks[nextTrack].actions[nextKey++] = action;
    }
    public void Launch(string action) { // for use in menus
        tracks[nextTrack].keys[nextKey++] = action;
    }
    public void Set(string parameter, float scale) { // for use in menus without a channel select
        // Send also advances nextControl. A Set call followed by a Send call therefore uses
        // consecutive control numbers.
        tracks[nextTrack].controls[nextControl] = parameter;
        tracks[nextTrack].parametersScales[nextControl] = scale;
        nextControl++;
    }
    int bankSize = 8;
    public void Parameter(string parameter, float scale) {
        // Banks hold 8 parameters and count from 1. For example, nextBank 2 with nextParameter 3
        // gives slot 11. nextBank must be at least 1, or the index is negative. The scale is
        // stored in the same parametersScales array that Set indexes by control number.
        int cc = (nextBank - 1) * bankSize + nextParameter;
        tracks[nextTrack].parameters[cc] = parameter;
        tracks[nextTrack].parametersScales[cc] = scale;
        nextParameter++;
    }
    public void Send(int track, int control) {
        tracks[nextTrack].sendsTrack[nextControl] = track;
        tracks[nextTrack].sendsControl[nextControl] = control;
        nextControl++;
    }
    public void Label(string label) {
    }

    public void OnNoteOn(int channel, int note, float velocity) {
        // Channels 9 and up play stars directly instead of scripts. Any star on channel 0 or on
        // this exact channel whose voice note matches receives the velocity and then a gate on.
        if (channel >= 9) {
            foreach (Star star in Synthesizer.singleton.stars) {
                if (star.channel == 0 || star.channel == channel) {
                    if (star.voice.note == note) {
                        star.velocity = velocity;
                        star.GateOn();
                    }
                }
            }
            return;
        }
        try {
            // Note 52 always runs the key script of the channel's own track (channel + 1) without
            // checking for null, and it sets doTrack first.
            if (note == 52) {
                int track = channel + 1;
                Navigator.single.doTrack = track;
                Navigator.single.Do(SyncManager.single.Load<TextAsset>(tracks[track].keys[note]).text);
            } else if (channel == 0 && tracks[0].keys[note] != null) {
                Navigator.single.Do(SyncManager.single.Load<TextAsset>(tracks[0].keys[note]).text);
            } else {
                int track = channel + 1;
                if (tracks[track].keys[note] != null) {
                    Navigator.single.doTrack = track;
                    Navigator.single.Do(SyncManager.single.Load<TextAsset>(tracks[track].keys[note]).text);
                }
            }
        } catch (Exception e) {
            Debug.LogError("Mapper.OnNoteOn " + e);
        }
    }

    public void OnNoteOff(int channel, int note, float velocity) {
        // Only channels 9 and up react to note off, by closing the gate of matching stars. Lower
        // channels have no note off handling.
        if (channel >= 9) {
            foreach (Star star in Synthesizer.singleton.stars) {
                if (star.channel == 0 || star.channel == channel) {
                    if (star.voice.note == note)
                        star.GateOff();
                }
            }
            return;
        }
    }

    public void OnProgramChange(int channel, int program) {
        // The program table comes from nextTrack, not from the channel. The script is then sent to
        // track channel + 1 after the player's target is set to the Navigator's current pose.
        TextAsset code = SyncManager.single.Load<TextAsset>(tracks[nextTrack].programs[program]);
        if (code == null)
            return;
        Synthesizer.singleton.realPlayer.CallCmdTarget(Navigator.single.transform.position, Navigator.single.transform.rotation);
        Synthesizer.singleton.realPlayer.CallCmdDo(code.text, channel + 1, 0, 0f);
    }

    public void OnControlChange(int channel, int control, float value) {
        int track = channel + 1;
        string control_name = tracks[track].controls[control];
        if (control_name == null) return;
        // A control name of the form "device.N" is indirect. Its slot is (doBank - 1) * 8 + N - 1,
        // so "device.3" in bank 1 reads parameters[2] and parametersScales[2]. Any other name is
        // used as the parameter itself, with a scale of 1.
        string[] parts = control_name.Split('.');
        string parameter = string.Empty;
        float scale = 1f;
        if (parts[0] == "device") {
            int cc = (Navigator.single.doBank - 1) * bankSize + int.Parse(parts[1]) - 1;
            parameter = tracks[track].parameters[cc];
            scale = tracks[track].parametersScales[cc];
        } else {
            parameter = control_name;
        }
        // Synthesizer tracks are indexed from 0, so track - 1 is simply the incoming channel.
        Synthesizer.singleton.tracks[track - 1].SetParameter(parameter, MoonSharp.Interpreter.DynValue.NewNumber(value * scale));
    }

    public float Sustain(int channel) {
        // A negative channel asks whether any channel has sustain fully on, meaning exactly 1.
        // Otherwise channels count from 1, so only values 1 to 16 index the array.
        if (channel < 0) { // any channel
            for (int i = 0; i < channels; i++)
                if (sustain[i] == 1f)
                    return 1f;
            return 0f;
        }
        return sustain[channel - 1];
    }

// API as used by OSC messages over wireless network

    void receivedOSC(UnityOSC.OSCPacket pckt) {
        if (pckt == null)
            return;
        // An address such as "/sky/hue" splits into "", "sky" and "hue", giving the target in
        // element 1 and the parameter in element 2. Missing parts become null, which matches no
        // case.
        string[] addr = pckt.Address.Split('/');
        string target = addr.Length > 1 ? addr[1] : null;
        string parameter = addr.Length > 2 ? addr[2] : null;
        // Every OSC-driven parameter call passes 0 as the network id.
        int netID = 0;
        switch (target) {
        case "set":
            if (pckt.Data.Count > 0 && asfloat(pckt.Data[0]) != 0) // ignore 0 messages since idle value is 0
                Synthesizer.singleton.realPlayer.CallCmdParameter(netID,parameter,asfloat(pckt.Data[0]));
            break;
        case "sky":
            // Without data, the sky value defaults to 1. Parameter names other than hue,
            // saturation and value are ignored.
            float s = pckt.Data.Count > 0 ? asfloat(pckt.Data[0]) : 1f;
            switch (parameter) {
            case "hue":
                Synthesizer.singleton.realPlayer.CallCmdParameter(netID,"sky.hue",s);
                break;
            case "saturation":
                Synthesizer.singleton.realPlayer.CallCmdParameter(netID,"sky.saturation",s);
                break;
            case "value":
                Synthesizer.singleton.realPlayer.CallCmdParameter(netID,"sky.value",s);
                break;
            }
            break;
        case "move":
            // Starts from the player's current pose but writes the result to the Navigator on the
            // Synthesizer object. Amounts default to 1 when the packet has no data.
            Vector3 position = Synthesizer.singleton.realPlayer.transform.position;
            Quaternion rotation = Synthesizer.singleton.realPlayer.transform.rotation;
            float degrees = pckt.Data.Count > 0 ? asfloat(pckt.Data[0]) : 1f; // 1 or radians
            switch (parameter) {
            case "zero":
                position = Vector3.zero;
                rotation = Quaternion.identity;
                break;
            case "home":
                position = Vector3.back*2;
                rotation = Quaternion.identity;
                break;
            case "x":
                position += Vector3.right * degrees;
                break;
            case "y":
                position += Vector3.up * degrees;
                break;
            case "z":
                position += Vector3.forward * degrees;
                break;
            case "pitch":
                // Quaternion.Euler takes degrees. Multiplying on the right turns about the current
                // local axes, so a "turn" of 90 yaws a quarter turn relative to the current
                // heading.
                rotation *= Quaternion.Euler(Vector3.left * degrees);
                break;
            case "turn":
                rotation *= Quaternion.Euler(Vector3.up * degrees);
                break;
            case "roll":
                rotation *= Quaternion.Euler(Vector3.back * degrees);
                break;
            }
            Synthesizer.singleton.GetComponent<Navigator>().transform.position = position;
            Synthesizer.singleton.GetComponent<Navigator>().transform.rotation = rotation;
            break;
        case "do": // move target, commit/revert configuration, flush/preview, quit
            // Only a nonzero first argument triggers the menu action, so a button's release
            // message, which sends 0, does not run it twice.
            if (pckt.Data.Count > 0 && asfloat(pckt.Data[0]) != 0) // remote execution via OSC messaging
                Menu.single.Action(parameter); // action button may be in any of the menu pages
            break;

        // select/deselect Star of Synthesizer not Translator
        // this is particularly useful without a touch screen or cursor interface
        case "select":
            switch (parameter) {
            case "none":
                Synthesizer.singleton.selected = null;
                break;
            case "all": // has no sense in this context
                break;
            case "first":
                // Clearing the selection first makes Next start from the beginning and Previous
                // start from the end.
                Synthesizer.singleton.selected = null;
                Synthesizer.singleton.Next();
                break;
            case "last":
                Synthesizer.singleton.selected = null;
                Synthesizer.singleton.Previous();
                break;
            case "previous":
                Synthesizer.singleton.Previous();
                break;
            case "next":
                Synthesizer.singleton.Next();
                break;
            }
            break;
        }
    }

    /// <summary>
    /// Accepts float, int or numeric string arguments, and anything else reads as 0. A string that
    /// is not a number makes float.Parse throw.
    /// </summary>
    float asfloat(object o) {
        if (o is float)
            return (float)o;
        if (o is int)
            return (int)o;
        if (o is string)
            return float.Parse((string)o);
        return 0;
    }

    void Update() {
        // The "i--, i++" step leaves i at 0, so each pass takes the first packet and removes it.
        // The loop runs until the list is empty.
        for (int i = 0; i < OSCHandler.Instance.packets.Count; i--,i++) { // pops a stream of OSCPackets
            UnityOSC.OSCPacket packet = OSCHandler.Instance.packets[i]; // take and delete OSCPacket item from the packet list
            OSCHandler.Instance.packets.Remove(packet);
            receivedOSC(packet);
        }
    }

    void Awake () {
        // Creates the 128-slot arrays for the controller track 0 and for tracks 1 to 16, with each
        // track's channel equal to its index.
        for (int i = 0; i < tracks.Length; i++) 
            tracks[i] = new Track(i,i);
    }
}
