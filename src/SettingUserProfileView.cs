/*
 * Draws the user-profile settings panel and turns taps on it into profile changes. OnGUI lays out
 * the nickname, photo and four check boxes each frame and stores their hit rectangles in fields,
 * and ReleasedExt tests a released position against them, so it depends on an earlier OnGUI pass.
 * Each change updates the shared player object, archives it and adds a service component for the
 * server. While the nickname editor is open it gets all drawing and taps. A gallery pick is shown
 * at once and uploaded, and a URL handed to UploadCallback is downloaded again and again until it
 * loads.
 */
using UnityEngine;
using System.Collections;
using System;

public class SettingUserProfileView : SettingItemView {
	/// <summary>
	/// Check-box positions in reference coordinates, converted once; OnGUI adds the base class's
	/// posPanel to place them on the panel.
	/// </summary>
	private static Vector2 posSoundOn = Root.ConvertSizeAspect(new Vector2(414,354));
	private static Vector2 posTileVoiceOn = Root.ConvertSizeAspect(new Vector2(414,420));
	private static Vector2 posMale = Root.ConvertSizeAspect(new Vector2(157,354));
	private static Vector2 posFemale = Root.ConvertSizeAspect(new Vector2(157,420));
	/// <summary>
	/// Hit rectangles rewritten by each OnGUI pass; rectEditPhoto is only set when the account type
	/// is not 2, so for that type it keeps its earlier value.
	/// </summary>
	private Rect rectSoundOn,rectTileVoiceOn,rectMale,rectFemale,rectEditName,rectEditPhoto;	
	private Player player;
	private Gender_ gender;
	
	/// <summary>
	/// Non-null only while the nickname editor is open; it is then drawn over the panel and takes
	/// every tap.
	/// </summary>
	private EditNicknameView editNameView = null;
	
	public SettingUserProfileView() {
		player = Account.currentPlayer;
	}
	
	public void Start() {
		base.Start();
		player = Account.currentPlayer;
		gender = player.gender;
	}
	
	public void OnGUI() {
		base.OnGUI();

		Texture2D background = Root.LoadImage("settingsCont_1");
		Vector2 size = Root.ConvertSizeAspect(background);
		// Centres the background in the reference screen, and x and y anchor every other element;
		// if the reference width were 1280 and size.x 1000, x would be 140.
		float x = (Root.REF_SCREEN_WIDTH - size.x)/2;
		float y = (Root.REF_SCREEN_HEIGHT - size.y)/2;
		Root.DrawImage(new Vector2(x, y), background);
		
		// Traditional Chinese gets its own label and a font size of 32 instead of 28.
		string nickname = (Root.language==Root.LANGUAGE_ZH_CHT?"暱稱：":"Nickname: ")+player.username;
		int fontSize = (Root.language==Root.LANGUAGE_ZH_CHT?32:28);
		
		Root.DrawLabel(new Rect(x+60,y+160,background.width/2,60), nickname, Color.white, fontSize, TextAnchor.UpperLeft);
		
		Texture2D editimg = Root.LoadImage("bu_change");
		
		// The same button image serves both edit buttons; the returned rectangle is kept for tap
		// tests.
		rectEditName = Root.DrawImage(new Vector2(x+5,y+155), editimg);
		
		//photo
		float photoX = x+size.x-240;
		float photoY = y+125;
		if(player.photo != null) {
			Root.DrawImage(new Rect(photoX,photoY,200,200), player.photo);
		}
		
		int accountType = Root.ReadInt(Root.REGISTRY_CURRENT_ACCOUNTTYPE);
		if(accountType!=2) {
			// Centres the edit-photo button on the photo's lower-right corner.
			rectEditPhoto = Root.DrawImage(new Vector2(photoX+200-editimg.width/2,photoY+200-editimg.height/2), editimg);
		}
		
		Texture2D checkedimg = Root.LoadImage("settingsCheck_1");
		Vector2 posOnPanel = posSoundOn+posPanel;
		// Boxes are 70% of the check image; the drawn rectangle is passed as is, while the stored
		// hit rectangle goes through ConvertRectAspect first.
		Rect rectOn = new Rect(posOnPanel.x,posOnPanel.y,checkedimg.width*0.7f,checkedimg.height*0.7f);
		rectSoundOn = Root.ConvertRectAspect(rectOn);
		// The sound box is checked when sound is on, that is when mute is false.
		if(!player.mute) {
			Root.DrawImage(rectOn,checkedimg);
		}
		posOnPanel = posTileVoiceOn+posPanel;
		rectOn = new Rect(posOnPanel.x,posOnPanel.y,checkedimg.width*0.7f,checkedimg.height*0.7f);
		rectTileVoiceOn = Root.ConvertRectAspect(rectOn);
		
		if(player.tileVoice) {
			Root.DrawImage(rectOn, checkedimg);
		}

		posOnPanel = posMale+posPanel;
		rectOn = new Rect(posOnPanel.x, posOnPanel.y, checkedimg.width*0.7f,checkedimg.height*0.7f);
		rectMale = Root.ConvertRectAspect(rectOn);
		// The male and female boxes work as a pair: only the one matching player.gender is
		// checked.
		if(player.gender == Gender_.MALE) {
			Root.DrawImage(rectOn, checkedimg);
		}
		
		posOnPanel = posFemale+posPanel;
		rectOn = new Rect(posOnPanel.x, posOnPanel.y, checkedimg.width*0.7f,checkedimg.height*0.7f);
		rectFemale = Root.ConvertRectAspect(rectOn);
		if(player.gender == Gender_.FEMALE) {
			Root.DrawImage(rectOn, checkedimg);
		}
		
		if(editNameView != null) {
			editNameView.Draw();
		}		
	}

