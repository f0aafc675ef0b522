/*
 * Unity component that logs itself and the main camera on start. It also hands an uploaded image
 * URL to the profile view on the MainCamera-tagged object.
 */
using UnityEngine;

public class WebConnect : MonoBehaviour
{
	public SettingUserProfileView userProfileView;
	
	public WebConnect()
	{
	}

	// Use this for initialization
	void Start ()
	{
		print("WebConnect start!");
		print("gameObject=" + this.gameObject);
		GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		print("mainCamera=" + mainCamera);
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public void UploadCallback (string imageUrl)
	{
		GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
		userProfileView = mainCamera.GetComponent<SettingUserProfileView>();
	
		// Unity's bool conversion skips the forward when the camera has no such component.
		if (userProfileView)
		{
			print("userProfileView=" + userProfileView);
			userProfileView.UploadCallback(imageUrl);
		}
	}
}
