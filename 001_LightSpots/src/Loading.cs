/*
 * Loading overlay that survives scene loads. It shows loadingcnt times 9 as a percentage, so 5
 * gives 45%, and destroys itself once Game reports loading and faststart both false.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{

	public Text txt_levelname, txt_percent;

    public Image bg;
	void OnEnable() {
		txt_percent.text = "0%";
		DontDestroyOnLoad(gameObject);
	}
	void Update () {
		if (Game.instance != null &&
		    !Game.instance.loading &&
		    !Game.instance.faststart)
		    {
				Destroy(gameObject);
			}
			else if (Game.instance!=null) {
				txt_percent.text = (Game.instance.loadingcnt * 9) + "%";
			}
	}
}
