using ProtoBuf;

namespace RentaBex.PlayReal.Plugin.Domain.GameState
{
    /// <summary>
    /// One entry of a match history (GameStateBase.Events).
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(PEX.Nordadex.ProtoBuf.NetworkEvent))]
    public interface IEvent
    {
    }
}