	public override void ReleasedExt(Vector2 position) {
		Debug.Log("ReleasedExt");
		// With the editor open, taps reach only the editor and none of the panel's buttons.
		if(editNameView != null) {
			editNameView.Released(position);
			return;
		}
		
		// The first rectangle in this chain that contains the position wins.
		if(rectSoundOn.Contains(position)) {
			Root.ClickSound();
			player.mute = !player.mute;
			// The local setting and the profile are stored before the server call, so the toggle
			// takes effect and is kept even if the update fails; the result callback does nothing.
			Root.WriteInt("Mute",(player.mute? 1:0));
			player.ArchiveProfile();
			UpdateMuteService service = gameObject.AddComponent<UpdateMuteService>();
			service.StartUpdateMute(player.userid,player.mute,new UpdateMuteService.UpdateDelegate(UpdateMuteResult));
		} else if(rectTileVoiceOn.Contains(position)) {
			Root.ClickSound();
			player.tileVoice = !player.tileVoice;
			Root.WriteInt("TileVoice",(player.tileVoice?1:0));
			player.ArchiveProfile();
			UpdateTileVoiceService service = gameObject.AddComponent<UpdateTileVoiceService>();
			service.StartUpdateTileVoice(player.userid,player.tileVoice,new UpdateTileVoiceService.UpdateDelegate(UpdateTileVoiceResult));
		} else if(rectMale.Contains(position)) {
			Root.ClickSound();
			player.gender = Gender_.MALE;
			// Only the default avatar is swapped ("ai_0b" or none becomes "ai_0"); a custom image
			// file is kept.
			if(string.IsNullOrEmpty(player.imageFile) || player.imageFile.Equals("ai_0b")) {
				player.imageFile = "ai_0";
				player.photo = Root.LoadImage(player.imageFile);
			}
			player.ArchiveProfile();
			UpdateGenderService service = gameObject.AddComponent<UpdateGenderService>();
			service.StartUpdateGender(player.userid,Gender_.MALE,new UpdateGenderService.UpdateDelegate(UpdateGenderResult));
		} else if(rectFemale.Contains(position)) {
			Root.ClickSound();
			player.gender = Gender_.FEMALE;
			if(string.IsNullOrEmpty(player.imageFile) || player.imageFile.Equals("ai_0")) {
				player.imageFile = "ai_0b";
				player.photo = Root.LoadImage(player.imageFile);
			}
			player.ArchiveProfile();
			UpdateGenderService service = gameObject.AddComponent<UpdateGenderService>();
			service.StartUpdateGender(player.userid,Gender_.FEMALE,new UpdateGenderService.UpdateDelegate(UpdateGenderResult));
		} else if(rectEditPhoto.Contains(position)) {
			Root.ClickSound();
			// Removing before adding keeps a handler from being subscribed twice when the button
			// is tapped again.
			AndroidPickerEventListener.onImageLoad -= OnImageLoad;
			AndroidPickerEventListener.onImageBrowse -= OnImageBrowse;
			AndroidPickerEventListener.onImageLoad += OnImageLoad;
			AndroidPickerEventListener.onImageBrowse += OnImageBrowse;
			AndroidPicker.BrowseGallery.BrowseImage();
		} else if(rectEditName.Contains(position)) {
			Root.ClickSound();
			// The editor is a component on this object; nicknameCallback destroys it and clears
			// the field.
			editNameView = gameObject.AddComponent<EditNicknameView>();		
			editNameView.StartEdit(player.username, new EditNicknameView.NicknameViewDelegate(nicknameCallback));				
		}
	}

