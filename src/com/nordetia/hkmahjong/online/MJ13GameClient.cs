using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System.Collections.Generic;
using UnityEngine;

namespace com.nordetia.hkmahjong.model
{
}

namespace com.nordetia.hkmahjong.online
{
	/// <summary>
	/// The game's client of the room server: one per Lobby visit (Instance). It comes online as the
	/// current account's player, keeps the dealt game of the room (mj13Game, shared as the room's
	/// "deck" property), whose turn it is, and hands the game's events to the Room.
	/// </summary>
	public class MJ13GameClient : LoadBalancingClient
	{
		public delegate void CommandDelegate(EventData photonEvent);

		public static MJ13GameClient Instance;

		public MJ13Game mj13Game;
		public Dictionary<ExitGames.Client.Photon.LoadBalancing.Player, Texture2D> photos = new Dictionary<ExitGames.Client.Photon.LoadBalancing.Player, Texture2D>();

		// set when the master launches the room (event 22)
		public bool GameCanStart { get; private set; }
		// the actor whose turn it is; 0 for an AI seat
		public int PlayerIdToMakeThisTurn;

		private CommandDelegate commandDelegate;

		public bool IsMyTurn {
			get { return PlayerIdToMakeThisTurn == LocalPlayer.ID; }
		}

		// The room server asks for no credentials: the e-mail, Facebook profile or device id only tell
		// how the player came in, and the app id names no application here.
		public static void CreateMJ13GameClient(string appId, Player player, string email, string password)
		{
			Create(player);
		}

		public static void CreateMJ13GameClientWithFB(string appId, Player player, string fbProfile)
		{
			Create(player);
		}

		public static void CreateMJ13GameClientWithDeviceId(string appId, Player player, string androidId)
		{
			Create(player);
		}

		private static void Create(Player player)
		{
			Debug.Log ("MJ13GameClient:Create,player=" + player.username);
			MJ13GameClient client = new MJ13GameClient();
			client.PlayerName = player.username;
			Record record = player.onlineRecord;
			Hashtable properties = new Hashtable();
			properties["userid"] = player.userid;
			properties["photo"] = player.imageFile;
			properties["gender"] = (int)player.gender;
			properties["score"] = record.score;
			properties["matches"] = record.matches;
			properties["wins"] = record.wins;
			properties["selfdraws"] = record.selfDraws;
			properties["losses"] = record.losses;
			client.LocalPlayer.SetCustomProperties(properties);
			Instance = client;
			client.Connect();
		}

		public void SetCommandDelegate(CommandDelegate d)
		{
			commandDelegate = d;
		}

		// The connection was lost: whatever belonged to the room is dropped.
		public void Booted()
		{
			GameCanStart = false;
			mj13Game = null;
			photos.Clear();
		}

		public void SaveGameToProperties()
		{
			CurrentRoom.SetCustomProperties(mj13Game.GetGameAsCustomProperties());
		}

		public void LoadGameFromProperties(bool calledByEvent)
		{
			mj13Game.SetGameByCustomProperties(CurrentRoom.CustomProperties, calledByEvent);
		}

		// The creator of a room deals its first hand into the room's properties, where who joins takes
		// it from; the master has the first turn. The room and actor are kept for the lobby, so the
		// player can go back to the same seat.
		protected override void OnOperationResponse(OperationResponse operationResponse)
		{
			Debug.Log ("MJ13GameClient:OnOperationResponse,code=" + operationResponse.OperationCode + ",return=" + operationResponse.ReturnCode);
			if (State != ClientState.Joined) {
				return;
			}
			Lobby.myRoomName = CurrentRoom.Name;
			Lobby.myActorNumber = LocalPlayer.ID;
			GameCanStart = false;
			PlayerIdToMakeThisTurn = CurrentRoom.MasterClientId;
			mj13Game = new MJ13Game();
			if (operationResponse.OperationCode == OperationCode.CreateGame) {
				mj13Game.InitializeGame();
				SaveGameToProperties();
			} else {
				LoadGameFromProperties(false);
			}
		}

		// Until the master launches the room (and closes it), the master is who will deal first.
		protected override void OnEvent(EventData photonEvent)
		{
			if ((photonEvent.Code == EventCode.Join || photonEvent.Code == EventCode.Leave) && CurrentRoom.IsOpen) {
				PlayerIdToMakeThisTurn = CurrentRoom.MasterClientId;
			}
			if (photonEvent.Code == 22) {
				GameCanStart = true;
			}
			if (commandDelegate != null && photonEvent.Code != EventCode.Join && photonEvent.Code != EventCode.PropertiesChanged) {
				commandDelegate(photonEvent);
			}
		}
	}
}
