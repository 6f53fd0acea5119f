/// <summary>
/// Reconnection outcomes: success, success after the game timed out, or failure.
/// </summary>
public enum ReconnectionResult {
	Successfull,
	SuccessfullGameTimedOut,
	Failed
}
