/*
 * Switches the assigned SunShafts effect off while this object overlaps a collider tagged
 * TagThatDisables ("Water" by default), and on again once that overlap ends.
 */
using UnityEngine;

public class DisableEffectUnderWater : MonoBehaviour {

    public UnityStandardAssets.ImageEffects.SunShafts _SunShaftsEffect;
    public string TagThatDisables = "Water";

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == TagThatDisables)
        {
            _SunShaftsEffect.enabled = false;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == TagThatDisables)
        {
            _SunShaftsEffect.enabled = true;
        }
    }

    
}
