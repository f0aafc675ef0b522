/*
 * Lays out and runs the mahjong table's 2D screens with Unity's immediate-mode GUI. It works in a
 * fixed 1024x768 reference space that Root scales to the real screen on every draw, and it
 * converts touches back into that space. Root also wraps PlayerPrefs storage (plain and
 * Base64-encoded values), MD5 hashing, and one-shot sounds that the current player's settings can
 * turn off. DialogView is a modal box that its host must both Draw from OnGUI and feed releases
 * to, because its button hit rects come from the last draw; the index of the touched button goes
 * to a delegate. DicingView slides four portraits outward, tumbles three dice and reports the dice
 * or an exit code through its delegate. EastSiteView draws the right-hand seat: portrait, melds,
 * hidden or revealed tiles, flowers, discards, and a calling badge whose timer its Update must
 * advance each frame.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.GameCenter;
using System.Collections.Generic;
using System;
using System.Linq;
using GalleryAndContactBrowser;
using GoogleMobileAds.Api;
using com.nordetia.hkmahjong.online;

/// <summary>
/// Shared helpers of every view: the 1024x768 reference layout and its scaling to the screen, drawing,
/// storage on PlayerPrefs, sounds, and the account keys kept in storage.
/// </summary>
public static class Root
{
    /// <summary>
    /// Every rect, position and font size passed to Root is in these reference units, and ScaleX
    /// and ScaleY map them to pixels; a 2048x1536 screen gives a scale of 2 on both axes.
    /// </summary>
    public const float REF_SCREEN_WIDTH = 1024f;
    public const float REF_SCREEN_HEIGHT = 768f;

    /// <summary>
    /// Chinese text is shown only when language equals LANG_CHINESE (1); the dialogs and labels
    /// here fall back to English for any other value, including LANG_NOT_SET.
    /// </summary>
    public const int LANGUAGE_ZH_CHT = LANGUAGE_LIST.LANG_CHINESE;

    /// <summary>
    /// Keys under which the account state is kept in PlayerPrefs through the read and write helpers
    /// below.
    /// </summary>
    public const string REGISTRY_CURRENT_USER = "currentUser";
    public const string REGISTRY_CURRENT_ACCOUNTTYPE = "currentAccountType";
    public const string REGISTRY_DEVICE_USER = "deviceUser";
    public const string REGISTRY_FB_USER = "fbUser";
    public const string REGISTRY_FB_ID = "fbId";
    public const string REGISTRY_NORDETIA_USER = "nordetiaUser";

    public static int language;
    /// <summary>
    /// Multiplies the medium rectangle ad size in DrawAdMobMidiumFrame; left at 1, the frame keeps
    /// the ad's nominal size.
    /// </summary>
    public static float androidDensity = 1f;
    /// <summary>
    /// PlaySound needs this object to carry an AudioSource; while it is null, every sound call is
    /// skipped without error.
    /// </summary>
    public static GameObject soundPlayer;
    public static string debug1 = string.Empty;

    // The calling sheets: "star_1" holds three frames, "star_2" two.
    public static Dictionary<MJAction, string> imageFileDictionary = new Dictionary<MJAction, string>()
    {
        {MJAction.MJ_WIN, "star_1"}, {MJAction.MJ_SELFDRAW, "star_1"}, {MJAction.MJ_KONG, "star_1"},
        {MJAction.MJ_CHOW, "star_2"}, {MJAction.MJ_PONG, "star_2"}
    };
    /// <summary>
    /// Frame index of each calling action inside its sheet from imageFileDictionary. DrawCalling
    /// splits star_1 into 3 frames and the other sheet into 2, so MJ_KONG reads the last third (x
    /// from 2/3) and MJ_PONG the right half.
    /// </summary>
    public static Dictionary<MJAction, int> imageTileDictionary = new Dictionary<MJAction, int>()
    {
        {MJAction.MJ_WIN, 0}, {MJAction.MJ_SELFDRAW, 1}, {MJAction.MJ_KONG, 2},
        {MJAction.MJ_CHOW, 0}, {MJAction.MJ_PONG, 1}
    };

    /// <summary>
    /// Cache behind LoadImage, keyed by resource name; entries stay for the whole run.
    /// </summary>
    static Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();
    /// <summary>
    /// A 1x1 texture that DrawQuad stretches over a rect and tints through GUI.color.
    /// </summary>
    static Texture2D quad = new Texture2D(1, 1) { name = "quad" };

    static float ScaleX { get { return Screen.width / REF_SCREEN_WIDTH; } }
    static float ScaleY { get { return Screen.height / REF_SCREEN_HEIGHT; } }
    /// <summary>
    /// Ratio of the vertical scale to the horizontal scale. It is 1 on a 4:3 screen and 0.75 on
    /// 1920x1080 (ScaleX 1.875, ScaleY 1.40625). A width multiplied by it comes out scaled by
    /// ScaleY, so images keep their shape.
    /// </summary>
    static float Aspect { get { return ScaleY / ScaleX; } }

    //----------------------------------------
    // storage
    //----------------------------------------
    public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
    /// <summary>
    /// PlayerPrefs returns 0 for a missing int key and an empty string for a missing string key, so
    /// a caller that must tell absence from a stored zero checks HasKey first.
    /// </summary>
    public static int ReadInt(string key) { return PlayerPrefs.GetInt(key); }
    public static void WriteInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
    public static string ReadString(string key) { return PlayerPrefs.GetString(key); }
    public static void WriteString(string key, string value) { PlayerPrefs.SetString(key, value); }

    // The encrypted variants keep Encrypt_1 of the value under the same key.
    public static void WriteStringEncrypted(string key, string value) { WriteString(key, Encrypt_1(value)); }
    public static void WriteIntEncrypted(string key, int value) { WriteStringEncrypted(key, value.ToString()); }

    /// <summary>
    /// Undoes Encrypt_1 by decoding the stored Base64 and reading the bytes as UTF-8. A missing key
    /// yields an empty string, while a stored value that is not valid Base64 makes
    /// Convert.FromBase64String throw FormatException.
    /// </summary>
    public static string ReadEncryptedString(string key)
    {
        return HasKey(key) ? System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(ReadString(key))) : string.Empty;
    }

    /// <summary>
    /// Falls back to 0 both when the key is missing (empty string) and when the decoded text is not
    /// an integer.
    /// </summary>
    public static int ReadEncryptedInt(string key)
    {
        int value;
        return int.TryParse(ReadEncryptedString(key), out value) ? value : 0;
    }

    /// <summary>
    /// Base64 of the UTF-8 bytes, with null treated as empty; for example, "1" becomes "MQ==".
    /// </summary>
    public static string Encrypt_1(string text)
    {
        return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty));
    }

    /// <summary>
    /// Lowercase hex of the MD5 digest of the UTF-8 bytes, always 32 characters, since the x2
    /// format turns each of the 16 bytes into two digits.
    /// </summary>
    public static string StringToMD5(string text)
    {
        byte[] hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(text));
        return string.Concat(hash.Select(b => b.ToString("x2")));
    }

    public static void Log(string message)
    {
        Debug.Log(message);
    }

    //----------------------------------------
    // sounds: the current player's mute silences all, its tile voice turns the tile names on
    //----------------------------------------
    public static void ClickSound()
    {
        PlaySound("click");
    }

    /// <summary>
    /// name is a Resources path to an AudioClip, and PlayOneShot lets clips overlap on the one
    /// shared source. Mute is read from Account.currentPlayer, so that player must be set before
    /// the first sound.
    /// </summary>
    public static void PlaySound(string name)
    {
        if (Account.currentPlayer.mute || soundPlayer == null)
            return;
        soundPlayer.GetComponent<AudioSource>().PlayOneShot(Resources.Load<AudioClip>(name));
    }

    /// <summary>
    /// The clip name joins the gender's numeric value, the AI id and the action's enum name; gender
    /// 1, id 2 and MJ_PONG give voice_1_2_MJ_PONG.
    /// </summary>
    public static void PlayVoice(Gender_ gender, int aiId, MJAction action)
    {
        PlaySound("voice_" + (int)gender + "_" + aiId + "_" + action);
    }

    /// <summary>
    /// Uses the same naming scheme with the tile type number, and plays only when tile voices are
    /// on and, through PlaySound, the player is not muted.
    /// </summary>
    public static void PlayTileVoice(Gender_ gender, int aiId, int cardType)
    {
        if (Account.currentPlayer.tileVoice)
            PlaySound("tile_" + (int)gender + "_" + aiId + "_" + cardType);
    }

    //----------------------------------------
    // scaling between the reference layout and the screen
    //----------------------------------------
    public static Vector2 AdjustedScreenPos(Vector2 screenPos) { return new Vector2(screenPos.x / ScaleX, screenPos.y / ScaleY); }
    /// <summary>
    /// Like AdjustedScreenPos, it divides pixels by ScaleX and ScaleY to get reference units: on
    /// 2048x1536 a touch at (600, 300) maps to (300, 150). DialogView uses this name to turn a
    /// widened pixel size back into reference units.
    /// </summary>
    public static Vector2 RecoverPointAspect(Vector2 screenPos) { return AdjustedScreenPos(screenPos); }
    /// <summary>
    /// Scales both axes by ScaleY only, which gives the on-screen pixel size of an image drawn with
    /// its aspect kept.
    /// </summary>
    public static Vector2 ToScreenSize(Vector2 size) { return size * ScaleY; }
    /// <summary>
    /// Rounds up, so size 24 on a 1080-pixel-high screen becomes ceil(33.75) = 34 pixels.
    /// </summary>
    public static int ConvertedFontSize(int fontSize) { return Mathf.CeilToInt(fontSize * ScaleY); }
    /// <summary>
    /// Narrows the width by Aspect so that, after ToScreen, the drawn size is the image's pixel
    /// size times ScaleY on both axes. A 100x100 image on 1920x1080 gets 75x100 reference units and
    /// draws as a 140.625-pixel square.
    /// </summary>
    public static Vector2 ConvertSizeAspect(this Vector2 size) { return new Vector2(size.x * Aspect, size.y); }
    public static Vector2 ConvertSizeAspect(this Texture2D image) { return ConvertSizeAspect(new Vector2(image.width, image.height)); }
    /// <summary>
    /// Keeps the rect's position and height and narrows only its width, in the same way as
    /// ConvertSizeAspect.
    /// </summary>
    public static Rect ConvertRectAspect(Rect rect) { return new Rect(rect.x, rect.y, rect.width * Aspect, rect.height); }
    public static Vector2 GetDrawSizeRatainAspect(Texture2D image) { return ToScreenSize(new Vector2(image.width, image.height)); }

    /// <summary>
    /// Scales each field by its own axis. All drawing here goes through it, so callers never work
    /// in pixels.
    /// </summary>
    static Rect ToScreen(Rect rect)
    {
        return new Rect(rect.x * ScaleX, rect.y * ScaleY, rect.width * ScaleX, rect.height * ScaleY);
    }

    //----------------------------------------
    // drawing: each returns the drawn rect in reference units, for hit tests
    //----------------------------------------
    public static Texture2D LoadImage(string name)
    {
        // A failed Resources.Load returns null and that null is cached as well, so a missing name
        // is looked up only once.
        Texture2D image;
        if (!images.TryGetValue(name, out image))
            images[name] = image = Resources.Load<Texture2D>(name);
        return image;
    }

    public static Rect DrawImage(Texture2D image)
    {
        // Centres the image on the reference screen; a result 75 units wide sits at x = (1024 -
        // 75) / 2 = 474.5.
        Vector2 size = ConvertSizeAspect(image);
        return DrawImage(new Vector2((REF_SCREEN_WIDTH - size.x) / 2, (REF_SCREEN_HEIGHT - size.y) / 2), image);
    }

    public static Rect DrawImage(Vector2 position, Texture2D image)
    {
        Vector2 size = ConvertSizeAspect(image);
        return DrawImage(new Rect(position.x, position.y, size.x, size.y), image);
    }

    /// <summary>
    /// A null image draws nothing, but the rect is still returned, so hit areas keep working before
    /// an image is loaded.
    /// </summary>
    public static Rect DrawImage(Rect rect, Texture2D image)
    {
        if (image != null)
            GUI.DrawTexture(ToScreen(rect), image);
        return rect;
    }

    public static Rect DrawImage(Rect rect, Texture2D image, Rect texCoords, bool alphaBlend)
    {
        // texCoords are normalized texture coordinates, so (0, 0, 1/3, 1/2) picks one cell of a 3
        // by 2 sheet.
        GUI.DrawTextureWithTexCoords(ToScreen(rect), image, texCoords);
        return rect;
    }

    /// <summary>
    /// Same as DrawImage(position, image), because the aspect correction already happens in
    /// ConvertSizeAspect.
    /// </summary>
    public static Rect DrawImageRetainAspectRatio(Vector2 position, Texture2D image)
    {
        return DrawImage(position, image);
    }

    public static Rect DrawImageRetainAspectRatio(Rect rect, Texture2D image)
    {
        return DrawImage(ConvertRectAspect(rect), image);
    }

    /// <summary>
    /// Uses the image's pixel size directly as reference units, so each axis is scaled on its own
    /// and the image stretches on screens that are not 4:3.
    /// </summary>
    public static Rect DrawImageRetainHotizonalRatio(Vector2 position, Texture2D image)
    {
        return DrawImage(new Rect(position.x, position.y, image.width, image.height), image);
    }

    /// <summary>
    /// GUI.color applies to every later GUI call in the frame, so the previous colour is restored
    /// right after the single tinted draw.
    /// </summary>
    public static Rect DrawTransparentImage(Rect rect, Texture2D image, Rect texCoords, float alpha)
    {
        Color color = GUI.color;
        GUI.color = new Color(color.r, color.g, color.b, alpha);
        DrawImage(rect, image, texCoords, true);
        GUI.color = color;
        return rect;
    }

    // Nothing is rendered here, so a turned image keeps its rect; the view only sets the turn.
    public static Rect DrawImageRotate90(MonoBehaviour view, Rect rect, Texture2D image, Rect texCoords) { return DrawImage(rect, image, texCoords, true); }
    public static Rect DrawImageRotate180(MonoBehaviour view, Rect rect, Texture2D image, Rect texCoords) { return DrawImage(rect, image, texCoords, true); }
    public static Rect DrawImageRotate270(MonoBehaviour view, Rect rect, Texture2D image, Rect texCoords) { return DrawImage(rect, image, texCoords, true); }

    public static void DrawQuad(Rect rect, Color color)
    {
        // Saved and restored for the same reason as in DrawTransparentImage.
        Color previous = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(ToScreen(rect), quad);
        GUI.color = previous;
    }

    /// <summary>
    /// The lines are one reference unit thick, so a horizontal line is ScaleY pixels thick and a
    /// vertical line ScaleX pixels.
    /// </summary>
    public static void DrawHorizontalLine(int y, Color color) { DrawQuad(new Rect(0, y, REF_SCREEN_WIDTH, 1), color); }
    public static void DrawVerticalLine(int x, Color color) { DrawQuad(new Rect(x, 0, 1, REF_SCREEN_HEIGHT), color); }

    // The frame around the medium rectangle ad at the top left; returns its close button.
    public static Rect DrawAdMobMidiumFrame()
    {
        // MediumRectangle is the 300x250 ad size, used here as reference units after the density
        // factor; with androidDensity 2 the frame covers (0, 0, 600, 500).
        Vector2 size = new Vector2(AdSize.MediumRectangle.Width, AdSize.MediumRectangle.Height) * androidDensity;
        DrawImage(new Rect(0, 0, size.x, size.y), LoadImage("ad_frame"));
        Texture2D close = LoadImage("ad_close");
        // The close image sits flush with the frame's top-right corner, and its rect is what
        // callers hit-test.
        return DrawImage(new Vector2(size.x - close.width, 0), close);
    }

    public static void DrawLabel(Rect rect, string text)
    {
        DrawLabel(rect, text, Color.white, 20, TextAnchor.UpperLeft);
    }

    public static void DrawLabel(Rect rect, string text, Color color, int fontSize, TextAnchor anchor)
    {
        GUI.Label(ToScreen(rect), text, Style(color, fontSize, anchor));
    }

    public static void DrawLabelX(Rect rect, string text, Color color, int fontSize, TextAnchor anchor)
    {
        DrawLabel(rect, text, color, fontSize, anchor);
    }

    // Text wrapped to the rect's width.
    public static void DrawBox(Rect rect, string text, Color color, int fontSize)
    {
        // Style builds a fresh style on each call, so turning on wordWrap here affects no other
        // label.
        GUIStyle style = Style(color, fontSize, TextAnchor.UpperLeft);
        style.wordWrap = true;
        GUI.Label(ToScreen(rect), text, style);
    }

    public static string DrawTextFieldRetainAspectRatio(Rect rect, string text, int maxLength, GUIStyle style)
    {
        // GUI.TextField returns the edited text; the caller must store it and pass it back on the
        // next frame, or the typing is lost.
        return GUI.TextField(ToScreen(ConvertRectAspect(rect)), text, maxLength, style);
    }

    public static string DrawPasswordFieldRetainAspectRatio(Rect rect, string password, int maxLength, GUIStyle style)
    {
        // Shows one '*' per character, while the returned string holds the real text.
        return GUI.PasswordField(ToScreen(ConvertRectAspect(rect)), password, '*', maxLength, style);
    }

    /// <summary>
    /// A new style on each call, so no style state is shared between draws; the size goes through
    /// ConvertedFontSize.
    /// </summary>
    static GUIStyle Style(Color color, int fontSize, TextAnchor anchor)
    {
        GUIStyle style = new GUIStyle();
        style.fontSize = ConvertedFontSize(fontSize);
        style.alignment = anchor;
        style.normal.textColor = color;
        return style;
    }
}

/// <summary>
/// Values stored in Root.language; only LANG_CHINESE selects the Chinese text tables.
/// </summary>
public class LANGUAGE_LIST
{
    public const int LANG_NOT_SET = 0;
    public const int LANG_CHINESE = 1;
    public const int LANG_ENGLISH = 2;
}

/// <summary>
/// A modal message box with zero to two image buttons. The host calls Draw during OnGUI and
/// Released on each touch release. The delegate gets the index of the touched button within the
/// buttons list, which matches DIALOG_RESULT only when the cancel and OK pair is shown.
/// </summary>
public class DialogView
{
    public delegate void ProcessExitDelegate(DialogView dialog,int button);

    // The button index the delegate gets: the left (cancel) button, then the right (OK) one.
    public enum DIALOG_RESULT { BUTTON_NO = 0, BUTTON_YES = 1 }
    private ProcessExitDelegate exitDelegate;
    private string msg;
    private List<Texture2D> buttons;
    public string tag = string.Empty;

    /// <summary>
    /// Parallel to msgs_en. A msgId constructor picks msgs[msgId] when Root.language is Chinese and
    /// msgs_en[msgId] otherwise, so both arrays must keep the same order and length.
    /// </summary>
    public static string[] msgs = {
                        "您尚未登入。登入系統，可享用更多的服務！",
                        "連線中,請稍候...",
                        "連線成功！帳號為：",
                        "無法連接伺服器！",
                        "確定結束遊戲?",
                        "註冊成功！",
                        "暱稱為xxx，你要自訂嗎？"                    
                        };

    public static string[] msgs_en = {
                        "You are now using guest account. Do you want to login and get more features?",
                        "Connecting…",
                        "Connected with account: ",
                        "Cannot connect to server!",
                        "Really want to leave ?",
                        "Register successful",
                        "Change nickname xxxx ?"
                        };

    public DialogView(string msg,ProcessExitDelegate _delegate)
	{
		this.msg = msg;
        this.exitDelegate = _delegate;
        // Cancel comes first and OK second, matching BUTTON_NO = 0 and BUTTON_YES = 1.
        buttons = new List<Texture2D>() 
        { 
            Root.LoadImage("ask_exit_cancel"),
            Root.LoadImage("ask_exit_ok") 
        };
	}

    public DialogView(int msgId, ProcessExitDelegate _delegate)
        :this( Root.language == Root.LANGUAGE_ZH_CHT ? msgs[msgId] : msgs_en[msgId], _delegate)
    {
        
    }

    /// <summary>
    /// Appends msg to the table text; msgId 2 with an account name shows the connected-with line
    /// followed by that name.
    /// </summary>
    public DialogView(int msgId,string msg, ProcessExitDelegate _delegate)
        : this((Root.language == Root.LANGUAGE_ZH_CHT ? msgs[msgId] : msgs_en[msgId]) + msg, _delegate)
    {

    }

    /// <summary>
    /// With only confirmButton set, the OK image sits at index 0, so its press reaches the delegate
    /// as 0, the same value as BUTTON_NO.
    /// </summary>
    public DialogView(string msg, ProcessExitDelegate _delegate, 
                        bool cancelButton, bool confirmButton)
	{
		this.msg = msg;
        this.exitDelegate = _delegate;
        buttons = new List<Texture2D>();
        if (cancelButton)
        {
            buttons.Add(Root.LoadImage("ask_exit_cancel"));
        }
        if (confirmButton)
        {
            buttons.Add(Root.LoadImage("ask_exit_ok"));
        }
	}

    public DialogView(int msgId, ProcessExitDelegate _delegate,
                        bool cancelButton, bool confirmButton)
        :this(Root.language == Root.LANGUAGE_ZH_CHT ? msgs[msgId] : msgs_en[msgId], _delegate,
                cancelButton, confirmButton)
    {
        
    }

    public DialogView(int msgId, string msg, ProcessExitDelegate _delegate,
                        bool cancelButton, bool confirmButton)
        : this(Root.language == Root.LANGUAGE_ZH_CHT ? msgs[msgId] + msg : msgs_en[msgId] + msg, _delegate,
                cancelButton, confirmButton)
    {

    }

    /// <summary>
    /// Uses the caller's list as given, and its order fixes the indices reported to the delegate.
    /// </summary>
    public DialogView(string msg,List<Texture2D> buttons, ProcessExitDelegate _delegate)
	{
		this.msg = msg;
		this.exitDelegate=_delegate;
        this.buttons = buttons;
	}

    public DialogView(int msgId, List<Texture2D> buttons, ProcessExitDelegate _delegate)
        :this( Root.language == Root.LANGUAGE_ZH_CHT ? msgs[msgId] : msgs_en[msgId], buttons, _delegate)
    {
		
	}

    /// <summary>
    /// Filled by Draw and read by Released, so a release before the first Draw hits nothing.
    /// </summary>
    private List<Rect> rectButtons = new List<Rect>();

    public void Draw()
    {
        Texture2D imgBoard = Root.LoadImage("ask_board");
        Vector2 boardSize = new Vector2(imgBoard.width, imgBoard.height);
        // boardSize is in reference units and boardSize2 in screen pixels, the unit that CalcSize
        // measures text in.
        Vector2 boardSize2 = Root.GetDrawSizeRatainAspect(imgBoard);

        int fontSize = Root.language == Root.LANGUAGE_ZH_CHT ? 24 : 20;
        GUIStyle style = new GUIStyle();        
        style.fontSize = Root.ConvertedFontSize(fontSize);

        // The style's font size is already in pixels, so msgSize is in pixels as well.
        Vector2 msgSize = style.CalcSize(new GUIContent(msg));
        

        //if message is too long, expand the window size
        if (msgSize.x > boardSize2.x - 40)
        {
            // Leaves 40 pixels of margin on each side. RecoverPointAspect converts the widened
            // size back to reference units; the height comes back as the image's own height, since
            // boardSize2.y was that height times ScaleY.
            boardSize2.x = msgSize.x + 80f;
            boardSize = Root.RecoverPointAspect(boardSize2);

        }

        float x = (Root.REF_SCREEN_WIDTH - boardSize.x) / 2;
        float y = (Root.REF_SCREEN_HEIGHT -  boardSize.y) / 2;

        Rect rect = new Rect(x,y, boardSize.x, boardSize.y);

        Root.DrawImageRetainAspectRatio(rect, imgBoard);
        // Without buttons, the text is centred over the whole board height; with buttons, over its
        // top 100 units.
        Root.DrawLabel(new Rect(x,y,boardSize.x, buttons.Count == 0? imgBoard.height : 100),msg,
                        Color.white, fontSize, TextAnchor.MiddleCenter);

        if (buttons.Count == 0)
        {
            return;
        }
         
        Texture2D imgButton = buttons[0];
        // The button row is placed 20 units above the bottom of the image's own height, using the
        // first button's height for every button.
        float y2 = y + imgBoard.height - imgButton.height - 20;

        // Cleared only when there are buttons to lay out; each such Draw rebuilds the hit rects
        // from the current layout.
        rectButtons.Clear();
        

        if (buttons.Count == 2)
        {
            float x2 = (x + 40);
            rectButtons.Add(Root.DrawImageRetainAspectRatio(new Vector2(x2, y2), buttons[0]));
            // The right button is inset 40 units from the right edge, measured with the first
            // button's width.
            x2 = (x + boardSize.x - imgButton.width - 40);
            rectButtons.Add(Root.DrawImageRetainAspectRatio(new Vector2(x2, y2), buttons[1]));

        }
        else if (buttons.Count == 1)
        {
            float x2 = (x + (boardSize.x - imgButton.width) / 2);
            rectButtons.Add(Root.DrawImageRetainAspectRatio(new Vector2(x2, y2), buttons[0]));

        }
    }
    /// <summary>
    /// position is in reference units, as returned by Root.AdjustedScreenPos. The first rect that
    /// contains it wins and the loop stops, so one release fires the delegate at most once.
    /// </summary>
    public void Released(Vector2 position)
    {
        for (int i = 0; i < rectButtons.Count; i++)
        {
            if (rectButtons[i].Contains(position))
            {
                Root.ClickSound();
                exitDelegate(this, i);
                break;
            }
        }
    }


}

/// <summary>
/// A dice-rolling screen driven by stage: 0 idle, 1 portraits sliding out, 2 dice tumbling, 3
/// finished or waiting. A Start method must run first, since it sets the players, targets and
/// delegate. The delegate gets exit code 0 with the three dice values when the roll ends, or -1
/// with null when the player leaves.
/// </summary>
public class DicingView : MonoBehaviour
{
    public delegate void ProcessDicingCompleteDelegate(int exitCode, int[] diceValue);

    Vector2 originTouchPos;
    int theme;

    /// <summary>
    /// Indexes 0 to 3 are the bottom, left, top and right seats, matching players[i].
    /// </summary>
    Vector2[] movingPos=new Vector2[4];
    Vector2[] moveTarget=new Vector2[4];
    Vector2[] movingPace=new Vector2[4];
    Vector2[] dicePos=new Vector2[3];
    /// <summary>
    /// Each value from 0 to 5 is a cell of the 3 by 2 dice_ani sheet, not a pip count.
    /// </summary>
    int[] diceValue=new int[3];

    /// <summary>
    /// Frame counts: MOVING_TICK steps for the portraits and DICING_TICK for the tumble.
    /// </summary>
    static int MOVING_TICK = 20;
    static int DICING_TICK = 50;

    List<PlayerEntity> players;
    
    Rect rectExit;

    public int stage=0;
    int movingTick=0;
    Rect dicingBound;
    int dicingTick = 0;

    ProcessDicingCompleteDelegate dicingCompleteDelegate;
    bool onlineMode = false;

    DialogView dialog;
    int matches;

    	// Use this for initialization
	void Start () {
        print("DicingView start!");
        // theme picks the background bg_w(theme + 1) in OnGUI; a missing key reads as 0, which
        // gives bg_w1.
        theme = Root.ReadInt("theme");

	}
	
	// Update is called once per frame
	void Update () {
        // Input.mousePosition counts y from the bottom while GUI counts from the top, so y is
        // flipped before scaling to reference units.
        originTouchPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        Vector2 position = Root.AdjustedScreenPos(originTouchPos);

        // Down, up and held are exclusive within a frame here, and only Released has an effect.
        if (Input.GetMouseButtonDown(0))
        {
            Pressed(position);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Released(position);
        }
        else if (Input.GetMouseButton(0))
        {
            Moved(position);
        }


        switch (stage)
        {
            case 1:  //moving to position
                // Because of the post-decrement, a start of 20 passes the test for 20 down to 0,
                // so the paces are added 21 times before the dice are set up.
                if (movingTick-- >= 0)
                {
                    //update moving position
                    for(int i=0; i<4; i++)
                    {
                        movingPos[i] += movingPace[i];
                    }
                }
                else
                {
                    //prepare to dice
                    Texture2D dice = Root.LoadImage("dice_ani");
                    float w = dice.width / 3;
                    float h = dice.height / 2;

                    // Dice start inside a margin of at most a quarter of the screen, or less when
                    // the portrait is smaller: with a 100x100 portrait, xFrom = min(256, 100) =
                    // 100 and rangeX = 1024 - 200 - w.
                    float xFrom = Mathf.Min(Root.REF_SCREEN_WIDTH / 4, dicingBound.x);
                    float yFrom = Mathf.Min(Root.REF_SCREEN_HEIGHT / 4, dicingBound.y);
                    
                    int rangeX = (int)(Root.REF_SCREEN_WIDTH - xFrom * 2 - w);
                    int rangeY = (int)(Root.REF_SCREEN_HEIGHT - yFrom * 2 - h);

                    System.Random randomX = new System.Random();
                    for (int i = 0; i < 3; i++)
                    {
                        // Next() is never negative, so x runs from xFrom to xFrom + rangeX - 1.
                        float x = xFrom + randomX.Next() % rangeX; 
                        float y = yFrom + randomX.Next() % rangeY;
                        dicePos[i] = new Vector2(x, y);
                        diceValue[i] = randomX.Next() % 6;
                    }

                    dicingTick = DICING_TICK;
                    stage++;
                }
                break;
            case 2:  // dicing in turn
                Debug.Log("Dicing:" + dicingTick);
                // While the counter is at least 10, each die jumps by Next() % t - t / 2 and shows
                // a random face; at t = 50 the jump is -25 to 24. During the last ten frames the
                // dice stay still.
                if (dicingTick >= 10)
                {
                    System.Random random = new System.Random();
                    for (int i = 0; i < 3; i++)
                    {
                        dicePos[i].x += random.Next() % dicingTick - dicingTick / 2;
                        dicePos[i].y += random.Next() % dicingTick - dicingTick / 2;
                        diceValue[i] = random.Next() % 6;
                    }

                }
                // At zero the result is reported once and stage moves to 3, where Update stops
                // animating.
                if (dicingTick > 0)
                {
                    dicingTick--;
                }
                else
                {
                    Debug.Log("calling dicingCompleteDelegate");
                    dicingCompleteDelegate(0, diceValue);
                    
                    stage++;
                }
                break;

        }
	
	}


    /// <summary>
    /// Starts at stage 3 with fresh random dice and no animation. Update never reaches stage 2 on
    /// this path, so the delegate is called only through the exit or leave paths. StartDice must
    /// run first, because the dice margin reads dicingBound.
    /// </summary>
    public void StartDiceNextGame(int matches, List<PlayerEntity> players, ProcessDicingCompleteDelegate _delegate)
    {
        this.matches = matches;
        onlineMode = true;
        StartDice(players, _delegate);
        
        //skip animation
        this.stage = 3;

        //init the dice value
        Texture2D dice = Root.LoadImage("dice_ani");
        float w = dice.width / 3;
        float h = dice.height / 2;

        float xFrom = Mathf.Min(Root.REF_SCREEN_WIDTH / 4, dicingBound.x);
        float yFrom = Mathf.Min(Root.REF_SCREEN_HEIGHT / 4, dicingBound.y);

        int rangeX = (int)(Root.REF_SCREEN_WIDTH - xFrom * 2 - w);
        int rangeY = (int)(Root.REF_SCREEN_HEIGHT - yFrom * 2 - h);

        System.Random randomX = new System.Random();
        for (int i = 0; i < 3; i++)
        {
            float x = xFrom + randomX.Next() % rangeX;
            float y = yFrom + randomX.Next() % rangeY;
            dicePos[i] = new Vector2(x, y);
            diceValue[i] = randomX.Next() % 6;
        }
        
        dicingTick = DICING_TICK;

    }

    /// <summary>
    /// Same as StartDice, but marks the session online, which adds the waiting text and the quit
    /// warning.
    /// </summary>
    public void StartDice_online(List<PlayerEntity> players, ProcessDicingCompleteDelegate _delegate)
    {
        onlineMode = true;
        StartDice(players,_delegate);
    }

    /// <summary>
    /// Portraits start at the screen centre and head to the four edges, stopping half a portrait in
    /// from each.
    /// </summary>
    public void StartDice(List<PlayerEntity> players, ProcessDicingCompleteDelegate _delegate)
    {
        this.players = players;
        dicingCompleteDelegate = _delegate;
        float centerX = Root.REF_SCREEN_WIDTH / 2;
        float centerY = Root.REF_SCREEN_HEIGHT / 2;

        //init moving position
        for (int i = 0; i < 4; i++)
        {
            movingPos[i] = new Vector2(centerX, centerY);
        }


        //setting moving destination
        Texture2D ai0 = Root.LoadImage("ai_0");
        // The ai_0 image sets the portrait size for every seat, including the photos of the other
        // players.
        moveTarget[0] = new Vector2(centerX, Root.REF_SCREEN_HEIGHT - ai0.height / 2);
        moveTarget[1] = new Vector2(ai0.width / 2, centerY);
        moveTarget[2] = new Vector2(centerX, ai0.height / 2);
        moveTarget[3] = new Vector2(Root.REF_SCREEN_WIDTH - ai0.width / 2, centerY);

        //setting moving pace
        float distX = (centerX - moveTarget[1].x) / MOVING_TICK;
        float distY = (centerY - moveTarget[2].y) / MOVING_TICK;
        movingPace[0] = new Vector2(0, distY);
        movingPace[1] = new Vector2(-distX, 0);
        movingPace[2] = new Vector2(0, -distY);
        movingPace[3] = new Vector2(distX, 0);

        //setting counter
        movingTick = MOVING_TICK;

        //setting dicing
        dicingBound = new Rect(ai0.width, ai0.height,
                                Root.REF_SCREEN_WIDTH - ai0.width, Root.REF_SCREEN_HEIGHT - ai0.height);
        // Setting stage last starts the slide on the next Update.
        stage = 1;

    }



    void OnGUI()
    {
        // The background is drawn in raw pixels over the whole screen, not through Root's scaling.
        Texture2D bg = Root.LoadImage("bg_w" + (theme + 1));
        GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), bg);

        Texture2D aiPlayer0 = Root.LoadImage("ai_0");
        
        float w = aiPlayer0.width;
        float h = aiPlayer0.height;

        //draw photos
        if (stage > 1)
        {
            // After the slide, the portraits sit at their targets. Seat 0 always uses its photo;
            // the others use the downloaded photo when imageFile starts with http and a resource
            // image otherwise.
            for (int i = 0; i < 4; i++)
            {
                aiPlayer0 = i == 0 ? players[0].photo :
                    (players[i].imageFile.StartsWith("http") ? players[i].photo : Root.LoadImage(players[i].imageFile));

                Rect rect = new Rect(moveTarget[i].x - w / 2, moveTarget[i].y - h / 2, w, h);
                if (aiPlayer0 != null)
                {
                    Root.DrawImage(rect, aiPlayer0, new Rect(0f, 0f, 1f, 1f), true);
                }
                Root.DrawLabel(new Rect(rect.x, rect.y + rect.height + 2f, rect.width, 60f), players[i].username);
            }
        }

        switch (stage)
        {
            case 1:

                for (int i = 0; i < 4; i++)
                {
                    aiPlayer0 = i == 0 ? players[0].photo :
                        (players[i].imageFile.StartsWith("http") ? players[i].photo : Root.LoadImage(players[i].imageFile));

                    Rect rect = new Rect(movingPos[i].x - w / 2, movingPos[i].y - h / 2, w, h);
                    if (aiPlayer0 != null)
                    {
                        Root.DrawImage(rect, aiPlayer0, new Rect(0f, 0f, 1f, 1f), true);
                        Root.DrawLabel(new Rect(rect.x, rect.y + rect.height + 2f, rect.width, 60f), players[i].username);
                    }

                    Root.DrawLabel(new Rect(rect.x, rect.y + rect.height + 2f, rect.width, 60f), players[i].username);
                }


                break;
            case 2:
            case 3:
                // Stages 2 and 3 both draw the dice, so the final faces stay visible after the
                // delegate has been called.
                Texture2D dice = Root.LoadImage("dice_ani");
                float w2 = dice.width / 3;
                float h2 = dice.height / 2;

                //draw dice with predesinated position
                
                for (int i = 0; i < 3; i++)
                {
                    // A value v picks column v % 3 and row v / 3, so v = 4 reads the cell at (1/3,
                    // 1/2).
                    float tileX = 1f / 3 * (diceValue[i] % 3);
                    float tileY = 1f / 2 * (diceValue[i] / 3);

                    Rect srect = new Rect(tileX, tileY, 1f / 3, 1f / 2);
                    Rect drect = new Rect(dicePos[i].x, dicePos[i].y, w2, h2);

                    Root.DrawImage(drect, dice, srect, true);
                }

                if (onlineMode)
                {
                    string msg = Root.language == Root.LANGUAGE_ZH_CHT ? "等待其它玩家..." : "Waiting for a moment...";
                    Rect r = new Rect(0, Root.REF_SCREEN_HEIGHT / 2, Root.REF_SCREEN_WIDTH, 30f);
                    Root.DrawLabel(r, msg, new Color(0.7f, 0.7f, 0.7f),24, TextAnchor.MiddleCenter);
                }
                
                break;
        }


        //draw exit button
        Texture2D menuBar = Root.LoadImage("i_menu");
        Vector2 imgSize = Root.ConvertSizeAspect(menuBar);

        float xPos = Root.REF_SCREEN_WIDTH - imgSize.x;

        // rectExit is refreshed every frame, so Released tests against the last drawn position.
        rectExit = Root.DrawImage(new Vector2(xPos, 0f), menuBar);

        if (dialog != null)
        {
            // Drawn last so the dialog sits above the table and the exit button.
            dialog.Draw();
        }
    }

    private void Pressed(Vector2 position)
    {
        
    }

    private void Released(Vector2 position)
    {
        // The dialog sees the release first, but the exit test below still runs.
        if (dialog != null)
        {
            dialog.Released(position);
        }


        if (rectExit.Contains(position))
        {
            Root.ClickSound();
            // The penalty warning appears only online, while matches + 1 is below
            // Room.MATCH_GAMES; otherwise the exit reports -1 at once. matches is set only by
            // StartDiceNextGame.
            if (onlineMode && matches + 1 < Room.MATCH_GAMES)
            {
                dialog = new DialogView(Root.language == Root.LANGUAGE_ZH_CHT ? "中途離開懲罰3威幣，並且影響其他玩家，確定離開？" : "Quit now will be punished with 3 ZenviNo, do you really want to quit?",
                            QuitDialogCallback, true, true);
            }
            else
            {
                dicingCompleteDelegate(-1, null);
            }
        }


    }



    private void Moved(Vector2 position)
    {
        
    }

    /// <summary>
    /// Shows a single OK button, reported as index 0; DialogCallback ignores the index and always
    /// ends with -1.
    /// </summary>
    public void PlayerLeave(string msg)
    {
        dialog = new DialogView(msg, DialogCallback, false, true);
    }

    private void DialogCallback(DialogView dialog, int button)
    {
        dicingCompleteDelegate(-1, null);
        this.dialog = null;
    }

    private void QuitDialogCallback(DialogView dialog, int button)
    {
        // Only the right (OK) button, index 1, leaves; either choice closes the dialog.
        if (button == (int)DialogView.DIALOG_RESULT.BUTTON_YES)
        {
            dicingCompleteDelegate(-1, null);
        }
        this.dialog = null;
    }
}

/// <summary>
/// Draws the seat on the right edge from its PlayerEntity's hand, at fixed reference coordinates
/// near x 1024, mostly stacked from top to bottom. The host must call Update each frame so the
/// calling badge expires. It must call DrawGameover once the round ends so that DrawSite switches
/// to the revealed layout.
/// </summary>
public class EastSiteView {

    /// <summary>
    /// Only the size is used as given; DrawPhoto moves x so that the photo, after aspect
    /// correction, touches the right edge.
    /// </summary>
    Rect rectPhoto = new Rect(946, 85, 76, 79);

    float cardPosX = 956;
    float cardPosY = 185;

    /// <summary>
    /// Number of frames a calling badge stays up; DrawCalling zooms it in over the first ten.
    /// </summary>
    private static int CALLING_TICK=30;
    MonoBehaviour parentObject;
    PlayerEntity player;
    MJCommand calling;
    int callTick;
    bool gameover;
    /// <summary>
    /// Captured at construction; its lists are read on every draw, so their current contents are
    /// what appears.
    /// </summary>
    MJHand myHand;
    bool isDealer;
    public Rect rectInfo;

    public EastSiteView(MonoBehaviour parentObject, PlayerEntity player, bool isDealer)
    {
        this.parentObject = parentObject;
        this.player = player;
        myHand = player.currentHand;
        this.isDealer = isDealer;
    }

    public void ShowCalling(MJCommand action)
    {
        MonoBehaviour.print("EastSiteView ShowCalling:"+action.actionCode);
        calling = action;
        callTick = CALLING_TICK;
    }

    /// <summary>
    /// Must run once per frame. The badge clears when the counter reaches 0, and a counter already
    /// at 0 does nothing.
    /// </summary>
    public void Update()
    {
        if (callTick > 0)
        {
            if(--callTick == 0){
                calling = null;
            }


        }
    }

    public void DrawDealing(int count)
    {
        DrawPhoto();

        if (count > 0) {
            
            // Face-down tiles are centred vertically with 52 units kept below; 13 tiles 30 units
            // high start at (768 - 390 - 52) / 2 = 163.
            float wh = CardView.GetEastStandHideViewSize().y;
            int limit = Mathf.Min(count, myHand.myCards.Count);
            float ty = (Root.REF_SCREEN_HEIGHT - wh * limit - 52) / 2;
            for (int i = 0; i < limit; i++)
            {
                Vector2 pos = new Vector2(cardPosX, ty);
                CardView.DrawAsEastStand(pos);
                ty += wh;
            }
        }
    }

    public void DrawGameover()
    {
        // Runs once: the first winning card moves to the end of the list, so the revealed layout
        // shows it first. The break right after changing the list stops foreach from going on over
        // a modified collection, which would throw.
        if (!gameover)
        {
            foreach (Card c in myHand.myCards)
            {
                if (c.win)
                {
                    myHand.myCards.Remove(c);
                    myHand.myCards.Add(c);
                    break;
                }
            }
        }
        // Nothing in this class sets it back to false, so it holds for the life of this view.
        gameover = true;

    }

    public void DrawSite()
    {
        DrawPhoto();
        
        //draw tricks
        float xTricksEachLine = CardView.GetHorizontalLaidSize().x *2 + 2;
        // Melds sit at x 882 while there are at most three. With more, or at game over, two
        // columns are packed against the right edge, the first one two laid widths plus 2 units in
        // from it.
        float xInitPos = myHand.tricks.Count > 3 || gameover ? Root.REF_SCREEN_WIDTH - xTricksEachLine : 882;        
        float xFlowerPos = xInitPos - CardView.GetHorizontalFlowerSize().x - 2;
        // The melds start 147 units down, raised by half of SouthSiteView.adSize.y.
        float yInitPos = 147 - SouthSiteView.adSize.y / 2; 
        float trickSpace = 45;
        // draw first 3 lines
        for (int i = 2; i >= 0; i--)
        {
            // Each of the three slots takes three tiles spaced 45 units apart plus a 4-unit gap.
            // An empty slot still reserves its 135 units, so later melds keep their place.
            if (i < myHand.tricks.Count)
            { 
                // j runs from 2 to 0, so the meld's last tile is drawn on top.
                for (int j=2; j>=0; j--)
                {
                    CardView.DrawAsEastLaid(parentObject, myHand.tricks[i][j], new Vector2(xInitPos, yInitPos));
                    yInitPos += trickSpace;
                }
                if (myHand.tricks[i].Count == 4){
                    // After the loop, yInitPos is 135 units past the slot's start, so subtracting
                    // 90 lands on the middle tile; the fourth tile of a four-card meld is drawn
                    // over it, 16 units higher.
                    CardView.DrawAsEastLaid(parentObject, myHand.tricks[i].Last(), new Vector2(xInitPos, yInitPos - trickSpace*2- 16));
                }


                // The marker is named by the player value of the meld's last card and centred in
                // the middle tile's 45-unit row.
                Texture2D xiaoZhu = Root.LoadImage("by_" + myHand.tricks[i].Last().player);
                Vector2 xzSize = Root.ConvertSizeAspect(xiaoZhu);
                float yy = yInitPos - trickSpace*2 + (trickSpace - xzSize.y)/2;
                
                if (myHand.tricks[i].Count == 4)
                {
                    yy -= 16;
                }
                Root.DrawImage(new Vector2(xInitPos - 6, yy), xiaoZhu);
            }
            else
            {
                yInitPos += trickSpace * 3;
            }
            //the tirck number is 4, inverse dir
            
            yInitPos += 4;
        }


        
        //draw last 3 lines
        if (myHand.tricks.Count > 3)
        {
            // The second column starts one laid width plus 2 to the right, back at the top, and
            // holds melds 3 to 5.
            xInitPos += CardView.GetHorizontalLaidSize().x + 2;
            yInitPos = 147 - SouthSiteView.adSize.y / 2;
           
            for (int i = 5; i >= 3; i--)
            {
                if (i < myHand.tricks.Count)
                {
                    for (int j = 2; j >= 0; j--)
                    {
                        CardView.DrawAsEastLaid(parentObject, myHand.tricks[i][j], new Vector2(xInitPos, yInitPos));
                        yInitPos += trickSpace;
                    }
                    if (myHand.tricks[i].Count == 4)
                    {
                        CardView.DrawAsEastLaid(parentObject, myHand.tricks[i].Last(), new Vector2(xInitPos, yInitPos - trickSpace*2- 16));
                    }

                    Texture2D xiaoZhu = Root.LoadImage("by_" + myHand.tricks[i].Last().player);
                    Vector2 xzSize = Root.ConvertSizeAspect(xiaoZhu);
                    float yy = yInitPos - trickSpace*2 + (trickSpace - xzSize.y) / 2;
                    if (myHand.tricks[i].Count == 4)
                    {
                        yy -= 16;
                    }
                    Root.DrawImage(new Vector2(xInitPos - 6, yy), xiaoZhu);
                }
                else
                {
                    yInitPos += trickSpace * 3;
                }
                //the tirck number is 4, inverse dir
                yInitPos += 4;

            }
        }
        //if animation not done, draw it
        if (!gameover)
        {
            float wh = CardView.GetEastStandHideViewSize().y;
            float cardY = cardPosY;
            //if card is 2, 5 or 8, move down the stand view
            if (myHand.myCards.Count % 3 != 2)
            {
                // A hand of 13 starts one tile lower than a hand of 14, since 14 % 3 == 2 keeps
                // the top slot.
                cardY += wh;
            }
            for (int i =  0; i < myHand.myCards.Count; i++)
            {                
                Vector2 pos = new Vector2(cardPosX, cardY);
                CardView.DrawAsEastStand(pos);
                cardY += wh;
            }
            
        }else{ //in gameover mode, draw standing card as tricks

            // Revealed tiles: the last nine go in the outer column from y 170, and any earlier
            // ones in an inner column from y 147. With 14 cards startPos is 5, so indices 4 to 0
            // go inner and 13 to 5 outer.
            int startPos = myHand.myCards.Count - 9;
            //draw fist 9 cards

            if (startPos > 0)
            {
                float cy = 147;
                float cxS = Root.REF_SCREEN_WIDTH - CardView.GetHorizontalLaidSize().x - CardView.GetHorizontalLaidSize().x - 2 ;
                for (int i = startPos - 1; i >= 0; i--)
                {
                    CardView.DrawAsEastLaid(parentObject, myHand.myCards[i], new Vector2(cxS, cy));
                    cy += trickSpace;
                }
            }
            else
            {
                startPos = 0;
            }

            float cardX = Root.REF_SCREEN_WIDTH - CardView.GetHorizontalLaidSize().x;
            float cardY = 170;
            // Drawn from the end, so the winning card that DrawGameover moved last comes first, at
            // the top.
            for (int i = myHand.myCards.Count - 1; i >= startPos; i--)
            {
                
                //win card move forward
                if (myHand.myCards[i].win)
                {
                    // The winning tile is shifted up 8 units beside its red arrow, then the offset
                    // is taken back so later tiles keep the 45-unit step.
                    cardY -= 8;
                    
                }
                CardView.DrawAsEastLaid(parentObject, myHand.myCards[i], new Vector2(cardX, cardY));
                //win card has red arrow
                if (myHand.myCards[i].win)
                {
                    Texture2D xiaoZhu = Root.LoadImage("arr_red_" + myHand.myCards[i].player);
                    Vector2 xzSize = Root.ConvertSizeAspect(xiaoZhu);
                    float yy = cardY + (trickSpace - xzSize.y) / 2;
                    Root.DrawImage(new Vector2(cardX - 6, yy), xiaoZhu);
                    cardY += 8;
                }
                cardY += trickSpace;
            }
        }

        //draw flowers
        float flowerPosY = 506 - myHand.myFlowers.Count * 23;
        // The flower column ends at y 506 and grows upward by 23 units per flower, so two flowers
        // start at 460.
        foreach (Card card in myHand.myFlowers)
        {
            CardView.DrawAsEastFlower(parentObject, card, new Vector2(xFlowerPos, flowerPosY));
            flowerPosY += 23;
        }
        
        // The dealer badge shares the flowers' x and sits at y 218.
        DrawDealer(xFlowerPos);

        // Discard tiles are 55x36 before the aspect change of the width.
        Vector2 cardSize = Root.ConvertSizeAspect(new Vector2(55, 36));
        float xwidth = cardSize.x; 
        float yheight = cardSize.y;
        int seaInLine = 8;

        if (myHand.discardedPool.Count > 0)
        {
            // Inside this block, these locals hide the cardPosX and cardPosY fields.
            float cardPosY = 228 - SouthSiteView.adSize.y / 2; 
            float cardPosX = 774;
            float startPosX = cardPosX;

            // Columns of eight move left from x 774, and one column more than the full eights is
            // visited. k = j * 8 + (7 - i) fills each column from the bottom up: discard 0 is the
            // bottom of the first column and discard 8 the bottom of the next.
            for (int j = 0; j < myHand.discardedPool.Count / seaInLine + 1; j++)
            {
                float cardPos = cardPosY;
                for (int i = 0; i < seaInLine; i++)
                {
                    int k = j * seaInLine + (seaInLine - i - 1);
                    if (k < myHand.discardedPool.Count)
                    {
                        CardView.DrawAsEastSeaCard(parentObject, myHand.discardedPool[k], new Vector2(startPosX, cardPos));
                    }
                    cardPos += yheight;
                }
                startPosX -= xwidth;
            }
        }
    }

    private void DrawDealer(float x)
    {
        if (!isDealer)
        {
            return;
        }

        Texture2D dealer = Root.LoadImage("dealer");

        Root.DrawImage(new Vector2(x, 218) , dealer);
    }

    public void DrawCalling()
    {
        if (calling != null)
        {
            // Only the five actions in imageFileDictionary have a badge; any other action code
            // makes the lookup throw KeyNotFoundException.
            string imageFile = Root.imageFileDictionary[calling.actionCode];
            Texture2D callingImageFile = Root.LoadImage(imageFile);

            float ratio = 1f ;
            // The badge zooms in over the first ten frames: tick 30 gives 1/10, tick 25 gives 1/5
            // and tick 21 gives 1; from 20 down it stays full size.
            if (callTick > 20)
            {
                ratio = 1f / (callTick - CALLING_TICK + 10);
            }

            int tile = imageFile.Equals("star_1") ? 3 : 2;
            
            float w = callingImageFile.width / tile;
            float w2 = w * ratio;
            float h2 = callingImageFile.height * ratio;
            // The frame is centred on x 924 and vertically within the top 668 units, so the scaled
            // frame grows from that centre.
            float x = Root.REF_SCREEN_WIDTH - 100 - w2 / 2;
            float y = (Root.REF_SCREEN_HEIGHT - 100 - h2) / 2;
            Rect rect = new Rect(x, y, w2, h2);

            // The frame index from imageTileDictionary times the frame width picks the cell;
            // MJ_CHOW on star_2 takes x from 0 to 1/2.
            Rect tile2 = new Rect(1.0f / tile * Root.imageTileDictionary[calling.actionCode], 0, 1f / tile, 1);

            Root.DrawImage(rect, callingImageFile, tile2, true);


        }
    }

    private void DrawPhoto()
    { 
        //draw photo
        Rect rect = rectPhoto;
        
        Vector2 size = Root.ConvertSizeAspect(new Vector2(rectPhoto.width, rectPhoto.height));
        rect.x = Root.REF_SCREEN_WIDTH - size.x;
        
        
        // A loaded photo is reused, and a resource photo is loaded once and stored on the player.
        // An http photo that has not arrived draws nothing, and rectInfo keeps its previous rect.
        if (player.photo != null)
        {
            rectInfo = Root.DrawImage(rect, player.photo);
        }
        else if (!player.imageFile.StartsWith("http"))
        {
            Texture2D photo = Root.LoadImage(player.imageFile);
            player.photo = photo;
            rectInfo = Root.DrawImage(rect, photo);
        }

        // The name is drawn under the photo slot whether or not an image was drawn.
        Root.DrawLabel(new Rect(rect.x, rect.y + rect.height + 2f, rect.width, 60f), player.username);

    }
}
