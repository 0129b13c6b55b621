/*
 * Runs the game's menus, pause, end-of-run screen, language choice and online score table for a
 * Unity runner. The integer pgs records which screen is up, and Update and gBack route keyboard
 * and gamepad input by it. When a run ends, Dead stores the pickups and time and starts st, which
 * posts a signed score. Depending on the reply, st either shows the end screen through shend or
 * first sends a nickname through st2. The fields tp, to, tme and hshst carry the server's answer
 * between these coroutines and shend.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Collections;
using UnityEngine.Advertisements;
using SimpleJSON;
using System;

/// <summary>
/// pgs values set here: 0 start menu, 1 help page, 2 playing, 3 paused, 5 end screen.
/// </summary>
public class UIc : MonoBehaviour {
	public Touch tch;
	public Plr plr;
	public LevelManager Lvl;
	public ads ad;
	public NativeShare shr;
	float shrc;
	private bool shR = false;
	private bool tmr = false;
	private float tmrt = 0;
	private bool pus = false;
	public GameObject updV,game,pause,dead,start,start1,start2;
	public Text thr, ttm,tmp,ttime,bdt,tdm,tdo,tdt,itp,ftp;
	public GameObject bd,bdead;
	private float _tm;
	private int _mp;
	private TimeSpan ts;
	public GameObject stp,stp1,stp2,hn,nus;
	private int tp = 0;
	private int to = 0;
	private int tme = 0;
	private int tempFileCount = 0;
	private int pgs = 0;
	private int tV = 1;
	private string hshst;
	public lang Lang;
	public GameObject rusf,engf;
	/// <summary>
	/// A saved "lng" preference wins over the system language. Only "ru" or a Russian system
	/// language passes 0 to sLng; everything else passes 1.
	/// </summary>
	void Start()
	{
		StartCoroutine(chV());
		if(PlayerPrefs.GetString("lng")=="")
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Russian:sLng(0);break;
				default:sLng(1);break;
			}
		}
		else
		{
			switch(PlayerPrefs.GetString("lng"))
			{
				case "ru":sLng(0);break;
				default:sLng(1);break;
			}
		}
	}
	/// <summary>
	/// Hides both flag objects, then shows one and tells Lang which language to load.
	/// </summary>
	public void sLng(int n)
	{
		rusf.SetActive(false);
		engf.SetActive(false);
		switch (n)
		{
			case 0:engf.SetActive(true);Lang.chLng(0);break;
			default:rusf.SetActive(true);Lang.chLng(1);break;
		}
	}
	public void gTop()
	{
		Application.OpenURL("https://valtarix.example/SorterRunner3D.html");
	}
	public void Share()
	{
		shr.ShareScreenshotWithText(shrc.ToString());
	}
	/// <summary>
	/// Compares the published version number with tV. int.Parse throws on text that is not a
	/// number, which ends the coroutine without showing the update panel.
	/// </summary>
	IEnumerator chV()
	{
		WWW wl=new WWW("https://valtarix.example/v/sr3d.txt");
		yield return wl;
		if (string.IsNullOrEmpty(wl.error)) 
		{
			int v = int.Parse(wl.text);
			if(tV!=v)
			{
				updV.SetActive(true);
			}
		}
	}
	public void gDw()
	{
		Application.OpenURL("https://valtarix.example/SorterRunner3D.html");
		updV.SetActive(false);
	}
	public void clV()
	{
		updV.SetActive(false);
	}
	void Update()
	{
		// Countdown on the end screen. bdt shows whole seconds rounded up, so 2.3 s left displays
		// "3". At zero the score is submitted.
		if (tmr)
		{
			tmrt = tmrt - Time.deltaTime;
			if(tmrt<=0)
			{
				tmr=false;
				tmrt=0;
				StartCoroutine(st());
			}
			else
			{
				bdt.text = Mathf.Ceil(tmrt).ToString();
			}
		}
		if (Input.GetKeyDown(KeyCode.Escape)){
			
			gBack();
		}
		if(Input.GetKeyDown(KeyCode.Joystick1Button0)&&pgs==0){
			
			gStart();
		}
		if(Input.GetKeyDown(KeyCode.Joystick1Button6)){
			if(pgs==2||pgs==3){
				
				Pause();
			}
		}
		if(pgs==5)
		{
			if(Input.GetKeyDown(KeyCode.Joystick1Button0)){
				
				oDead();
			}
			else if(Input.GetKeyDown(KeyCode.Joystick1Button6)){
				
				dead.SetActive(false);
				Lvl.dead=false;
				plr.dead=false;
				goMenu();
			}
		}
	}
	public void gBack()
	{
		// Back or Escape: quits from the start menu, leaves help, toggles pause, submits the score
		// for case 4, or leaves the end screen for the menu.
		switch(pgs)
		{
			case 0:Exit();break;
			case 1:
			{
				start2.SetActive(false);
				start1.SetActive(true);
				pgs=0;break;
			}
			case 2:Pause();break;
			case 3:Pause();break;
			case 4:Cshr();break;
			case 5:
			{
				dead.SetActive(false);
				Lvl.dead=false;
				plr.dead=false;
				goMenu();break;
			}
		}
	}
	public void gDmenu()
	{
		dead.SetActive(false);
		Lvl.dead=false;
		plr.dead=false;
		goMenu();
	}
	public void shRe()
	{
		tmr=false;
		tmrt=0;
		ad.ShowAds();
	}
	/// <summary>
	/// Posts pickups, score and time with a SHA-256 signature over the same values, so they must
	/// match the signature string exactly. Score is pickups*100 minus twice the whole seconds: 5
	/// pickups in 37.8 s gives 500-74=426. Reply s=1 keeps the hash h for st2. The nickname is sent
	/// at once if one is saved; otherwise the nickname panel stp2 opens. Reply s=2 carries the
	/// ranks o and m. Any other outcome shows the end screen without ranks.
	/// </summary>
	IEnumerator st()
	{
		bdead.SetActive(false);
		stp.SetActive(true);
		stp1.SetActive(true);
		string bt = (_mp*100-Mathf.Floor(_tm)*2).ToString();
		WWWForm form = new WWWForm();
		form.AddField("a", _mp);
		form.AddField("b", bt);
		form.AddField("c", _tm.ToString());
		form.AddField("d", sha256("SCORE_SALT_PREFIX_PLACEHOLDER"+_mp+"_"+bt+"$"+_tm.ToString()+"SCORE_SALT_SUFFIX_PLACEHOLDER"));
		WWW www = new WWW("https://valtarix.example:3000/t/a",form);
		yield return www;
		if (string.IsNullOrEmpty(www.error)) 
		{
			var jsn = JSON.Parse(www.text);
			var st = jsn["s"].AsInt;
			if(st==1){
				tp=1;
				to=0;
				tme=0;
				hshst=jsn["h"].Value;
				stp1.SetActive(false);
				if(PlayerPrefs.GetString("h")!="")
				{
					StartCoroutine(st2());
				}
				else
				{
					stp2.SetActive(true);
				}
			}
			else if(st==2)
			{
				tp=2;
				to=jsn["o"].AsInt;
				tme=jsn["m"].AsInt;
				hshst="";
				stp.SetActive(false);
				stp1.SetActive(false);
				shR=true;
				shend(_mp,_tm);
			}
			else if(st==0)
			{
				tp=0;
				to=0;
				tme=0;
				hshst="";
				stp.SetActive(false);
				stp1.SetActive(false);
				shR=true;
				shend(_mp,_tm);
			}
		} 
		else 
		{
			if (Regex.Match (www.error, @"Failed to connect").Success) {
				stp.SetActive (false);
				stp1.SetActive (false);
				tp=0;
				to=0;
				tme=0;
				hshst="";
				shR = true;
				shend (_mp, _tm);
			} 
			else 
			{
				Debug.Log ("Error::" + www.error);
				stp.SetActive (false);
				stp1.SetActive (false);
				tp=0;
				to=0;
				tme=0;
				hshst="";
				shR = true;
				shend (_mp, _tm);
			}
		}
	}
	public void gst2()
	{
		StartCoroutine(st2());
	}
	/// <summary>
	/// Sends either the nickname typed into the "ncktp" text or the saved key "h", together with
	/// hshst and a signature over them. This needs hshst from a successful st.
	/// </summary>
	IEnumerator st2()
	{
		WWWForm form2 = new WWWForm();
		string th;
		if (PlayerPrefs.GetString ("h") == "") 
		{
			th = GameObject.Find ("ncktp").GetComponent<Text>().text;
			form2.AddField ("a", th);
		}
		else
		{
			th=PlayerPrefs.GetString("h");
			form2.AddField ("h", th);
		}
		form2.AddField("b", hshst);
		form2.AddField("c", sha256("NICK_SALT_PREFIX_PLACEHOLDER"+th+'_'+hshst+"NICK_SALT_SUFFIX_PLACEHOLDER"));
		WWW www = new WWW("https://valtarix.example:3000/t/b",form2);
		yield return www; 
		Debug.Log(www.text);
		if (string.IsNullOrEmpty(www.error)) 
		{
			var jsn = JSON.Parse(www.text);
			var st = jsn["s"].AsInt;
			// Success saves any returned key as "h" so later records skip the nickname prompt. tme
			// is set to 1 before shend, then all rank fields are cleared once it has drawn.
			if (st == 1) {
				tp = 1;
				to = jsn ["o"].AsInt;
				tme = 1;
				if (jsn ["h"].Value != "null" && jsn ["h"].Value != null) {
					PlayerPrefs.SetString ("h", jsn ["h"].Value);
					PlayerPrefs.Save ();
				}
				stp.SetActive (false);
				stp2.SetActive (false);
				hn.SetActive (true);
				nus.SetActive (false);
				shR = true;
				shend (_mp, _tm);
				tp = 0;
				to = 0;
				tme = 0;
				hshst="";
			} else if (st == 2) {
				hn.SetActive (false);
				nus.SetActive (true);
			} else if (st == 0) {
				// "er4" drops the saved key, so the next record asks for a nickname again.
				if (jsn ["e"].Value == "er4") {
					PlayerPrefs.DeleteKey ("h");
					PlayerPrefs.Save ();
				}
				tp = 0;
				to = 0;
				tme = 0;
				hshst="";
				stp.SetActive (false);
				stp2.SetActive (false);
				hn.SetActive (true);
				nus.SetActive (false);
				shR = true;
				shend (_mp, _tm);
				tp = 0;
				to = 0;
				tme = 0;
				hshst="";
			}
		}
		else 
		{
			if (Regex.Match (www.error, @"Failed to connect").Success) {
				stp.SetActive (false);
				stp2.SetActive (false);
				tp=0;
				to=0;
				tme=0;
				hshst="";
				shR = true;
				shend (_mp, _tm);
			} 
			else 
			{
				Debug.Log ("Error::" + www.error);
				stp.SetActive (false);
				stp2.SetActive (false);
				tp=0;
				to=0;
				tme=0;
				hshst="";
				shR = true;
				shend (_mp, _tm);
			}
		}
	}
	public void Hr(int n)
	{
		thr.text = n.ToString();
	}
	public void Tm(string t)
	{
		ttm.text = t;
	}
	public void Mn(int n)
	{
		tmp.text = n.ToString();
	}
	/// <summary>
	/// Floors first, so 125.9 s becomes "02:05". Each part is padded to two digits.
	/// </summary>
	public void fTime(float t)
	{
		ts = TimeSpan.FromSeconds(Mathf.Floor(t));
		ttime.text = (ts.Minutes < 10 ? "0" + ts.Minutes : ts.Minutes.ToString()) + ":" + (ts.Seconds < 10 ? "0" + ts.Seconds : ts.Seconds.ToString());
	}
	public void gStart(){
		start.SetActive(false);
		start1.SetActive(true);
		start2.SetActive(false);
		game.SetActive(true);
		plr.pus=false;
		Lvl.IsPaused=false;
		pgs=2;
	}
	public void sHelp(){
		start1.SetActive(false);
		start2.SetActive(true);
		pgs=1;
	}
	/// <summary>
	/// Toggles between playing (pgs 2) and paused (pgs 3). The player and level pause flags are
	/// kept in step with the panels. An ad call is made only when pausing.
	/// </summary>
	public void Pause(){
		if(tch.enabled)
			tch.sh=true;
		if(pus){
			pause.SetActive(false);
			game.SetActive(true);
			plr.pus=false;
			Lvl.IsPaused=false;
			pus=false;
			pgs=2;
		}else{
			game.SetActive(false);
			pause.SetActive(true);
			plr.pus=true;
			Lvl.IsPaused=true;
			pus=true;
			pgs=3;
			ad.ShowP();
		}
	}
	public void Dead(int mp,float tm)
	{
		if (shR) {
			_mp = mp;
			_tm = tm;
			StartCoroutine (st ());
		} else 
		{
			_mp = mp;
			_tm = tm;
			StartCoroutine (st ());
		}
	}
	/// <summary>
	/// Fills the end screen. A rank of 0 is shown as "-". shrc keeps the score for Share, so
	/// sharing before any run ends sends 0.
	/// </summary>
	private void shend(int mp,float tm)
	{
		game.SetActive (false);
		bdead.SetActive(false);
		tdm.text=mp.ToString();
		tdo.text=(mp*100-Mathf.Floor(tm)*2).ToString();
		shrc = (mp*100-Mathf.Floor(tm)*2);
		ts = TimeSpan.FromSeconds (Mathf.Floor(tm));
		tdt.text = (ts.Minutes < 10 ? "0" + ts.Minutes : ts.Minutes.ToString()) + ":" + (ts.Seconds < 10 ? "0" + ts.Seconds : ts.Seconds.ToString());
		itp.text = tme != 0 ? tme.ToString () : "-";
		ftp.text = to != 0 ? to.ToString () : "-";
		dead.SetActive (true);
		pgs = 5;
	}
	/// <summary>
	/// Plays again straight from the end screen: resets level and player and clears their dead
	/// flags.
	/// </summary>
	public void oDead()
	{
		shR = false;
		dead.SetActive(false);
		Lvl.Restart();
		plr.Restart();
		Lvl.dead=false;
		plr.dead=false;
		game.SetActive(true);
		pgs=2;
	}
	/// <summary>
	/// Continues the current run with one heart instead of restarting.
	/// </summary>
	public void nDead(){
		shR = true;
		plr.heart=1;
		bdead.SetActive(false);
		Lvl.dead=false;
		plr.dead=false;
		game.SetActive(true);
		pgs=2;
	}
	/// <summary>
	/// Resets the level and player, then calls Pause, which flips the pause state.
	/// </summary>
	public void Restart(){
		shR = false;
		Lvl.Restart();
		plr.Restart();
		Pause();
	}
	public void OpenU(string u){
		Application.OpenURL(u);
	}
	/// <summary>
	/// Returns to the start menu with a fresh level that stays paused until gStart.
	/// </summary>
	public void goMenu(){
		shR = false;
		pus=false;
		Lvl.Restart();
		plr.Restart();
		plr.pus=true;
		Lvl.IsPaused=true;
		pause.SetActive(false);
		game.SetActive(false);
		start.SetActive(true);
		pgs=0;
	}
	public void Cshr(){
		tmr=false;
		tmrt=0;
		StartCoroutine(st());
	}
	public void Exit(){
		
		Application.Quit();
	}
	/// <summary>
	/// Hex-encodes the digest with two lowercase digits per byte, giving 64 characters.
	/// </summary>
	private string sha256(string text)
	{
		byte[] data = Encoding.UTF8.GetBytes(text);
		SHA256CryptoServiceProvider x = new SHA256CryptoServiceProvider ();
		byte[] by = x.ComputeHash (data);  
		string s = ""; 
		for (int i = 0; i < by.Length; i++)
		{
			s += System.Convert.ToString(by[i], 16).PadLeft(2, '0');
		}
		return s.PadLeft(32,'0'); 
	} 
}
