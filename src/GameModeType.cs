/// <summary>
/// Two session modes; Controller starts in kOffline and KTPlayer checks for kOnlineMultiplayer.
/// </summary>
public enum GameModeType {
	kOffline,
	kOnlineMultiplayer
}
