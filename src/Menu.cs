/*
 * Builds the in-world menu and runs, loads or saves scripts chosen from it. Load creates user
 * program buttons from files in a per-user folder and fixed groups of parameter sliders. It also
 * builds pages of script buttons from asset bundle paths of the form ".../menus/<page>/<name>",
 * which are stored in the menus dictionary. The mode field decides what the next choice does: run
 * the script through the Navigator, copy it into the editor, or, for user files only, overwrite
 * the file with the editor text. After every choice, mode goes back to RUN. If the user folder is
 * missing, Factory first fills it from the first bundle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class Menu : MonoBehaviour {
    public static Menu single;
    public string userPath;

    /// <summary>
    /// Maps a page name, taken from the asset path, to that page's scripts. Action searches it by
    /// name.
    /// </summary>
    private Dictionary<string, List<TextAsset>> menus = new Dictionary<string, List<TextAsset>>();

    public int mode; // used to select RUN, LOAD or SAVE options
    public const int RUN  = 0;
    public const int LOAD = 1; // open text from file into Edit source.
    public const int SAVE = 2; // save text from Edit source into file.

    public VisionServer visionServer;
    public VisionSlider visionSlider;
    public VisionScript visionScript;
    public GameObject visionButton;
    public GameObject userPrograms;
    public GameObject slidersA, slidersB, slidersC;
    public GameObject[] pages;
    public GameObject toolbar;

    /// <summary>
    /// The name match ignores case. Pages are searched in dictionary order and the first match
    /// wins. In SAVE mode, a bundled script is found but nothing happens to it.
    /// </summary>
    public void Action(string action) {
        if (action == null)
            return;
        action = action.ToLower(); // python code builtin function may be lower or camel case
        TextAsset find = null;
        foreach (List<TextAsset> menu in menus.Values) {
            find = menu.Find(x => x.name.ToLower().Equals(action));
            if (find == null)
                continue;
            switch (mode) {
            case RUN:
                Navigator.single.Do(find.text);
                break;
            case LOAD:
                Edit.single.input.text = find.text;
                break;
            }
            break;
        }
        mode = RUN; // back to default if user changes mode but does not make a selection
    }

private static Color HSVAToRGB(float h, float s, float v, float a) {
    Color c = Color.HSVToRGB(h, s, v);
    c.a = a;
    return c;
}
    void OnProgram(Button button) {
        // LoadPrograms stores the file's full path as the button's object name, so the button
        // itself carries the path it acts on.
        string path = button.name; // includes full path
        switch (mode) {
        case RUN:
            StreamReader reader = new StreamReader(path);
            Navigator.single.Do(reader.ReadToEnd());
            reader.Close();
            break;
        case LOAD:
            StreamReader decoder = new StreamReader(path);
            Edit.single.input.text = decoder.ReadToEnd();
            decoder.Close();
            break;
        case SAVE:
            StreamWriter encoder = new StreamWriter(path);
            encoder.Write(Edit.single.input.text);
            encoder.Close();
            // After saving, the button list is rebuilt, so a changed first-line title shows up at
            // once.
            LoadPrograms();
            break;
        }
        mode = RUN; // back to default if user changes mode but does not make a selection
    }

    public void LoadPrograms() {
        // Clears the old buttons before the folder check, so a missing folder leaves an empty
        // list.
        Debug.Log("Menu.LoadPrograms " + userPath + (Directory.Exists(userPath)?" exists":" is missing"));
        foreach (Transform t in userPrograms.transform)
            Destroy(t.gameObject);
        if (!Directory.Exists(userPath))
            return;
        float hue = 199f / 360f;
ColorBlock cb = ColorBlock.defaultColorBlock;
cb.normalColor = HSVAToRGB(hue,1f,1f,0.8f);
cb.highlightedColor = HSVAToRGB(hue,1f,1f,0.9f);
cb.pressedColor = HSVAToRGB(hue,0f,1f,1f);
cb.disabledColor = HSVAToRGB(hue,0f,1f,0.3f); 
        int i = 0;
        try {
            // Because && stops early, i only counts files that are not hidden, so at most 33 of
            // them get buttons, in the order GetFiles returns them.
            foreach (FileInfo f in new DirectoryInfo(userPath).GetFiles().Where(f => (f.Attributes & System.IO.FileAttributes.Hidden) == 0 && i++ < 33)) {
                StreamReader reader = new StreamReader(f.FullName);
                string line1 = reader.ReadLine();
                reader.Close();
                // A first line such as "-- Spin Demo" gives the label "Spin Demo". Otherwise the
                // last three characters of the file name are cut, so "spin.sv" shows as "spin".
                string name = line1 != null && line1.StartsWith("--") ? line1.TrimStart('-').Trim() : f.Name.Remove(f.Name.Length-3);

                GameObject g = Instantiate(visionButton, userPrograms.transform, false);
                g.name = f.FullName;
                g.GetComponentInChildren<Text>().text = name;
                Button b = g.GetComponent<Button>();
                b.colors = cb;
                b.onClick.RemoveAllListeners();
                // Each pass declares a new b, so every button's listener passes its own button.
                b.onClick.AddListener( () => OnProgram(b) ); // create a copy for the closure to bind to
            }
        } catch (Exception e) {
            Debug.LogError("Menu.LoadPrograms " + e);
        }
    }

    /// <summary>
    /// The button object is named after the script, and its click calls Action with that name. What
    /// the click does therefore follows the current mode.
    /// </summary>
    public void LoadPage (string name, TextAsset[] codes, GameObject page, float hue) {
        foreach (Transform c in page.transform)
            Destroy(c.gameObject);
ColorBlock cb = ColorBlock.defaultColorBlock;
cb.normalColor = HSVAToRGB(hue,1f,1f,0.8f);
cb.highlightedColor = HSVAToRGB(hue,1f,1f,0.9f);
cb.pressedColor = HSVAToRGB(hue,0f,1f,1f);
cb.disabledColor = HSVAToRGB(hue,0f,1f,0.3f); 
        for(int i = 0; i<codes.Length; i++) {
            GameObject g = Instantiate(visionButton, page.transform, false);
            g.name = codes[i].name;
            g.GetComponentInChildren<Text>().text = codes[i].name;
            Button b = g.GetComponent<Button>();
            b.colors = cb;
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(() => Action(g.name) );
        }
    }

    public void LoadSliders (string[] sliders, int track, GameObject page) {
        GameObject[] sliderInstances = new GameObject[sliders.Length];
        int j = 0;
        string parameter = null;
        foreach(string s in sliders) {
            VisionSlider g = Instantiate(visionSlider, page.transform, false);
            g.name = s;
            string display = s.Replace('.',' '); // human readable but non-ergonomic to work with
            // The first name sets the group prefix, the text before its first dot. Later names
            // that start with that prefix and a dot show only the rest. For example, "Emit.Hue"
            // shows as "Emit Hue", while "Emit.Saturation" shows as "Saturation".
            if (parameter == null) {
                    parameter = s.Split('.')[0];
            } else {
                if (s.StartsWith(parameter + ".")) {
                    display = s.Substring(parameter.Length+1);
                }
            }
            g.GetComponentInChildren<Text>().text = display;
            Slider h = g.GetComponent<Slider>();
            // Substring tests apply to a whole family, so "Translate.X" gets -4 to 4. The
            // exact-match lists that follow set a maximum only for the names listed.
            if (s.Contains("Translate")) {
                h.minValue = -4;
                h.maxValue =  4;
            }
            if (s.Contains("Rotate")) {
                h.minValue = -180;
                h.maxValue =  180;
            }
            if (s.Contains("Torque")) {
                h.minValue = -1;
                h.maxValue =  1;
            }
            if (s.Contains("Frequency"))
                h.maxValue =  0.3f;
            if (new string[] { "Scale","Envelope1.Decay","Envelope1.Release" }.Contains(s))
                h.maxValue =  3;
            if (    new string[]{ "Form", 
                                  "Emit.Texture","Albedo.Texture", "Modulator1.Parameter" }.Contains(s))
                h.maxValue =  8;
            if (    new string[]{ "Radius" }.Contains(s))
                h.maxValue =  22;
            if (new string[]{ "Tempo" }.Contains(s))
                h.maxValue =  222;
            // The full dotted name is what the slider later sends as its parameter.
            g.GetComponent<VisionSlider>().parameter = s;
            sliderInstances[j++] = g.gameObject;
        }
    }

    public void Load () {
        if (!Directory.Exists(userPath)) 
            Factory();
        // Page lists are rebuilt from scratch, so repeated Loads do not add the same scripts
        // twice.
        menus.Clear(); // stored references to MenuItems
        LoadPrograms();
        
        foreach (Transform t in slidersA.transform)
            Destroy(t.gameObject);
        foreach (Transform t in slidersB.transform)
            Destroy(t.gameObject);
        foreach (Transform t in slidersC.transform)
            Destroy(t.gameObject);
        LoadSliders(new string[] { "Emit.Hue", "Emit.Saturation", "Emit.Value", "Emit.Texture" }, 1, slidersA);
        LoadSliders(new string[] { "Albedo.Hue", "Albedo.Saturation", "Albedo.Value", "Albedo.Texture" }, 1, slidersA);
        LoadSliders(new string[] { "Envelope1.Attack", "Envelope1.Decay", "Envelope1.Sustain", "Envelope1.Release" }, 1, slidersA);
        LoadSliders(new string[] { "Modulator1.Level", "Modulator1.Frequency", "Modulator1.Shape", "Modulator1.Parameter" }, 1, slidersA);
        LoadSliders(new string[] { "Scale", "Scale.X", "Scale.Y", "Scale.Z" }, 1, slidersB);
        LoadSliders(new string[] { "Size", "Size.X", "Size.Y", "Size.Z" }, 1, slidersB);
        LoadSliders(new string[] { "Torque", "Torque.X", "Torque.Y", "Torque.Z" }, 1, slidersB);
        LoadSliders(new string[] { "Level", "Form", "Albedo.Alpha", "Tempo" }, 1, slidersB);
        LoadSliders(new string[] { "Translate", "Translate.X", "Translate.Y", "Translate.Z" }, 1, slidersC);
        LoadSliders(new string[] { "Rotate", "Rotate.X", "Rotate.Y", "Rotate.Z" }, 1, slidersC);
        LoadSliders(new string[] { "Force", "Force.X", "Force.Y", "Force.Z" }, 1, slidersC);
        LoadSliders(new string[] { "Radius", "Radius.X", "Radius.Y", "Radius.Z" }, 1, slidersC);

        foreach (AssetBundle bundle in SyncManager.single.assets) { // for each loaded bundle
            foreach (string path in bundle.GetAllAssetNames()) { // for each asset in bundle
                string page = null;
                string name = null;
                bool menuSelected = false;
                // The part right after "menus" becomes the page and the part after that becomes
                // the name. For example, "a/menus/tools/spin.txt" gives page "tools" and name
                // "spin.txt". Paths without both parts are skipped.
                foreach (string part in path.Split('/')) {
                    if (page != null) {
                        name = part;
                        break;
                    }
                    if (menuSelected) {
                        page = part;
                        continue;
                    }
                    if (part.Equals("menus")) {
                        menuSelected = true;
                        continue;
                    }
                }
                if (page == null || name == null)
                    continue;
                TextAsset a = bundle.LoadAsset<TextAsset>(name);
                if (a == null)
                    continue;
                List<TextAsset> l;
                if (!menus.TryGetValue(page,out l)) {
                    l = new List<TextAsset>();
                    menus.Add(page,l);
                }
                l.Add(a);
            }
        }
        int k = 0;
        foreach(KeyValuePair<string, List<TextAsset>> kvp in menus) {
            if (k < pages.Length) {
                // C# evaluates arguments from left to right, so k has already been incremented
                // when the hue is computed. The first page gets hue 0.21 and the second 0.31.
                // Pages beyond pages.Length get no buttons, but Action can still find them.
                LoadPage(kvp.Key,kvp.Value.ToArray(),pages[k++],0.11f+k*0.1f);
            }
        }
    }
    public void Scroll (float pan, float scan) {
        Vector3 v = transform.localPosition;
        // Pan moves the menu sideways at a quarter of the input, clamped to x from -6 to 6.
        v.x = Mathf.Clamp(v.x + pan/4, -6, 6);
        transform.localPosition = v;
    }
    public void SelectTrack(int track) {
        Navigator.single.doTrack = track;
    }
    public void ClearTrack() {
        Navigator.single.Do("clearTrack()"); // remove all controllers with track id
    }
    public void ClearAllTracks() {
        Navigator.single.Do("clear()");
    }
    public void Hide() {
        gameObject.SetActive(false);
        toolbar.SetActive(false);
    }
    public void Show() {
        gameObject.SetActive(true);
        toolbar.SetActive(true);
    }
    public void Toggle() {
        gameObject.SetActive(!gameObject.activeInHierarchy);
        // The toolbar follows the menu's resulting hierarchy state instead of being toggled on its
        // own.
        toolbar.SetActive(gameObject.activeInHierarchy);
    }
    void Factory () { // installs user programs on demand
        Debug.LogWarning("Installing factory programs to " + userPath);
        Directory.CreateDirectory(userPath);
        // Copies every asset of the first loaded bundle whose path contains "/scripts/factory/".
        // The last three characters of each file name are replaced by "sv", so "spin.abc" is
        // written as "spin.sv", which LoadPrograms turns back into "spin".
        AssetBundle screenbundle = SyncManager.single.assets[0];
        string[] screenassets = screenbundle.GetAllAssetNames();
        foreach (string a in screenassets) {
            if (!a.Contains("/scripts/factory/"))
                continue;
            string path = Path.Combine(userPath,Path.GetFileName(a));
            path = path.Substring(0,path.Length-3) + "sv";
            TextAsset ta = screenbundle.LoadAsset<TextAsset>(a);
            StreamWriter encoder = new StreamWriter(path);
            encoder.Write(ta.text);
            encoder.Close();
        }
    }
    void Awake() {
        // A second menu destroys its whole GameObject, so only the first instance is kept as
        // single.
        if (single != null) {
            Destroy(this.gameObject);
            return;
        }
        single = this;
        userPath = Path.Combine(Application.persistentDataPath, "program/user/");
        // Searches from the scene root, not just this object. Without XR, every
        // GvrPointerGraphicRaycaster under the root is disabled. With XR, every GraphicRaycaster
        // under the root is disabled instead.
        if (!UnityEngine.XR.XRSettings.enabled) { // non VR 360 views require disabling GVR raycasters
            foreach (GvrPointerGraphicRaycaster c in transform.root.GetComponentsInChildren<GvrPointerGraphicRaycaster>()) {
                c.enabled = false;
            }
            return;
        }
        foreach (GraphicRaycaster c in transform.root.GetComponentsInChildren<GraphicRaycaster>()) {
            c.enabled = false;
        }
        return;
    }
}
