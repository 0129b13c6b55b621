/*
 * Moves the player between slots of a 3x3 grid and swaps its model. Update first slides the
 * transform toward slot pos through move. Only once it has arrived, and while neither pus nor dead
 * is set, does it read mv and step pos within the layout chosen by mpt. Input scripts write mv
 * every frame, so a held direction takes another step after each arrival.
 */
using UnityEngine;

public class Plr : MonoBehaviour {

	public GameObject[] plrs;
	public GameObject plr;
	private UIc uic;

	public int heart = 0;

	public int mv = 0,obj = 0, mpt = 0;
	public float moveSpeed = 5;
	public int pos = 0;
	public bool pus = false, dead = false;


	void Start () {
		uic = GameObject.Find ("Cnv").GetComponent<UIc> ();

		// The spawned model is parented and zeroed locally, so it follows this transform.
		plr = Instantiate (plrs [obj]);
		plr.transform.parent = transform;
		plr.transform.localPosition = new Vector3 (0, 0, 0);
	}

	void Update () {
		if (!move ()) {
			if (!pus && !dead) {
				if (mv != 0) {
					// Layout 1 allows no movement. Layout 2 is the middle row 3..5, layout 3 is
					// rows 0..5, and layout 4 is the full grid 0..8. Row moves change pos by 3.
					if (mpt == 1) {
						
					} else if (mpt == 2) {
						// mv 4 increases pos and mv 2 decreases it, and each stays within the
						// current row.
						if (mv == 4) {
							if (pos < 5) {
								pos++;
							}
						} else if (mv == 2) {
							if (pos > 3) {
								pos--;
							}
						}
					} else if (mpt == 3) {
						if (mv == 4) {
							if ((pos >= 0 && pos < 2) || (pos < 5 && pos >= 3)) {
								pos++;
							}
						} else if (mv == 2) {
							if ((pos > 0 && pos < 3) || (pos <= 5 && pos > 3)) {
								pos--;
							}
						} else if (mv == 1) {
							if (pos >= 3 && pos <= 5) {
								pos -= 3;
							}
						} else if (mv == 3) {
							if (pos >= 0 && pos <= 2) {
								pos += 3;
							}
						}
					} else if (mpt == 4) {
						if (mv == 4) {
							if ((pos >= 0 && pos < 2) || (pos >= 3 && pos < 5) || (pos >= 6 && pos < 8)) {
								pos++;
							}
						} else if (mv == 2) {
							if ((pos > 0 && pos < 3) || (pos > 3 && pos <= 5) || (pos > 6 && pos <= 8)) {
								pos--;
							}
						} else if (mv == 1) {
							if ((pos >= 3 && pos <= 5) || (pos >= 6 && pos <= 8)) {
								pos -= 3;
							}
						} else if (mv == 3) {
							if ((pos >= 0 && pos <= 2) || (pos >= 3 && pos <= 5)) {
								pos += 3;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps pos to a target at 1.56 spacing on x and z. Any pos outside 0..8 targets the origin.
	/// Each axis then steps by moveSpeed times deltaTime and clamps so it cannot overshoot. It
	/// returns true while still moving. With moveSpeed 5 and a frame of 0.02 s, each step is 0.1,
	/// so a 1.56 move takes 16 frames.
	/// </summary>
	private bool move(){
		Vector3 pm = new Vector3 (0, 0, 0);
		Vector3 ld = transform.position;
		switch (pos) {
		case 0:
			pm = new Vector3 (-1.56f, 0, -1.56f);
			break;
		case 1:
			pm = new Vector3 (0, 0, -1.56f);
			break;
		case 2:
			pm = new Vector3 (1.56f, 0, -1.56f);
			break;
		case 3:
			pm = new Vector3 (-1.56f, 0, 0);
			break;
		case 4:
			pm = new Vector3 (0, 0, 0);
			break;
		case 5:
			pm = new Vector3 (1.56f, 0, 0);
			break;
		case 6:
			pm = new Vector3 (-1.56f, 0, 1.56f);
			break;
		case 7:
			pm = new Vector3 (0, 0, 1.56f);
			break;
		case 8:
			pm = new Vector3 (1.56f, 0, 1.56f);
			break;
		}
		if (ld.x != pm.x || ld.z != pm.z) {
			if (ld.x != pm.x) {
				if (ld.x < pm.x) {
					ld.x += moveSpeed * Time.deltaTime;
					if (ld.x > pm.x) {
						ld.x = pm.x;
					}
				} else {
					ld.x -= moveSpeed * Time.deltaTime;
					if (ld.x < pm.x) {
						ld.x = pm.x;
					}
				}
			}
			if (ld.z != pm.z) {
				if (ld.z < pm.z) {
					ld.z += moveSpeed * Time.deltaTime;
					if (ld.z > pm.z) {
						ld.z = pm.z;
					}
				} else {
					ld.z -= moveSpeed * Time.deltaTime;
					if (ld.z < pm.z) {
						ld.z = pm.z;
					}
				}
			}
			// World position is written, so the grid is centred on the world origin.
			transform.position = ld;
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Cycles obj through 0, 1, 2, 3 and back to 0, so plrs needs at least four entries. It does
	/// nothing while pus is set.
	/// </summary>
	public void chO(){
		if (!pus) {
			if (obj == 3) {
				obj = 0;
			} else {
				obj++;
			}
			Destroy (plr);
			plr = Instantiate (plrs [obj]);
			plr.transform.parent = transform;
			plr.transform.localPosition = new Vector3 (0, 0, 0);
		}
	}

	public void sMp(int n){
		mpt = n;
	}

	public void heartP(){
		heart++;
		uic.Hr (heart);
	}

	/// <summary>
	/// Restores the starting state with pos 4, the centre slot. It snaps the transform to the
	/// origin so move does not slide it back.
	/// </summary>
	public void Restart(){
		heart = 0;
		uic.Hr (heart);
		mv = 0;
		obj = 0;
		mpt = 0;
		pos = 4;
		Destroy (plr);
		plr = Instantiate (plrs [obj]);
		plr.transform.parent = transform;
		plr.transform.localPosition = new Vector3 (0, 0, 0);
		transform.position = new Vector3 (0, 0, 0);
	}
}
