using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the labels to Russian (0) or English (1) and keeps the choice in "lng", which UIc.Start reads.
/// ru and en hold each label's string in the order of lbl.
/// </summary>
public class lang : MonoBehaviour {

	public Text[] lbl;
	public string[] ru, en;

	public void chLng(int n){
		string[] s = n == 0 ? ru : en;
		for (int i = 0; i < lbl.Length; i++) {
			lbl [i].text = s [i];
		}
		PlayerPrefs.SetString ("lng", n == 0 ? "ru" : "en");
		PlayerPrefs.Save ();
	}
}
