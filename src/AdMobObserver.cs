/*
 * Forwards ad requests from Unity to an Android Java plugin class as static calls. Off Android,
 * every method returns at once without touching Java. On Android, each call gets the current
 * activity from UnityPlayer, builds a new plugin object with it, calls one Java method by name and
 * disposes the object. No plugin object is kept between calls.
 */
using UnityEngine;
public class AdMobObserver: MonoBehaviour
{
	/// <summary>
	/// Holds the width last read from the plugin; only getAdHeight updates it, and only on Android.
	/// </summary>
	public static float ad_w ;
	/// <summary>
	/// Holds the height last read on Android; off Android it is returned as it stands, which is 0
	/// unless something assigned it.
	/// </summary>
	public static float ad_h ;
	static AdMobObserver(){
	}
	/// <summary>
	/// On Android, refreshes both cached sizes, each through its own plugin instance, and then
	/// returns the height.
	/// </summary>
	public static float getAdHeight(){
		if(Application.platform != RuntimePlatform.Android){
			return ad_h;
		}
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			AndroidJavaObject j = jc.GetStatic<AndroidJavaObject>("currentActivity");
			using(AndroidJavaObject admob_obj= new AndroidJavaObject("com.brisavan.plugin.AdMobPlugin",j)){
				ad_w = admob_obj.Call<float>("getAdWidth");
			}
			using(AndroidJavaObject admob_obj= new AndroidJavaObject("com.brisavan.plugin.AdMobPlugin",j)){
				ad_h = admob_obj.Call<float>("getAdHeight");
			}
		}
		return ad_h;
	}
	/// <summary>
	/// Passes x and y to the plugin unchanged; their units and origin are set by the Java side.
	/// </summary>
	public static void setAdPos(int x,int y){
		if(Application.platform != RuntimePlatform.Android){
			return;
		}
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			AndroidJavaObject j = jc.GetStatic<AndroidJavaObject>("currentActivity");
			using(AndroidJavaObject admob_obj= new AndroidJavaObject("com.brisavan.plugin.AdMobPlugin",j)){
				admob_obj.Call("setAdPos",x,y);
			}
		}
	}
	

	/// <summary>
	/// Passes the five strings to Java showBanner in this order, so the order must match the Java
	/// signature.
	/// </summary>
	public static void showBanner(string publishID,string testDevices,string classname,string size,string position){
		if(Application.platform != RuntimePlatform.Android){
			return;
		}
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			AndroidJavaObject j = jc.GetStatic<AndroidJavaObject>("currentActivity");
			using(AndroidJavaObject admob_obj= new AndroidJavaObject("com.brisavan.plugin.AdMobPlugin",j)){
				admob_obj.Call("showBanner",publishID,testDevices,classname,size,position);
			}
		}
	}
	public static void showFullAd(string publishID,string testDevices,string classname){
		if(Application.platform != RuntimePlatform.Android){
			return;
		}
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			AndroidJavaObject j = jc.GetStatic<AndroidJavaObject>("currentActivity");
			using(AndroidJavaObject admob_obj= new AndroidJavaObject("com.brisavan.plugin.AdMobPlugin",j)){
				admob_obj.Call("showFullAd",publishID,testDevices,classname);
			}
		}
	}
	public static void closeAd(){
		if(Application.platform != RuntimePlatform.Android){
			return;
		}
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			AndroidJavaObject j = jc.GetStatic<AndroidJavaObject>("currentActivity");
			using(AndroidJavaObject admob_obj= new AndroidJavaObject("com.brisavan.plugin.AdMobPlugin",j)){
				admob_obj.Call("closeAd");
			}
		}
	}
	/// <summary>
	/// Calls the Java method "hideandstoptimer", which is a different method from the one closeAd
	/// calls.
	/// </summary>
	public static void hideAd(){
		if(Application.platform != RuntimePlatform.Android){
			return;
		}
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			AndroidJavaObject j = jc.GetStatic<AndroidJavaObject>("currentActivity");
			using(AndroidJavaObject admob_obj= new AndroidJavaObject("com.brisavan.plugin.AdMobPlugin",j)){
				admob_obj.Call("hideandstoptimer");
			}
		}

	}
}
