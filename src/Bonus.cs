/*
 * Any trigger entry calls LevelManager.timef when type is 1, otherwise adds a player heart, then
 * destroys this bonus.
 */
using UnityEngine;

public class Bonus : MonoBehaviour {
	
	public int type = 0;

	private void OnTriggerEnter(){
		Debug.Log("ENTER BONUS: "+type);
		if (type == 1) {
			GameObject.Find ("lvl").GetComponent<LevelManager>().timef();
		} else {
			GameObject.Find ("plr").GetComponent<Plr>().heartP();
		}
		Destroy(gameObject);
	}

}
