/*
 * Makes the MovieTexture on this object's renderer material loop and starts playing it.
 */
using UnityEngine;

public class Menu_videoplayer : MonoBehaviour
{
	void Start()
    {
        ((MovieTexture)GetComponent<Renderer>().material.mainTexture).loop = true;
        ((MovieTexture)GetComponent<Renderer>().material.mainTexture).Play();
	}

	void Update()
    {	
	}
}
