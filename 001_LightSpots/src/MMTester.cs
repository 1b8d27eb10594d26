/*
 * Each frame, when an MMClient sits on the same object, shows its connection state and last
 * received text in two UI labels.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MMTester : MonoBehaviour {
	public Text txt_serverstate;
	public Text txt_clientstate;
	public Text txt_clienttext;
	
	void Start () {

	}
	// Update is called once per frame
	void Update () {
		if (GetComponent<MMClient>()!=null)
		{
			txt_clientstate.text = GetComponent<MMClient>().connectState.ToString ();
			txt_clienttext.text = GetComponent<MMClient>().recv;
		}
	}
}
