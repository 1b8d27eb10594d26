/*
 * Drives a car along its animation clip: Update samples the clip at an accumulated time, scaled by
 * the game speedup, then copies the animated transform onto the car. The car destroys itself at
 * the clip's end. Its lamps switch on at ambient strength 0.52 or below, and their glow grows as
 * ambient light drops.
 */
using UnityEngine;

public class Car : MonoBehaviour
{
	public GameObject[] lamps;
	public Animation anm;
	AnimationState anmclip;
	bool lamp_on;
	float route;
	float len;
	void Start()
	{
		len=anm.clip.length;
		anmclip=anm["Take 001"];
		lamp_on=lamps[0].activeSelf;
	}
	/// <summary>
	/// Advances the clip time without sampling; the next Update applies it.
	/// </summary>
	public void fakeupdate(float sync)
	{
		route+=sync;
	}
	void Update()
	{
		bool lit;
		if (CarGenerator.ambientstrength>0.52f)
		{
			lit=false;
		} else
		{
			lit=true;
			// For example, ambient 0.3 gives glow 0.49, and 0.52 gives about 0.12; the first two
			// lamps are red and the rest white at 0.8.
			float glow=1f-CarGenerator.ambientstrength*1.7f;
			if (glow<0) glow=0;
			for (int i=0;i<lamps.Length;i++)
			{
				if (i<2)
				{
					lamps[i].GetComponent<Renderer>().material.color=Color.red*glow;
				} else
				{
					lamps[i].GetComponent<Renderer>().material.color=Color.white*glow*0.8f;
				}
			}
		}
		if (lamp_on!=lit)
		{
			for (int i=0;i<lamps.Length;i++)
			{
				lamps[i].SetActive(lit);
			}
			lamp_on=lit;
		}
		// Requires Game.instance; time runs faster with speedup.
		route+=Time.deltaTime*Game.instance.speedup;
		if (route>=len)
		{
			Destroy(gameObject);
		} else
		{
			anmclip.time=route;
			anm.Sample();
			transform.position=anm.transform.position;
			transform.rotation=anm.transform.rotation;
		}
	}
}
