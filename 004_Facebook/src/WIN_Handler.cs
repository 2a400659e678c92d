/*
 * Forwards ad enable requests to an assignable delegate, doing nothing when it is unset.
 */
using UnityEngine;

public static class WIN_Handler
{

	public static WinAdsDelegate EnableAdsDelegate;
    public static void EnableAds(bool enable)
    {
		if (EnableAdsDelegate != null)
			EnableAdsDelegate (enable);
    }
  
}
