// Stand-in for the NativeShare plug-in, the device's share sheet: not the real one. It prints what it
// would share.
using UnityEngine;

public class NativeShare : MonoBehaviour {
	public void ShareScreenshotWithText(string text) => Debug.Log("share " + text);
}
