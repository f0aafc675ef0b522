/*
 * Shrinks a texture to a 200-pixel-wide PNG, keeping its aspect ratio, and posts it to the server
 * with the user's id and encrypted password. The reply is only printed.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class UploadService : MonoBehaviour {

	private static readonly string url= "https://game.example:8080/MJ13/rest/uploadUserImage";

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void StartUploadImage(string userid,string file)
	{


	}
	public void StartUploadImage(string userid,Texture2D texImage)
	{

		StartCoroutine(Upload(userid,texImage));
		
	}
	IEnumerator Upload (string userid,Texture2D texImage) {

		print("Upload:"+userid);
		
		// The ratio keeps the proportions. A 400x300 image gives 0.75, so the output is 200x150.
		// The cast to int truncates any fraction.
		float ratio = (float)texImage.height/(float)texImage.width;
		int width = 200;
		int height = (int)(width*ratio);
		
		// The image is scaled on a copy made by Instantiate. The copy is destroyed once the PNG
		// bytes are taken.
		Texture2D texScaled = (Texture2D)Instantiate(texImage);
		TextureScale.Bilinear(texScaled,width,height);
		byte[] data = texScaled.EncodeToPNG();
		Destroy(texScaled);
		
		WWWForm form = new WWWForm();
		form.AddField("userid", userid);
		form.AddField("password", Account.GetEncryptedPassword());
		// The upload filename is u followed by the user id and .png.
		form.AddBinaryData("file",data,"u"+userid +".png", "image/png");                
		
		WWW www = new WWW(url, form);
		yield return www;
		
		
		print("Upload result:"+www.text);
		
	}

}
