using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows the ads. A rewarded ad watched to the end gives the run a second chance; otherwise the score
/// is submitted.
/// </summary>
public class ads : MonoBehaviour {

	public void ShowAds(){
		Advertisement.Show ("rewardedVideo", new ShowOptions { resultCallback = Shown });
	}

	void Shown(ShowResult result){
		if (result == ShowResult.Finished) {
			GetComponent<UIc> ().nDead ();
		} else {
			GetComponent<UIc> ().Cshr ();
		}
	}

	public void ShowP(){
		Advertisement.Show ();
	}
}
