/*
 * Turns one-finger swipes into direction codes for Plr.mv and turns taps into model swaps. A swipe
 * needs 10 pixels on its dominant axis, and ties count as horizontal. For example, dragging from
 * (100,100) to (104,130) gives Vr 30 and Hr 4, which is code 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class Touch : MonoBehaviour {

	private Text log2;
	private UnityEngine.Touch tch;
	private float Vr = 0, Hr = 0, _Vr, _Hr;
	private Vector2 start,end;
	private Plr plr;
	private LevelManager Lvl;
	private bool mov = false,em = false,ch = false;
	public bool sh = false;

	private int obj = 0,n = 0;


    
	void Start () {
		plr = GameObject.Find("plr").GetComponent<Plr>();
		Lvl = GameObject.Find ("lvl").GetComponent<LevelManager> ();
    }

    /// <summary>
    /// Sets sh so the touch that pressed this button does not also count as a tap when it ends.
    /// </summary>
    public void Shft()
    {
        sh = true;
        Lvl.shift();
    }

    void Update () {
		ch = false;
		if (Input.touchCount == 1) {
			tch = Input.GetTouch (0);
			switch (tch.phase) {
			case TouchPhase.Began:
				start = tch.position;
				break;
			case TouchPhase.Moved:
				// em locks the touch after its first recognised direction, so one swipe gives one
				// move.
				if (!em) {
					end = tch.position;
					Vr = end.y - start.y;
					Hr = end.x - start.x;
					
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
						if (Vr > 0 && Vr >= 10) {
							n = 1;
						} else if (Vr <= -10) {
							n = 3;
						}
					} else {
						if (Hr > 0 && Hr >= 10) {
							n = 2;
						} else if (Hr <= -10) {
							n = 4;
						}
					}
						
				
					if (n != 0) {
						mov = true;
						em = true;
					}
				}
				break;
			case TouchPhase.Ended:
				if (!mov) {
                    if (sh)
                    {
                        sh = false;
                    }
                    else
                    {
                        ch = true;
                    }
				}
				mov = false;
				em = false;
				break;
			}
		}

        if (ch)
        {
            plr.chO();
        }

        // n is cleared after writing, so each swipe sets mv for only one frame.
        plr.mv = n;
		n = 0;
	}
}