	/// <summary>
	/// These result callbacks are empty, so a server answer never changes local state.
	/// </summary>
	private void UpdateGenderResult(int resultCode, Gender_ gender) {
	}
	
	private void UpdateMuteResult(int resultCode, bool mute) {

	}
	private void UpdateTileVoiceResult(int resultCode, bool tileVoice) {
		
	}

	// The picker's events are left when the view is, so only an open view takes a picked image.
	void OnDisable() {
		AndroidPickerEventListener.onImageLoad -= OnImageLoad;
		AndroidPickerEventListener.onImageBrowse -= OnImageBrowse;
	}

	private void OnImageBrowse(string imgPath)
	{
		print("HK13MJ:OnImageBrowse:"+imgPath);
	}
	
	private void OnImageLoad(string imgPath, Texture2D tex)
	{
		print("HK13MJ:OnImageLoad");
		// The picked texture shows at once, before the upload starts.
		player.photo = tex;
		StartCoroutine(DelayUpload(tex));
	}
	
	IEnumerator DelayUpload(Texture2D tex) {
		yield return new WaitForSeconds(0.1f);
		// The upload runs 0.1 s after the pick and is keyed by the stored current user.
		UploadService upload = gameObject.AddComponent<UploadService>();
		
		String tableKey = Root.ReadString(Root.REGISTRY_CURRENT_USER);
		upload.StartUploadImage(tableKey,tex);
	}
	
	private void Toggle(string key) {
		Root.WriteInt(key,1-Root.ReadInt(key));
	}
	
	private void nicknameCallback(int code) {
		// Code 1 sends the edited name to the server; any other code just closes the editor, which
		// is destroyed in both cases after its text is read.
		if(code == 1) {
			EditNicknameService service = gameObject.AddComponent<EditNicknameService>();
			service.StartUpdateNickname(Root.ReadString(Root.REGISTRY_CURRENT_USER), editNameView.editNickname, new EditNicknameService.UpdateDelegate(UpdateCallback));
		}
		Destroy(editNameView);
		editNameView = null;	
	}
	
	private void UpdateCallback(int resultCode, string nickname) {
		// The local name changes only on result 0, so a failed update keeps the old name.
		if(resultCode == 0) {
			player.username = nickname;
			player.ArchiveProfile();
		}
	}
	
	public void UploadCallback(String imageUrl) {
		// imageFile now holds the returned URL, which GetPhoto downloads.
		player.imageFile = imageUrl;
		StartCoroutine(GetPhoto(player));
	}
	
	IEnumerator GetPhoto(Player player) {
		print("HK13MJ:GetPhoto:"+player.imageFile);
		WWW www = new WWW(player.imageFile);
        yield return www;
		
		// Only a loaded picture replaces the photo.
		if(String.IsNullOrEmpty(www.error)) {
			player.photo = www.texture;
		}
		
		// A failed load starts a fresh coroutine after the wait, so retries go on until one
		// succeeds.
		if(!String.IsNullOrEmpty(www.error)) {
			print("GetPhoto error:"+www.error);
			yield return new WaitForSeconds(30);		//讀取失敗，30秒後回來再讀
			StartCoroutine(GetPhoto(player));	
		}
	}	
}
