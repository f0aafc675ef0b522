/*
 * Opens a full-screen web view at start and, each frame it is visible, drains its messages, hiding
 * it and blanking the page on a "/close" path.
 */
using UnityEngine;

public class HelpView : MonoBehaviour {

	// Use this for initialization
	void Start () {
		WebMediator.Install();
		ActivateWebView("http://www.google.com");
	}
	
	// Update is called once per frame
	void Update () {
		if (WebMediator.Support() && WebMediator.IsVisible()) {
			ProcessMessages();
		}
	}
	
	public void ActivateWebView (string url)
	{
		WebMediator.LoadUrl(url);
		WebMediator.SetMargin( 0, 0, 0, 0);
		WebMediator.Show();
	}

	protected void DeactivateWebView ()
	{
		WebMediator.Hide ();
		// Blanks the page after hiding so the old page no longer stays loaded.
		WebMediator.LoadUrl("about:blank");
	}

	protected void ProcessMessages ()
	{
		// Reads until PollMessage returns null, so every queued message is handled in one frame.
		while (true) {
			WebMediator.WebMediatorMessage message = WebMediator.PollMessage ();
			if (message == null) {
				break;
			}
			if (message.path == "/close") {
				DeactivateWebView ();
			}
		}
	}
	
}
