/*
 * Builds a tree of child GameObjects under this object once, as soon as the game's airfield
 * exists. It makes either one node per runway road, each filled with copies of the subtree
 * template's children, or one node per runway name from the settings, optionally with "VIA"
 * children for the longest taxiways. Update checks each frame, and the finished flag stops it
 * after the first build.
 */
using System.Collections.Generic;
using UnityEngine;

public class CMDTree_generator : MonoBehaviour {
    public enum GENTYPE {
        RUNWAYS
    }

    public GENTYPE type = GENTYPE.RUNWAYS;
    public bool AddViaTaxiways = false;
    public bool allrunways = false;
    public GameObject subtree;
    /// <summary>
    /// Set after the first build; without it, every frame would add another full set of children.
    /// </summary>
    bool finished = false;

    // Update is called once per frame
    void Update () {
        if (finished) return;
        // Until both the game and its airfield exist, nothing is built and the check repeats next
        // frame.
        if (Game.instance != null && Game.instance.airfield != null) {

            Settings deviceProfile = Settings.instance;
            
            List<Road> viatwlist = new List<Road>();

            if (AddViaTaxiways) {
                //looking for the 8 longest taxiways to add via points
                for (int i = 0; i < 8; i++) {
                    // Each pass picks the longest taxiway not yet chosen by name. The strict
                    // comparison keeps the earliest on ties, and with fewer than 8 taxiways the
                    // later passes find none and add nothing.
                    Road longest = null;
                    for (int j = 0; j < Game.instance.airfield.roads.Count; j++) {
                        Road rd = Game.instance.airfield.roads[j];
                        bool eligible = true;
                        if (rd.type != Road.ROAD_TYPE.RT_TAXIWAY) eligible = false;
                        else {
                            for (int k = 0; k < viatwlist.Count && eligible; k++) {
                                if (rd.name == viatwlist[k].name)
                                    eligible = false;

                            }
                        }
                        if (eligible) {
                            if (longest == null || longest.getLen() < rd.getLen()) {
                                longest = rd;
                            }
                        }
                    }
                    if (longest != null) {
                        viatwlist.Add(longest);
                    }
                }
            }

            if (allrunways) {
                for (int j = 0; j < Game.instance.airfield.roads.Count; j++) {
                    Road rd = Game.instance.airfield.roads[j];
                    if (rd.type == Road.ROAD_TYPE.RT_RUNWAY) {
                        GameObject goobj = new GameObject();
                        goobj.name = rd.name;
                        goobj.transform.parent = transform;
                        if (subtree != null) {
                            for (int i = 0; i < subtree.transform.childCount; i++) {
                                GameObject subgoobj = Instantiate(subtree.transform.GetChild(i).gameObject);
                                // Instantiate appends "(Clone)" to copies, so stripping it keeps
                                // the template child's name.
                                subgoobj.name = subgoobj.name.Replace("(Clone)", string.Empty);
                                subgoobj.transform.parent = goobj.transform;
                            }
                        }
                    }
                }
            }
            else {
                // Node names come from the settings list, not from the airfield roads.
                for (int i = 0; i < deviceProfile.runways.Count; i++) {
                    GameObject goobj = new GameObject();
                    goobj.name = deviceProfile.runways[i];
                    goobj.transform.parent = transform;
                    if (AddViaTaxiways) {
                        for (int j = 0; j < viatwlist.Count; j++) {
                            GameObject viagoobj = new GameObject();
                            viagoobj.name = "VIA " + viatwlist[j].name;
                            viagoobj.transform.parent = goobj.transform;
                        }
                    }
                }
            }
            finished = true;
        }
    }
}
