// Stand-in for the ad service (UnityEngine.Advertisements): not the real one. It shows nothing, prints
// which ad it would show and reports every ad as watched to the end.
using System;

namespace UnityEngine.Advertisements {
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions {
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement {
		public static void Show(string placementId = "video", ShowOptions options = null) {
			Debug.Log("ad " + placementId);
			options?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}
