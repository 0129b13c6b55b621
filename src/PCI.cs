/*
 * Turns keyboard and joystick input into one direction code each frame and writes it to Plr.mv.
 * The codes are 1 for up or positive Y, 2 for right, 3 for down, 4 for left, and 0 for none. The
 * jump button or Space calls Plr.chO, and Shift or button 1 calls LevelManager.shift.
 */
using UnityEngine;
using UnityEngine.UI;

public class PCI : MonoBehaviour {

	private float Vr = 0,Hr = 0,_Vr,_Hr;

	private Plr plr;
	private LevelManager Lvl;
	private int n = 0, obj = 0;


	void Start () {
		plr = GameObject.Find("plr").GetComponent<Plr>();
		Lvl = GameObject.Find("lvl").GetComponent<LevelManager>();
	}


	void Update () {
		// Arrow and WASD keys use GetKeyDown, so they count only on the frame they are pressed;
		// axis values then carry the direction while held.
		n = 0;
		if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow)) {
			Vr = 1;
		} else if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow)) {
			Vr = -1;
		} else if (Input.GetAxis("Y axis") != 0) {
			Vr = Input.GetAxis ("Y axis");
		} else {
			Vr = 0;
		}
		if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow)) {
			Hr = 1;
		} else if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow)) {
			Hr = -1;
		} else if (Input.GetAxis("X axis") != 0) {
			Hr = Input.GetAxis ("X axis");
		} else {
			Hr = 0;
		}
		if (Vr != 0 || Hr != 0) {
			if (Vr != 0 && Hr == 0) {
				if (Vr > 0) {
					n = 1;
				} else {
					n = 3;
				}
			} else if (Vr == 0 && Hr != 0) {
				if (Hr > 0) {
					n = 2;
				} else {
					n = 4;
				}
			} else {
				
				// When both axes are set, the larger magnitude wins and a tie goes horizontal. For
				// example, Vr 0.3 and Hr -0.5 give n 4.
				if (Vr < 0) {
					_Vr = Vr * -1;
				} else {
					_Vr = Vr;
				}

				if (Hr < 0) {
					_Hr = Hr * -1;
				} else {
					_Hr = Hr;
				}

				if (_Vr > _Hr) {
					if (Vr > 0) {
						n = 1;
					} else {
						n = 3;
					}
				} else {
					if (Hr > 0) {
						n = 2;
					} else {
						n = 4;
					}
				}
			}
		}

		if (Input.GetKeyDown(KeyCode.Joystick1Button0) || Input.GetKeyDown(KeyCode.Space)) {
			plr.chO();
		}

		if (Input.GetKeyDown(KeyCode.Joystick1Button1) || Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift)) {
			Lvl.shift();
		}

		plr.mv = n;
	}
}
