using System;
using ProtoBuf;

namespace RentaBex.PlayReal.Plugin.Domain.Players
{
    /// <summary>
    /// The seat of a player on this device: the logged-in account, or a guest with no account.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class LocalPlayerSeat : IPlayerSeat
    {
        public LocalPlayerSeat(com.zenmerix.Player dowPlayer)
        {
            DoWPlayer = dowPlayer;
            LocalId = dowPlayer.id;
            Name = dowPlayer.name;
            Online = true;
        }

        public LocalPlayerSeat(int localId, string name)
        {
            LocalId = localId;
            Name = name;
        }

        public LocalPlayerSeat()
        {
        }

        [ProtoMember(1)]
        public com.zenmerix.Player DoWPlayer { get; set; }

        [ProtoMember(2)]
        public int LocalId { get; set; }

        [ProtoMember(3)]
        public string Name { get; set; }

        [ProtoMember(4)]
        public bool Online { get; set; }
    }
}
