// Stand-in for the AdmobAd advertising plug-in: there is no advert service here, so it only says on
// standard output that an interstitial advert was loaded and shown.
using System;

public class AdmobAd {
  private static AdmobAd instance = new AdmobAd();

  public static AdmobAd Instance () {
    return instance;
  }

  public void LoadInterstitialAd (bool showWhenLoaded) {
    Console.WriteLine("AdmobAd: interstitial advert loaded");
  }

  public void ShowInterstitialAd () {
    Console.WriteLine("AdmobAd: interstitial advert shown");
  }
}
