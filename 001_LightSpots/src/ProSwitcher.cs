/*
 * Activates the proobjects and deactivates the noproobjects when Settings.PRO_VERSION is true, and
 * the reverse otherwise. This is done in Awake so it takes effect before Start runs. With destory
 * set, the inactive group is destroyed. Null entries are skipped.
 */
using UnityEngine;

public class ProSwitcher : MonoBehaviour {

    public bool destory = false;
    public GameObject[] proobjects;

    public GameObject[] noproobjects;

	void Awake () {
        for (int i = 0; i < proobjects.Length; i++)
        {
            if (proobjects[i]!=null)
            {
                proobjects[i].SetActive(Settings.PRO_VERSION);
                if (destory && !Settings.PRO_VERSION)
                    Destroy(proobjects[i]);
            }
        }
        for (int i = 0; i < noproobjects.Length; i++)
        {
            if (noproobjects[i] != null)
            {
                noproobjects[i].SetActive(!Settings.PRO_VERSION);
                if (destory && Settings.PRO_VERSION)
                    Destroy(noproobjects[i]);
            }
        }
    }
	
}
