/*
 * Drives a rising-grid level. Each round, a parent object holding one to nine tile prefabs is
 * spawned below this object and raised every frame at the current speed until it reaches a world
 * height of 0.5. At that point the player's obj and pos are compared with the target tile type and
 * slot chosen by CreateM and nm. A match spawns the next grid; a miss costs a heart, or ends the
 * run when none are left. shift and timef change speed for a while, saving the base value in
 * ospeed, and Update and grid resolution restore it.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour {

    /// <summary>
    /// Base speed to return to after a boost or slow time ends; shift and timef copy speed into it
    /// before changing speed.
    /// </summary>
    public float ospeed;
    /// <summary>
    /// Indexed by the values nm returns, so it needs at least four entries (indices 0 to 3).
    /// </summary>
    public GameObject[] maps;
    /// <summary>
    /// Indexed by TileType (0 to 3); every tile in a grid gets this same material.
    /// </summary>
    public Material[] TileMaterials;

    /// <summary>
    /// mp is the parent of the current grid that Update moves; amp only holds the most recently
    /// instantiated child while a grid is built.
    /// </summary>
    GameObject mp, amp;

    /// <summary>
    /// Prefab indices for the grid slots, exactly one of which equals TileType.
    /// </summary>
    int[] lmp;

    /// <summary>
    /// Round counter, incremented at the start of each CreateM so the first grid is round 1; it
    /// selects the grid size.
    /// </summary>
    int mn = 0;
    public int TileType = -1;
    /// <summary>
    /// Target slot after nm converts it to the player's numbering; compared with plr.pos.
    /// </summary>
    public int tobp = -1;

    bool tobe = false;

    /// <summary>
    /// Pending bonus: 0 for none, 1 or 2 to select BonusPrefab1 or BonusPrefab2; set in nm and
    /// cleared once CreateM places it.
    /// </summary>
    int bns = 0;
    /// <summary>
    /// Local position inside the grid for the pending bonus.
    /// </summary>
    Vector3 bnsp = Vector3.zero;

    public GameObject BonusPrefab1, BonusPrefab2;

    /// <summary>
    /// Update does nothing while either flag is true.
    /// </summary>
    public bool dead = false, IsPaused = false;

    Vector3 tp;

    Plr plr;
    UIc uic;

    /// <summary>
    /// AudioSource on the player object, played as each grid nears the resolution height.
    /// </summary>
    AudioSource nxt;

    /// <summary>
    /// Upward speed of the grid in units per second.
    /// </summary>
    public float speed = 1F;
    public bool IsShifted = false, time = false;
    /// <summary>
    /// Seconds left on slow time; counted down only while time is true.
    /// </summary>
    float ttm = 0F;

    /// <summary>
    /// Play time accumulated only while alive and unpaused.
    /// </summary>
    float gtime = 0F;

    /// <summary>
    /// Latch so the cue plays at most once per grid; cleared when the grid resolves.
    /// </summary>
    bool nxtp = false;

    /// <summary>
    /// Looks up the objects named plr and Cnv, so both must exist in the scene, then builds round
    /// 1.
    /// </summary>
    void Start () {
        plr = GameObject.Find ("plr").GetComponent<Plr> ();
        nxt = plr.GetComponent<AudioSource> ();
        uic = GameObject.Find ("Cnv").GetComponent<UIc> ();
        CreateM ();
    }
	
	void Update () {
     
        if (!dead && !IsPaused) {

            tp = mp.transform.position;

            // The cue check runs before the resolution check, so a grid that jumps past 0.5 in one
            // frame still plays it once.
            if (tp.y >= -0.4F) {
                if (!nxtp) {
                    nxt.Play ();
                    nxtp = true;
                }
            }
        
            // Resolution is tested before moving, so the grid overshoots 0.5 by at most one
            // frame's step.
            if (tp.y >= 0.5F) {

                nxtp = false;

                // Success needs both the tile type and the converted slot to match.
                if (plr.obj == TileType && plr.pos == tobp) {
                    // Ending a boost: speed returns to ospeed, or to half of it if slow time is
                    // still running.
                    if (IsShifted) {
                        IsShifted = false;
                        if (time) {
                            speed = ospeed / 2;
                        } else {
                            speed = ospeed;
                        }
                    }
                    // The old grid is destroyed before CreateM replaces mp with a new parent.
                    Destroy (mp);
                    CreateM ();
                    uic.Mn (mn);
                } else {
                    // A heart count of 0 means no spare lives, so the miss ends the run.
                    if (plr.heart == 0) {
                        dead = true;
                        plr.dead = true;
                        uic.Dead (mn,gtime);
                    } else {
                        // Otherwise the miss costs one heart, and play continues with a new grid
                        // just as on success.
                        plr.heart--;
                        uic.Hr (plr.heart);
                        if (IsShifted) {
                            IsShifted = false;
                            if (time) {
                                speed = ospeed / 2;
                            } else {
                                speed = ospeed;
                            }
                        }
                        Destroy (mp);
                        CreateM ();
                        uic.Mn (mn);
                    }
                }
            } else {
                // Example: at speed 3 with a 1/60 second frame, the grid rises 0.05 units.
                tp.y += speed * Time.deltaTime;
                mp.transform.position = tp;
            }
        
            if (time) {
                ttm -= Time.deltaTime;
                if (ttm <= 0F) {
                    uic.Tm ("0");
                    time = false;
                    // A running boost keeps its speed; its grid restores ospeed when it resolves.
                    if (!IsShifted)
                        speed = ospeed;
                } else {
                    // Shown rounded up: 2.3 seconds left displays as 3.
                    uic.Tm (Mathf.Ceil (ttm).ToString ());
                }
            }

            gtime += Time.deltaTime;
            uic.fTime (gtime);
        }
    }
    
    /// <summary>
    /// Starts a boost at a fixed 40 units per second that lasts until the current grid resolves in
    /// Update.
    /// </summary>
    public void shift() {
        // While slow time or a boost is active, ospeed already holds the base speed, so it is not
        // overwritten with the halved or boosted value.
        if (!time && !IsShifted)
            ospeed = speed;
        speed = 40F;
        IsShifted = true;
    }

    /// <summary>
    /// Halves speed for 10 seconds; calling it again while active only restarts the 10 seconds, so
    /// speed is never halved twice. During a boost the boosted value is halved (40 to 20), and
    /// resolution later sets ospeed / 2.
    /// </summary>
    public void timef() {
        if (!time) {
            if (!IsShifted)
                ospeed = speed;
            speed = speed / 2;
            ttm = 10F;
            time = true;
        } else {
            ttm = 10F;
        }
    }

    /// <summary>
    /// Builds the next grid at local height -15. Rounds 1, 2 to 4, 5 to 7 and 8 onward get 1, 3, 6
    /// and 9 tiles. Each tile is the maps prefab named by lmp, given the round's material and
    /// spaced 1.56 units apart on x and z.
    /// </summary>
    void CreateM() {

        mn++;

        // Chosen before nm, because nm writes this value into the target slot and rnm avoids it.
        TileType = Random.Range (0, 4);

        if (mn == 1) {
            plr.sMp (1);
            lmp = nm (1);
            mp = new GameObject ("mp");
            mp.transform.parent = transform;
            mp.transform.localPosition = new Vector3 (0F, -15F, 0F);
            amp = Instantiate (maps [lmp [0]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (0F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
        } else if (mn > 1 && mn <= 4) {
            plr.sMp (2);
            lmp = nm (2);
            mp = new GameObject ("mp");
            mp.transform.parent = transform;
            mp.transform.localPosition = new Vector3 (0, -15F, 0F);
            amp = Instantiate (maps [lmp [0]]);
            amp.transform.parent = mp.transform;
            // Slots 0 to 2 run along x at -1.56, 0 and 1.56 in the z=0 row; nm's slot conversion
            // relies on this order.
            amp.transform.localPosition = new Vector3 (-1.56F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [1]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (0F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [2]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (1.56F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
        } else if (mn > 4 && mn <= 7) {
            plr.sMp (3);
            lmp = nm (3);
            mp = new GameObject ("mp");
            mp.transform.parent = transform;
            mp.transform.localPosition = new Vector3 (0, -15F, 0F);
            amp = Instantiate (maps [lmp [0]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (-1.56F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [1]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (0F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [2]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (1.56F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [3]]);
            amp.transform.parent = mp.transform;
            // Slots 3 to 5 form the z=-1.56 row.
            amp.transform.localPosition = new Vector3 (-1.56F, 0F, -1.56F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [4]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (0F, 0F, -1.56F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [5]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (1.56F, 0F, -1.56F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
        } else {
            // From round 8 onward, each new grid adds 0.05 to speed.
            speed = speed + 0.05F;
            plr.sMp (4);
            lmp = nm (4);
            mp = new GameObject ("mp");
            mp.transform.parent = transform;
            mp.transform.localPosition = new Vector3 (0, -15F, 0F);
            amp = Instantiate (maps [lmp [0]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (-1.56F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [1]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (0F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [2]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (1.56F, 0F, 0F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [3]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (-1.56F, 0F, -1.56F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [4]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (0F, 0F, -1.56F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [5]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (1.56F, 0F, -1.56F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];

            amp = Instantiate (maps [lmp [6]]);
            amp.transform.parent = mp.transform;
            // Slots 6 to 8 form the z=1.56 row.
            amp.transform.localPosition = new Vector3 (-1.56F, 0F, 1.56F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [7]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (0F, 0F, 1.56F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];
            amp = Instantiate (maps [lmp [8]]);
            amp.transform.parent = mp.transform;
            amp.transform.localPosition = new Vector3 (1.56F, 0F, 1.56F);
            amp.GetComponent<Renderer> ().material = TileMaterials [TileType];

            // nm(4) ran earlier in this call, so a bonus it rolled lands in this same grid;
            // clearing bns lets nm roll again next round.
            if (bns != 0) {
                if (bns == 1) {
                    amp = Instantiate (BonusPrefab1);
                } else {
                    amp = Instantiate (BonusPrefab2);
                }
                amp.transform.parent = mp.transform;
                amp.transform.localPosition = bnsp;
                bns = 0;
            }
        }
    }

    /// <summary>
    /// Resets the round counter, timers and speed (to 3), then builds round 1 again, so mn is 1
    /// when passed on.
    /// </summary>
    public void Restart() {
        mn = 0;
        IsShifted = false;
        time = false;
        ttm = 0F;
        uic.Tm ("0");
        speed = 3F;
        gtime = 0F;
        Destroy (mp);
        CreateM ();
        uic.Mn (mn);
    }

    /// <summary>
    /// Returns 1, 3, 6 or 9 prefab indices for n of 1 to 4, with exactly one slot set to TileType.
    /// It also sets tobp to that slot in the player's numbering, where the z=-1.56 row is 0 to 2,
    /// the z=0 row is 3 to 5 and the z=1.56 row is 6 to 8. The lone centre tile of round 1 is
    /// therefore 4. Any other n returns an empty array.
    /// </summary>
    int[] nm(int n) {

        if (n == 1) {
            int[] s = new int[1];
            s [0] = TileType;
            tobp = 4;
            return s;
        } else if (n == 2) {
            int[] s = new int[3];
            s [0] = rnm ();
            s [1] = rnm ();
            s [2] = rnm ();

            tobp = Random.Range (0, 3);


            s [tobp] = TileType;

            // Example: a target in slot 1 (x 0, z 0) becomes position 4.
            switch (tobp) {
                case 0:
                    tobp = 3;
                    break;
                case 1:
                    tobp = 4;
                    break;
                case 2:
                    tobp = 5;
                    break;
            }
            return s;

        } else if (n == 3) {
            int[] s = new int[6];
            s [0] = rnm ();
            s [1] = rnm ();
            s [2] = rnm ();
            s [3] = rnm ();
            s [4] = rnm ();
            s [5] = rnm ();
            tobp = Random.Range (0, 6);
            
            s [tobp] = TileType;

            // The two rows swap numbers: slot 4 at x 0, z -1.56 becomes position 1.
            switch (tobp) {
                case 0:
                    tobp = 3;
                    break;
                case 1:
                    tobp = 4;
                    break;
                case 2:
                    tobp = 5;
                    break;
                case 3:
                    tobp = 0;
                    break;
                case 4:
                    tobp = 1;
                    break;
                case 5:
                    tobp = 2;
                    break;
            }
            return s;

        } else if (n == 4) {
            int[] s = new int[9];
            s [0] = rnm ();
            s [1] = rnm ();
            s [2] = rnm ();
            s [3] = rnm ();
            s [4] = rnm ();
            s [5] = rnm ();
            s [6] = rnm ();
            s [7] = rnm ();
            s [8] = rnm ();

            tobp = Random.Range (0, 9);
            
            s [tobp] = TileType;

            // There is one chance in ten of a bonus, since Random.Range(0, 10) excludes 10. Prefab
            // 1 is chosen when the 1 to 3 roll is 1 or 2, so two times in three.
            if (bns == 0) {
                if (Random.Range (0, 10) == 1) {
                    bns = Random.Range (1, 4) <= 2 ? 1 : 2;
                    // Height 3 to 7 above the grid, in a slot picked independently of the target.
                    int tbh = Random.Range (3, 8);
                    switch (Random.Range (0, 9)) {
                        case 0:
                            bnsp = new Vector3 (-1.56F, tbh, 0F);
                            break;
                        case 1:
                            bnsp = new Vector3 (0F, tbh, 0F);
                            break;
                        case 2:
                            bnsp = new Vector3 (1.56F, tbh, 0F);
                            break;
                        case 3:
                            bnsp = new Vector3 (-1.56F, tbh, -1.56F);
                            break;
                        case 4:
                            bnsp = new Vector3 (0F, tbh, -1.56F);
                            break;
                        case 5:
                            bnsp = new Vector3 (1.56F, tbh, -1.56F);
                            break;
                        case 6:
                            bnsp = new Vector3 (-1.56F, tbh, 1.56F);
                            break;
                        case 7:
                            bnsp = new Vector3 (0F, tbh, 1.56F);
                            break;
                        case 8:
                            bnsp = new Vector3 (1.56F, tbh, 1.56F);
                            break;
                    }
                }
            }

            switch (tobp) {
                case 0:
                    tobp = 3;
                    break;
                case 1:
                    tobp = 4;
                    break;
                case 2:
                    tobp = 5;
                    break;
                case 3:
                    tobp = 0;
                    break;
                case 4:
                    tobp = 1;
                    break;
                case 5:
                    tobp = 2;
                    break;
                case 6:
                    // Slots 6 to 8 keep their numbers.
                    tobp = 6;
                    break;
                case 7:
                    tobp = 7;
                    break;
                case 8:
                    tobp = 8;
                    break;
            }
            return s;

        } else
            return new int[0];


    }

    /// <summary>
    /// Rerolls until the result differs from TileType; with three of four values allowed, each roll
    /// succeeds three times in four.
    /// </summary>
    int rnm() {
        int r = Random.Range (0, 4);

        if (r != TileType)
            return r;
        else {
            while (true) {
                r = Random.Range (0, 4);
                if (r != TileType) {
                    return r;
                }
            }
        }
    }



}
