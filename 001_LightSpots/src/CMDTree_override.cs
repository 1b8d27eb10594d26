/*
 * Gives the stored command for an airplane with its target runway name put in place of %trgrunway,
 * or null when no target runway is set.
 */
using UnityEngine;

public class CMDTree_override : MonoBehaviour {
    public string real_cmd;
    public string GetRealCmd(Airplane ap) {
        string ret = real_cmd;
        if (ap != null && ret.Contains("%")) {
            if (ap._trgrunway != null) {
                ret = ret.Replace("%trgrunway", ap._trgrunway.name);
            }
            else return null;
        }
        return ret;
    }
}
