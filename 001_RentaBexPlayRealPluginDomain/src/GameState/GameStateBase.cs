/*
 * Keeps a game's state in a form protobuf-net can serialise: its events, the next players and the
 * player seats, plus an overridable state check.
 */
using System;
using System.Collections.Generic;
using RentaBex.PlayReal.Plugin.Domain.Players;
using ProtoBuf;

namespace RentaBex.PlayReal.Plugin.Domain.GameState
{
    [Serializable]
    [ProtoContract]
    public class GameStateBase
    {
        public GameStateBase()
        {
        }

        [ProtoMember(1)]
        public List<IEvent> Events { get; set; }

        [ProtoMember(2)]
        public List<int> NextPlayers { get; set; }
        [ProtoMember(3)]
        public List<IPlayerSeat> PlayerSeats { get; set; }

        /// <summary>
        /// Empty in this class, so calling it does nothing unless a derived type overrides it.
        /// </summary>
        public virtual void CheckGameState()
        {
        }
    }
}
