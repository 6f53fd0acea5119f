/*
 * Serialisable seat for a player from com.zenmerix, copying that player's id and name and
 * recording whether they are online.
 */
using System;
using ProtoBuf;

namespace RentaBex.PlayReal.Plugin.Domain.Players
{
    [Serializable]
    [ProtoContract]
    public class DistantPlayerSeat : IPlayerSeat
    {
        /// <summary>
        /// A null dowPlayer throws when id is read.
        /// </summary>
        public DistantPlayerSeat(com.zenmerix.Player dowPlayer, bool online)
        {
            DoWPlayer = dowPlayer;
            LocalId = dowPlayer.id;
            Name=dowPlayer.name;
            Online = online;
        }

        /// <summary>
        /// Lets protobuf-net create a seat before filling its members.
        /// </summary>
        public DistantPlayerSeat()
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
