// Stand-in for the backend SDK's client-side online state (RentaBex.PlayReal.Plugin.Manager.Persistence.Persistence).
using System.Collections.Generic;
using com.zenmerix;
using com.zenmerix.async;
using RentaBex.PlayReal.Plugin.Domain.GameConfiguration;
using RentaBex.PlayReal.Plugin.Domain.Players;

namespace RentaBex.PlayReal.Plugin.Manager.Persistence
{
    public class Persistence
    {
        public Session Session { get; set; }
        public Player ConnectedPlayer { get; set; }
        public GameType GameType { get; set; }
        public IGameDetails CurrentGameDetails { get; set; }
        public List<int> InvitationAcceptedByPlayers { get; set; } = new List<int>();
        public List<IPlayerSeat> PlayerSeats { get; set; } = new List<IPlayerSeat>();
    }
}
