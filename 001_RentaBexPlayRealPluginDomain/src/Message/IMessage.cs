using ProtoBuf;

namespace RentaBex.PlayReal.Plugin.Domain.Message
{
    /// <summary>
    /// One live message exchanged during a match.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(PEX.Nordadex.ProtoBuf.NetworkMessage))]
    public interface IMessage
    {
    }
}
