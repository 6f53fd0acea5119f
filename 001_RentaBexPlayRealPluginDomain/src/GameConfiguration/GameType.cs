namespace RentaBex.PlayReal.Plugin.Domain.GameConfiguration
{
    /// <summary>
    /// What kind of match is being played. The names used for an online match (also one resumed after a
    /// reconnection) share one value.
    /// </summary>
    public enum GameType
    {
        None = 0,
        Local = 1,
        Networked = 2,
        Online = 2,
        MULTIPLAYER = 2,
        multiplayerOnline = 2,
        RECONNECTABLE_GAME = 2
    }
}
