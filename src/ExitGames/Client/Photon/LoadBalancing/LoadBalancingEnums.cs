/*
 * Enumerations for matchmaking: authentication kind, disconnect causes, join mode and join type,
 * lobby type and matchmaking mode. Several are backed by byte, so their values fit in one byte.
 * CustomAuthenticationType uses 255 for None, and LobbyType has no member with value 1.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum CustomAuthenticationType : byte
	{
		Custom = 0,
		Steam = 1,
		Facebook = 2,
		None = 255
	}

	public enum DisconnectCause
	{
		None = 0,
		DisconnectByServerUserLimit = 1,
		ExceptionOnConnect = 2,
		DisconnectByServer = 3,
		TimeoutDisconnect = 4,
		Exception = 5,
		InvalidAuthentication = 6,
		MaxCcuReached = 7,
		InvalidRegion = 8,
		OperationNotAllowedInCurrentState = 9,
		CustomAuthenticationFailed = 10
	}

	public enum JoinMode : byte
	{
		Default = 0,
		CreateIfNotExists = 1,
		Rejoin = 2
	}

	public enum JoinType
	{
		CreateRoom = 0,
		JoinRoom = 1,
		JoinRandomRoom = 2,
		JoinOrCreateRoom = 3
	}

	public enum LobbyType : byte
	{
		Default = 0,
		SqlLobby = 2,
		AsyncRandomLobby = 3
	}

	public enum MatchmakingMode : byte
	{
		FillRoom = 0,
		SerialMatching = 1,
		RandomMatching = 2
	}
}
