/*
 * Runs the online lobby scene: it connects to the game service, pumps that connection every frame
 * and draws either the lobby (counts, player stats, open tables) or the waiting room of a joined
 * table, depending on the client state. Start picks the sign-in path and sets up an optional
 * bottom banner ad, which shifts the stats rows up. Update feeds taps and Escape to Released,
 * which acts on the rectangles OnGUI stored on the previous frame. Both Update and the launch
 * button move to the Room scene, and the roomLoaded flag makes sure only one of them does. Retry
 * and back prompts go through DialogCallback, which reloads this scene or returns to the title
 * scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;

using GoogleMobileAds.Api;

namespace com.nordetia.hkmahjong.online
{
    public class Lobby : MonoBehaviour
    {
        /// <summary>
        /// Seconds the master client must wait in a joined room before the start button can appear.
        /// </summary>
        static int WAIT_TIME = 60;

        private bool isAdFree = false;
        private BannerView bannerView;

        /// <summary>
        /// Together with myActorNumber, decides whether joining a listed table passes a stored
        /// actor number so the player takes back an earlier seat.
        /// </summary>
        public static string myRoomName = null;
		public static int myActorNumber = 0;

        /// <summary>
        /// Set once a move to the Room scene has begun, so Update and the launch button cannot both
        /// load it.
        /// </summary>
        bool roomLoaded = false;
        /// <summary>
        /// True from Start until the lobby is first reached. OnGUI uses it to show the connecting
        /// dialog and to tell a failed first connection apart from a later drop.
        /// </summary>
        bool connecting = false;

        /// <summary>
        /// Static so it outlives the scene. Set just before a deliberate exit so the disconnect
        /// that follows does not bring up a retry prompt. Start clears it again.
        /// </summary>
        static bool quitting = false;
        public static int site = 0;//0: not selected, 1: web, 2:facebook

        public static Player player;
        public static string email = null;
        public static string password = null;

        public static string fbProfile = null;
        public static string androidid = null;


        public string AppId;
        public MJ13GameClient gameClient;

        Rect rectMenu;

        Rect rectCreateRoom;
        Rect rectRandomJoin;
        /// <summary>
        /// Rebuilt on every lobby frame and keyed by the drawn rectangle, so a tap can be mapped
        /// back to the table drawn under it.
        /// </summary>
        Dictionary<Rect, RoomInfo> rooms = new Dictionary<Rect, RoomInfo>();

        Rect rectLaunch;

        private Vector2 originTouchPos;

        /// <summary>
        /// Players whose avatar has already been resolved (cached, downloading or default), so each
        /// is handled once per room visit. Cleared when leaving the room.
        /// </summary>
        List<ExitGames.Client.Photon.LoadBalancing.Player> photoRequested = new List<ExitGames.Client.Photon.LoadBalancing.Player>();

        /// <summary>
        /// Last state seen by OnGUI. It is updated only in the JoinedLobby and Disconnected cases,
        /// which lets a drop from the lobby be detected once.
        /// </summary>
        ClientState clientState;

        /// <summary>
        /// Banner height scaled by screen density. Set to zero when ad-free and subtracted from
        /// bottom-anchored positions.
        /// </summary>
        private float adHeight = AdSize.Banner.Height * Root.androidDensity;

        /// <summary>
        /// Reference-space y positions of the two stats rows at the bottom of the lobby. Start
        /// raises both by adHeight when a banner is shown.
        /// </summary>
        private float y0 = 678;
        private float y1 = 720;

        DialogView dialog;
        /// <summary>
        /// Set on the first Joined frame and cleared on leaving the room. The master's wait time is
        /// measured from it.
        /// </summary>
        DateTime? launchTimer;


        // Use this for initialization
        void Start()
        {
            Debug.Log("Lobby::Start");
            quitting = false;
			UnityEngine.Application.runInBackground = true;

            // Registers custom serializable types with Photon before any client is created, so
            // custom data can be sent and received.
            CustomTypes.Register();

            connecting = true;

            Debug.Log("Lobby::Start 1,Lobby.site=" + site);
            // Site 1 signs in with email and password, 2 with a Facebook profile, 3 with a device
            // id. Any other value creates no client here.
            if (site == 1)
            {
                MJ13GameClient.CreateMJ13GameClient(AppId, Lobby.player, email, password);
            }
            else if (site == 2)
            {
                MJ13GameClient.CreateMJ13GameClientWithFB(AppId, Lobby.player, fbProfile);
            }
            else if (site == 3)
            {
                MJ13GameClient.CreateMJ13GameClientWithDeviceId(AppId, Lobby.player, androidid);
            }
            Debug.Log("Lobby::Start 2");
            gameClient = MJ13GameClient.Instance;

            // Premium status of the signed-in account turns ads off. adHeight is then zero, so the
            // layout needs no offset.
            if (!isAdFree)
            {
                isAdFree = (Account.currentPlayer.isPremium);
            }

            if (isAdFree)
            {
                adHeight = 0;
            }

            if (!isAdFree)
            {
                bannerView = new BannerView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", AdSize.Banner, AdPosition.Bottom);

                AdRequest request = new AdRequest.Builder().Build();
                bannerView.LoadAd(request);
                bannerView.Show();
                // Example: with a banner height of 50 at density 2, adHeight is 100 and the rows
                // move from 678/720 to 578/620, above the banner.
                y0 = y0 - adHeight;
                y1 = y1 - adHeight;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (gameClient != null)
            {
                // Service must run every frame to send and dispatch network messages. State
                // changes and GameCanStart depend on it.
                gameClient.Service();
                // Another player (or the server) starting the game moves this client to the Room
                // scene. The banner is hidden first so it does not carry over.
                if (!roomLoaded && gameClient.GameCanStart)
                {
                    if (bannerView != null)
                    {
                        bannerView.Hide();
                        bannerView = null;
                    }
                    roomLoaded = true;
                    UnityEngine.Application.LoadLevel("Room");
                }
            }

            // Unity's mouse y counts up from the bottom. Flipping it gives the top-left origin
            // used by GUI rects, and AdjustedScreenPos then maps it into the reference layout.
            originTouchPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            Vector2 pos = Root.AdjustedScreenPos(originTouchPos);
            if (Input.GetMouseButtonDown(0))
            {
                this.Pressed(pos);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                this.Released(pos);
            }
            else if (Input.GetMouseButton(0))
            {
                this.Moved(pos);
            }

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                // Escape acts as a tap on the menu button's top-left corner, which Rect.Contains
                // counts as inside, so it runs the same back or leave action. An open dialog still
                // takes the tap first.
                Released(rectMenu.position);
            }
        }

        void OnApplicationQuit()
        {
            if (gameClient != null)
            {
                gameClient.Disconnect();
            }
        }

        void OnGUI()
        {
            if (Lobby.player != null)
            {
                // Refreshes the ad-free flag each frame from the player record. adHeight and the
                // row offsets were fixed in Start and are not recomputed here.
                isAdFree = (Lobby.player.isPremium);
            }

            Texture2D bgTex = Root.LoadImage("lobby_bg");
            //calculate stretched background rect
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), bgTex);

            Texture2D topTex = Root.LoadImage("lobby_top");
            Root.DrawImageRetainHotizonalRatio(new Vector2(0, 0), topTex);

            Texture2D logoImg = Root.LoadImage("lobby_logo");
            Root.DrawImage(new Vector2(0, 0), logoImg);

            Texture2D rightImg = Root.LoadImage("lobby_right");
            Root.DrawImageRetainHotizonalRatio(new Vector2(703, 83), rightImg);

            Texture2D bottomImg = Root.LoadImage("lobby_bottom-2");
            // The bottom strip sits above the banner because adHeight is subtracted from the
            // reference screen height.
            Root.DrawImageRetainHotizonalRatio(new Vector2(0, Root.REF_SCREEN_HEIGHT - bottomImg.height - adHeight), bottomImg);


            if (gameClient != null)
            {
                // A connecting dialog is created only when none is open, so an open retry prompt
                // is not replaced.
                if (connecting && gameClient.State != ClientState.JoinedLobby && (dialog == null))
                {
                    string msg = ((Root.language == Root.LANGUAGE_ZH_CHT) ? ("連線中，請稍候...") : ("Connecting..."));
                    dialog = new DialogView(msg, DialogCallback, false, false);
                    dialog.tag = "connecting";
                }

                switch (gameClient.State)
                {
                    case ClientState.JoinedLobby:
                        // Reaching the lobby removes only the connecting dialog. Any other dialog
                        // stays open.
                        if (dialog != null && dialog.tag.Equals("connecting"))
                        {
                            dialog = null;
                        }
                        connecting = false;
                        clientState = gameClient.State;
                        OnGUILobby();
                        break;
                    case ClientState.Joined:
                        OnGUIJoined();
                        break;
                    case ClientState.Disconnected:
                        Debug.Log("quitting=" + quitting);
                        Debug.Log("connecting=" + connecting);
                        Debug.Log("dialog=" + dialog);
                        // A disconnect triggered by backing out sets quitting, so no retry prompt
                        // is shown. Otherwise a prompt appears, in place of the connecting dialog,
                        // if the first connection failed or if the previous state was JoinedLobby.
                        if (!quitting)
                        {
                            if (connecting && (dialog == null || dialog.tag.Equals("connecting")))
                            {
                                gameClient.Booted();
                                string msg = ((Root.language == Root.LANGUAGE_ZH_CHT) ? ("連線失敗，重新嘗試?") : ("Disconnected! Try again?"));
                                dialog = new DialogView(msg, DialogCallback, true, true);
                            }
                            else if (clientState == ClientState.JoinedLobby)
                            {
                                gameClient.Booted();
                                string msg = ((Root.language == Root.LANGUAGE_ZH_CHT) ? ("連線失敗，重新嘗試?") : ("Disconnected! Try again?"));
                                dialog = new DialogView(msg, DialogCallback, true, true);
                            }
                        }
                        // Recording Disconnected here stops the JoinedLobby branch from creating a
                        // new prompt on later frames.
                        clientState = gameClient.State;
                        break;
                }
            }
            else if (dialog == null && connecting)
            {
                string msg = ((Root.language == Root.LANGUAGE_ZH_CHT) ? ("連線中，請稍候...") : ("Connecting..."));
                dialog = new DialogView(msg, DialogCallback, false, false);
                dialog.tag = "connecting";
            }

            Texture2D menuImg = Root.LoadImage("i_menu");
            // The menu button is drawn after the state views so it stays on top. Its rect is kept
            // for Released and for the Escape shortcut.
            rectMenu = Root.DrawImageRetainHotizonalRatio(new Vector2(Root.REF_SCREEN_WIDTH - menuImg.width, 0), menuImg);

            // The dialog is drawn last so it covers everything else, matching Released, which
            // sends taps to it first.
            if (dialog != null)
            {
                dialog.Draw();
            }
        }

        void OnGUILobby()
        {
            Texture2D btnNewTex = Root.LoadImage("lobby_btn_new");
            rectCreateRoom = Root.DrawImage(new Vector2(72, 240), btnNewTex);

            Texture2D btnJoinTex = Root.LoadImage("lobby_btn_join");
            rectRandomJoin = Root.DrawImage(new Vector2(368, 240), btnJoinTex);

            int font = (Root.language == Root.LANGUAGE_ZH_CHT) ? 24 : 20;
            Root.DrawLabel(new Rect(228, 30, 200, 60), (Root.language == Root.LANGUAGE_ZH_CHT) ? ("遊戲中") : ("Playing"), new Color(1f, 1f, 1f), font, TextAnchor.UpperLeft);

            // Players in rooms and players waiting on the master server come from the client's
            // counters.
            Root.DrawLabel(new Rect(358, 30, 200, 60), "" + (gameClient.PlayersInRoomsCount) + ((Root.language == Root.LANGUAGE_ZH_CHT) ? ("人") : ("")), new Color(1f, 0.9375f, 0.48828125f), font, TextAnchor.UpperLeft);

            Root.DrawLabel(new Rect(506, 30, 200, 60), (Root.language == Root.LANGUAGE_ZH_CHT) ? ("等待配桌") : ("Waiting"), new Color(1f, 1f, 1f), font, TextAnchor.UpperLeft);

            Root.DrawLabel(new Rect(652, 30, 200, 60), "" + (gameClient.PlayersOnMasterCount) + ((Root.language == Root.LANGUAGE_ZH_CHT) ? ("人") : ("")), new Color(1f, 0.9375f, 0.48828125f), font, TextAnchor.UpperLeft);

            Root.DrawLabel(new Rect(720, 100, 200, 60), (Root.language == Root.LANGUAGE_ZH_CHT) ? ("配對中/遊戲桌數") : ("Matching/All Rooms"), new Color(1f, 1f, 1f), font, TextAnchor.UpperLeft);

            // Listed rooms over the total room count.
            Root.DrawLabel(new Rect(916, 100, 200, 60), "" + (gameClient.RoomInfoList.Count) + "/" + (gameClient.RoomsCount), new Color(1f, 0.9375f, 0.48828125f), font, TextAnchor.UpperLeft);


            if (player.photo != null)
            {
                Root.DrawImage(new Rect(22, y0 - 3, 89, 89), player.photo);
            }
            Root.DrawLabel(new Rect(124, y0, 200, 60), gameClient.PlayerName, new Color(1f, 0.9375f, 0.48828125f), 24, TextAnchor.UpperLeft);

            Root.DrawLabel(new Rect(366, y0, 200, 60), (Root.language == Root.LANGUAGE_ZH_CHT) ? ("積分:") : ("Score:"), new Color(1f, 1f, 1f), font, TextAnchor.UpperLeft);
            // Stats are stored as custom player properties and drawn only when present. The value
            // x positions differ by language to fit the longer English labels.
            if (gameClient.LocalPlayer.CustomProperties.ContainsKey("score"))
            {
                int score = (int)gameClient.LocalPlayer.CustomProperties["score"];
                Root.DrawLabel(new Rect(430, y0, 200, 60), "" + (score), new Color(1f, 0.9375f, 0.48828125f), font, TextAnchor.UpperLeft);
            }

            Root.DrawLabel(new Rect(590, y0, 200, 60), (Root.language == Root.LANGUAGE_ZH_CHT) ? ("威幣:") : ("WebiCoins:"), new Color(1f, 1f, 1f), font, TextAnchor.UpperLeft);
            Root.DrawLabel(new Rect((Root.language == Root.LANGUAGE_ZH_CHT) ? (659) : (699), y0, 200, 60), "" + (player.point), new Color(1f, 0.9375f, 0.48828125f), font, TextAnchor.UpperLeft);

            Root.DrawLabel(new Rect(366, y1, 200, 60), (Root.language == Root.LANGUAGE_ZH_CHT) ? ("局數:") : ("Matches:"), new Color(1f, 1f, 1f), font, TextAnchor.UpperLeft);
            if (gameClient.LocalPlayer.CustomProperties.ContainsKey("matches"))
            {
                int matches = (int)gameClient.LocalPlayer.CustomProperties["matches"];
                Root.DrawLabel(new Rect((Root.language == Root.LANGUAGE_ZH_CHT) ? (430) : (460), y1, 200, 60), "" + (matches), new Color(1f, 0.9375f, 0.48828125f), font, TextAnchor.UpperLeft);
            }

            Root.DrawLabel(new Rect(590, y1, 200, 60), (Root.language == Root.LANGUAGE_ZH_CHT) ? ("胡牌/自摸/放槍:") : ("Wins/SelfDraws/Losses"), new Color(1f, 1f, 1f), font, TextAnchor.UpperLeft);
            // Wins, self-draws and losses are read once "matches" exists, so the code expects all
            // three keys to be set along with it.
            if (gameClient.LocalPlayer.CustomProperties.ContainsKey("matches"))
            {
                int wins = (int)gameClient.LocalPlayer.CustomProperties["wins"];
                int selfdraws = (int)gameClient.LocalPlayer.CustomProperties["selfdraws"];
                int losses = (int)gameClient.LocalPlayer.CustomProperties["losses"];
                Root.DrawLabel(new Rect((Root.language == Root.LANGUAGE_ZH_CHT) ? (770) : (810), y1, 200, 60), "" + wins + "/" + selfdraws + "/" + losses, new Color(1f, 0.9375f, 0.48828125f), font, TextAnchor.UpperLeft);
            }

            Texture2D itemTex = Root.LoadImage("lobby_table");
            float itemY = 158;
            // Only rooms with at least one player are listed. Each entry's rect goes into rooms
            // for hit testing, and the count badge image is chosen by player count.
            rooms.Clear();
            foreach (RoomInfo room in gameClient.RoomInfoList.Values)
            {
                if (room.PlayerCount <= 0)
                {
                    continue;
                }
                Rect rect = Root.DrawImageRetainHotizonalRatio(new Vector2(725, itemY), itemTex);
                rooms.Add(rect, room);

                Texture2D countTex = Root.LoadImage("lobby_table_p" + room.PlayerCount);
                Root.DrawImage(new Vector2(737, itemY + 18), countTex);

                Root.DrawLabel(new Rect(778, itemY + 28, 180, 40), room.Name, new Color(1f, 0.9375f, 0.48828125f), 21, TextAnchor.UpperLeft);

                // Entries stack down from y 158. Example: with a 90-pixel table image the second
                // entry is at 258 and the third at 358.
                itemY += itemTex.height + 10;
            }
        }

        void OnGUIJoined()
        {
			// The first Joined frame starts the wait clock. Later frames keep the same start time.
			if (launchTimer == null)
				launchTimer = DateTime.Now;
            Texture2D roomBgTex = Root.LoadImage("room_bg");
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), roomBgTex);

            Texture2D playerBgTex = Root.LoadImage("player_bg");

            float playerBgWidth = playerBgTex.width;

            float x1 = (Root.REF_SCREEN_WIDTH - playerBgWidth) / 2;

            float y1 = (Root.REF_SCREEN_HEIGHT - playerBgTex.height) / 2;

            // The bottom seat keeps a fixed 50-pixel margin when ad-free, or clears the banner
            // height otherwise.
            float y2 = Root.REF_SCREEN_HEIGHT - playerBgTex.height - (isAdFree ? 50 : adHeight);

            // Four seat positions in order: top, right, bottom, left. Players are placed in the
            // order the room's player dictionary enumerates them.
            Vector2[] posList = { new Vector2(x1, 50), new Vector2(Root.REF_SCREEN_WIDTH - playerBgWidth - 50, y1), new Vector2(x1, y2), new Vector2(50, y1) };

            // The four seats match the four-player cap used when this lobby creates or randomly
            // joins a room.
            int i = 0;
            foreach (ExitGames.Client.Photon.LoadBalancing.Player player in gameClient.CurrentRoom.Players.Values)
            {
                Vector2 pos = posList[i++];
                Root.DrawImage(pos, playerBgTex);
                Root.DrawLabel(new Rect(pos.x + 110, pos.y + 25, 200, 60), player.Name, new Color(1f, 1f, 1f), 24, TextAnchor.UpperLeft);
                // Reads the score property directly, without a key check, for each player in the
                // room.
                Root.DrawLabel(new Rect(pos.x + 110, pos.y + 80, 200, 60), ((Root.language == Root.LANGUAGE_ZH_CHT) ? ("積分:") : ("Score:")) + player.CustomProperties["score"], new Color(1f, 1f, 1f), 22, TextAnchor.UpperLeft);

                // Avatar lookup order: a texture already cached for the photo key, then a download
                // if the value is an http URL, and otherwise a default image.
                if (!photoRequested.Contains(player))
                {
                    Debug.Log("!photoRequested.Contains (player)");
                    if (player.CustomProperties.ContainsKey("photo"))
                    {
                        string image = (string)player.CustomProperties["photo"];
                        Debug.Log("imgae for " + player.Name + " is " + image);
                        if (PlayerEntity.photoCenter.ContainsKey(image))
                        {
                            Debug.Log("PlayerEntity.photoCenter.ContainsKey( image)");
                            gameClient.photos[player] = PlayerEntity.photoCenter[image];
                            photoRequested.Add(player);
                        }
                        else if (image.StartsWith("http"))
                        {
                            Debug.Log("image.StartsWith(http)");
                            StartCoroutine(GetPhoto(player, image));
                            photoRequested.Add(player);
                        }
                    }
                    if (!photoRequested.Contains(player))
                    { //default
                        if (player.CustomProperties.ContainsKey("gender"))
                        {
                            int gender = (int)player.CustomProperties["gender"];
                            // Gender 0 and a missing gender both get the ai_0b image. Any other
                            // gender value gets ai_0.
                            Texture2D photo = Root.LoadImage((gender == 0) ? ("ai_0b") : ("ai_0"));
                            gameClient.photos[player] = photo;
                        }
                        else
                        {
                            Texture2D photo = Root.LoadImage("ai_0b");
                            gameClient.photos[player] = photo;
                        }

                        photoRequested.Add(player);
                    }
                }
                if (gameClient.photos.ContainsKey(player))
                {
                    Root.DrawImage(new Rect(pos.x + 15, pos.y + 15, 97, 97), gameClient.photos[player]);
                }
            }

            // Reset each frame to an empty rect that contains no point, so the launch tap only
            // works on frames where the start button was drawn.
            rectLaunch = new Rect(0, 0, 0, 0);
            //count down
            if (gameClient.LocalPlayer.IsMasterClient)
            {
                Texture2D timeoutImg = Root.LoadImage("timeout");
                Vector2 timeoutPos = new Vector2((Root.REF_SCREEN_WIDTH - timeoutImg.width) / 2, (Root.REF_SCREEN_HEIGHT - timeoutImg.height) / 2);
                Root.DrawImage(timeoutPos, timeoutImg);

				int secondsWaited = (int)DateTime.Now.Subtract ((DateTime)launchTimer).TotalSeconds;
				Root.DrawLabelX(new Rect(timeoutPos.x, timeoutPos.y + 4, timeoutImg.width, timeoutImg.height), "" + secondsWaited, new Color(1f, 1f, 1f), 24, TextAnchor.MiddleCenter);

				// The start button appears only for the master client, after more than WAIT_TIME
				// seconds and with at least one other player. Example: at 61 seconds with 2
				// players it shows, at 60 it does not.
				if (secondsWaited > WAIT_TIME && gameClient.CurrentRoom.Players.Count > 1)
				{
					Texture2D goTex = Root.LoadImage("start_go");
					rectLaunch = Root.DrawImage(new Vector2((Root.REF_SCREEN_WIDTH - goTex.width) / 2, timeoutPos.y + timeoutImg.height + 10), goTex);
				}
            }

            string msg = (Root.language == Root.LANGUAGE_ZH_CHT) ? ("等待其它玩家加入...") : ("Waiting for more players...");
            Rect rect = new Rect(0, Root.REF_SCREEN_HEIGHT / 2 - 80, Root.REF_SCREEN_WIDTH, 30);
            Root.DrawLabel(rect, msg, new Color(0.7f, 0.7f, 0.7f), 24, TextAnchor.MiddleCenter);
        }

        IEnumerator GetPhoto(ExitGames.Client.Photon.LoadBalancing.Player player, string imageFile)
        {
            Debug.Log("Room:GetPhoto:" + imageFile);
            WWW www = new WWW(imageFile);
            yield return www;
            // The result is stored in the shared photo map right after the request finishes,
            // before the error check.
            gameClient.photos[player] = www.texture;

            // On failure it waits 30 seconds and starts a fresh coroutine for the same URL, so
            // retries go on while this object lives. On success the texture is cached by URL for
            // later lookups.
            if (!string.IsNullOrEmpty(www.error))
            {
                print("GetPhoto error:" + www.error);
                yield return new WaitForSeconds(30);
                StartCoroutine(GetPhoto(player, imageFile));
            }
            else
            {
                PlayerEntity.photoCenter[imageFile] = www.texture;
            }
        }

        void Pressed(Vector2 position)
        {
        }

        void Moved(Vector2 position)
        {
        }

        void ClickSound()
        {
            Root.ClickSound();
        }

        void Released(Vector2 position)
        {
            // Before a client exists, the menu button simply returns to the title scene. This
            // check runs before the dialog check, so it works even while the connecting dialog is
            // open.
            if (gameClient == null && rectMenu.Contains(position))
            { //back 
                ClickSound();
                if (bannerView != null)
                {
                    bannerView.Hide();
                    bannerView = null;
                }
                quitting = true;
                Debug.Log("quitting=" + quitting);
                Application.LoadLevel("nordeTiaHK13Mahjong");
                return;
            }
            
			// An open dialog takes every tap, so lobby and room buttons are inactive behind it.
			if (dialog != null) {
				dialog.Released (position);
				return;
			}
            if (gameClient == null)
            {
                return;
            }
            switch (gameClient.State)
            {
                case ClientState.JoinedLobby:
                    if (rectMenu.Contains(position))
                    { //back 
                        ClickSound();
                        // quitting is set before Disconnect so that OnGUI, if it runs before the
                        // scene change, does not treat the drop as a failure.
                        quitting = true;
                        gameClient.Disconnect();
                        if (bannerView != null)
                        {
                            bannerView.Hide();
                            bannerView = null;
                        }
                        Application.LoadLevel("nordeTiaHK13Mahjong");
                        return;
                    }
                    else if (rectCreateRoom.Contains(position))
                    { //create 
                        ClickSound();
                        // Room names are the player name plus a zero-padded number from 0 to 999.
                        // Example: player "P1" and roll 42 give "P1-0042".
                        string roomName = string.Format("{0}-{1}", gameClient.PlayerName, UnityEngine.Random.Range(0, 1000).ToString("D4"));
                        gameClient.OpCreateRoom(roomName, new RoomOptions() { MaxPlayers = 4 }, TypedLobby.Default);
                    }
                    else if (rectRandomJoin.Contains(position))
                    { //random join
                        ClickSound();
                        gameClient.OpJoinRandomRoom(null, 4);
                    }
                    else
                    {//another room
                        // Uses the rects stored by the last OnGUILobby frame, so a tap hits the
                        // table that was on screen.
                        foreach (Rect rect in rooms.Keys)
                        {
                            if (rect.Contains(position))
                            {
                                ClickSound();
                                RoomInfo room = rooms[rect];
                                // The stored actor number is passed only when rejoining the room
                                // recorded in myRoomName, and only when that number is non-zero.
                                if (room.Name.Equals(Lobby.myRoomName) && Lobby.myActorNumber != 0)
                                {
                                    gameClient.OpJoinRoom(room.Name, Lobby.myActorNumber);
                                }
                                else
                                {
                                    gameClient.OpJoinRoom(room.Name);
                                }

                                return;
                            }
                        }
                    }
                    break;
                case ClientState.Joined:
                    if (rectMenu.Contains(position))
                    {//back 
                        ClickSound();
                        // Clearing the timer and the requested-photo list makes a later room start
                        // its wait clock and avatar lookups from scratch.
                        launchTimer = null;
                        gameClient.OpLeaveRoom();
                        photoRequested.Clear();
                    }
                    else if (rectLaunch.Contains(position))
                    {//launch 
                        ClickSound();
                        // roomLoaded guards against a second load, whether from another tap or
                        // from Update seeing GameCanStart.
                        if (!roomLoaded)
                        {
                            if (bannerView != null)
                            {
                                bannerView.Hide();
                                bannerView = null;
                            }
                            roomLoaded = true;
                            // Closing and hiding the room stops new joins once the game starts.
                            // The event is added to the room cache and then the Room scene is
                            // loaded.
                            gameClient.CurrentRoom.IsOpen = false;
                            gameClient.CurrentRoom.IsVisible = false;
                            gameClient.loadBalancingPeer.OpRaiseEvent(22, null, true, new RaiseEventOptions() { CachingOption = ExitGames.Client.Photon.Lite.EventCaching.AddToRoomCache });

                            Application.LoadLevel("Room");

                        }
                        return;
                    }
                    break;
            }
        }

        /// <summary>
        /// Button 0 returns to the title scene and button 1 reloads the Lobby to retry. The dialog
        /// is dismissed, and the banner removed, in both cases.
        /// </summary>
        void DialogCallback(DialogView dialog, int button)
        {
            if (bannerView != null)
            {
                bannerView.Destroy();
                bannerView = null;
            }
            if (button == (int)DialogView.DIALOG_RESULT.BUTTON_NO)
            {
                Application.LoadLevel("nordeTiaHK13Mahjong");
            }
            else if (button == (int)DialogView.DIALOG_RESULT.BUTTON_YES)
            {
                Application.LoadLevel("Lobby");
            }

            this.dialog = null;
        }

    }
}
