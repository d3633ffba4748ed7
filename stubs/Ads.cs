// Stand-ins for the ad services: Unity Ads' rewarded ads (UnityEngine.Advertisements) and the ad
// network's interstitials (AdmobController). Plain stand-ins: they show nothing.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions { public Action<ShowResult> resultCallback; }

	public static class Advertisement
	{
		// What every ad reports at once: Finished unless a test sets another.
		public static ShowResult result = ShowResult.Finished;
		public static void Show(string placementId, ShowOptions options) => options.resultCallback(result);
	}
}

public class AdmobController
{
	public static AdmobController Instance = new AdmobController();
	public void SceneLoading() { }
}
