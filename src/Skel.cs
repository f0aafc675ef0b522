namespace com.nordetia.hkmahjong.online { public class Room : UnityEngine.MonoBehaviour { public static Room instance; public bool Winnable(PlayerEntity p = null){return false;} }
public class Lobby : UnityEngine.MonoBehaviour { public string AppId; public static int site; public static Player player; public static string email, password, fbProfile, androidid; } }
