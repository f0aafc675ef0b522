/*
 * Runs a nickname-edit popup that another component drives. StartEdit stores the starting name and
 * a callback, then enables the component. Draw must run during a GUI pass; it lays out the panel
 * and a length-limited text field. Released turns taps into exit codes for the callback: 1 asks
 * the caller to save, 0 leaves the name unchanged, and -1 is sent once a completed change is
 * acknowledged. EditComplete and EditFailed open a modal DialogView that takes every tap until
 * ConfirmDialog clears it.
 */
using System;
using UnityEngine;

public class EditNicknameView : MonoBehaviour
{
	/// <summary>
	/// Character limit passed to the text field in Draw.
	/// </summary>
	public const int MAX_NICKNAME_LENGTH = 12;
	
	public string editNickname = string.Empty;

	private Rect rectNickname;
	private Rect rectBack;
	private Rect rectConfirm;

	private NicknameViewDelegate nicknameViewDelegate;
	private DialogView dialog;
	/// <summary>
	/// Kept so Released can tell whether the trimmed edit differs from the name it started with.
	/// </summary>
	private string originalNickname;
	
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void StartEdit (string nickname, NicknameViewDelegate _delegate)
	{
		originalNickname = nickname;
		editNickname = nickname;
		nicknameViewDelegate = _delegate;
		
		enabled = true;
	}
	
	public void EditComplete ()
	{
		dialog = new DialogView ((Root.language == Root.LANGUAGE_ZH_CHT ? "暱稱變更完成!" : "Nickname changed!"), ConfirmDialog, false, true);
		// The tag is what lets ConfirmDialog tell the completion dialog from the failure dialog.
		dialog.tag = "EditComplete";
	}
	
	public void EditFailed ()
	{
		dialog = new DialogView ((Root.language == Root.LANGUAGE_ZH_CHT ? "暱稱變更失敗，請重新嘗試" : "Nickname editing failed, try again."), ConfirmDialog, false, true);
		dialog.tag = "EditFail";
	}
	
	/// <summary>
	/// Handles both dialogs. Only the completion dialog reports -1 to the caller; the failure
	/// dialog just closes, so the user can edit and confirm again. Clearing the field is what
	/// returns taps to the button checks in Released.
	/// </summary>
	void ConfirmDialog (DialogView dialog, int button)
	{
		print ("ConfirmDialog");
		if (dialog.tag.Equals ("EditComplete")) {
			nicknameViewDelegate (-1);
		}
		
		this.dialog = null;
	}
	
	
	public void Draw ()
	{
		Texture2D popbg = Root.LoadImage ("bg_setting");
		float left = (Root.REF_SCREEN_WIDTH - popbg.width) / 2;
		float top = (Root.REF_SCREEN_HEIGHT - popbg.height) / 2;
		Root.DrawImageRetainAspectRatio (new Vector2 (left, top), popbg);
		Texture2D bg2 = Root.LoadImage ("bg_setting2");
		Root.DrawImageRetainAspectRatio (new Vector2 (left, top + 84), bg2);
		
		Texture2D texTitle = Root.LoadImage ("login_title_nickname");
		float titleLeft = (Root.REF_SCREEN_WIDTH - texTitle.width) / 2;
		Root.DrawImageRetainAspectRatio (new Vector2 (titleLeft, top), texTitle);
		
		Texture2D texField = Root.LoadImage ("login_nickname");
		float fieldLeft = left + 115;
		float fieldTop = top + 100;
		Root.DrawImageRetainAspectRatio (new Vector2 (fieldLeft, fieldTop), texField);
		GUIStyle textFieldStyle = GUI.skin.GetStyle ("TextField");
		int fontSize = (Root.language == Root.LANGUAGE_ZH_CHT) ? 32 : 28;
		textFieldStyle.fontSize = fontSize;
		Rect clipRect = new Rect (fieldLeft + 84, fieldTop + 4, 490, 60);
		editNickname = Root.DrawTextFieldRetainAspectRatio (clipRect, editNickname, MAX_NICKNAME_LENGTH, textFieldStyle);
		// Trimming on every draw turns whitespace-only input into an empty string, which Released
		// treats as nothing to confirm.
		editNickname = editNickname.Trim ();

		Texture2D texBack = Root.LoadImage ("login_btn_back");
		float buttonTop = top + 385;
		// Button rects are recaptured on every draw, so Released hit-tests against the latest
		// layout.
		rectBack = Root.DrawImageRetainAspectRatio (new Vector2 (left + 102, buttonTop), texBack);
		
		Texture2D texConfirm = Root.LoadImage ("login_btn_ok");
		rectConfirm = Root.DrawImageRetainAspectRatio (new Vector2 (left + 522, buttonTop), texConfirm);
		
		if (dialog != null) {
			dialog.Draw ();
		}
	}
	
	public void Released (Vector2 position)
	{
		if (dialog != null) {
			dialog.Released (position);
			return;	
		}
		
		if (rectBack.Contains (position)) {
			Root.ClickSound ();
			nicknameViewDelegate (0);
		} else if (rectConfirm.Contains (position)) {
			Root.ClickSound ();
			// Example: with original "Amy", an edit of "Amy" sends 0 and "Amy2" sends 1. An empty
			// field sends nothing, and the popup stays open.
			if (editNickname.Length > 0) {
				if (!editNickname.Equals (originalNickname)) {
					nicknameViewDelegate (1);
				} else {
					nicknameViewDelegate (0);
				}
			}
		}
	}
	
	public delegate void NicknameViewDelegate (int exitCode);
}
