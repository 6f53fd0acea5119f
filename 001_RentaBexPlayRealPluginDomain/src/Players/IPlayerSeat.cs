using ProtoBuf;

namespace RentaBex.PlayReal.Plugin.Domain.Players
{
    /// <summary>
    /// One seat of a match: the account behind it (null for a local guest), its seat id from 1 and its name.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(DistantPlayerSeat))]
    [ProtoInclude(101, typeof(LocalPlayerSeat))]
    public interface IPlayerSeat
    {
        com.zenmerix.Player DoWPlayer { get; set; }
        int LocalId { get; set; }
        string Name { get; set; }
        bool Online { get; set; }
    }
}
