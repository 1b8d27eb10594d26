/*
 * Spawns strip items for arrivals and departures from separate prefabs under separate roots, and
 * tracks each kind in its own list. Awake creates those lists and registers the window with Game
 * or MMBase, so CreateItem works only after Awake has run.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TimetableWin : MonoBehaviour
{
    public GameObject prefab_arr_item;
    public GameObject prefab_dep_item;
    public RectTransform arr_root;
    public RectTransform dep_root;

    private List<StripItem> lst_dep;
    private List<StripItem> lst_arr;

    public StripItem CreateItem(Airplane ap, bool dep)
    {
        GameObject gob;
        if (dep)
        {
            gob = GameObject.Instantiate(prefab_dep_item);
            // Parenting with worldPositionStays false keeps the prefab's local layout inside the
            // root.
            gob.transform.SetParent(dep_root, false);
            gob.SetActive(true);
        }
        else
        {
            gob = GameObject.Instantiate(prefab_arr_item);
            gob.transform.SetParent(arr_root, false);
            gob.SetActive(true);
        }
        StripItem strip = gob.GetComponent<StripItem>();
        strip.CreateItem(ap, dep);
        if (dep)
        {
            lst_dep.Add(strip);
        }
        else
        {
            lst_arr.Add(strip);
        }
        return strip;
    }

    public void ReinitItem(Airplane ap)
    {
    }

    void Awake()
    {
        lst_dep = new List<StripItem>();
        lst_arr = new List<StripItem>();
        if (Game.instance != null)
        {
            Game.instance.timetablewin = this;
        }
        if (MMBase.instance != null)
        {
            MMBase.instance.timetablewin = this;
        }
    }
}
