// Stand-in for the backend SDK's base of the game's network logic classes (RentaBex.PlayReal.Plugin.Logic.LogicBase).
using System;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using UnityEngine;

namespace RentaBex.PlayReal.Plugin.Logic
{
    public abstract class LogicBase
    {
        protected LogicBase(ServerConnection serverConnection, Persistence persistence)
        {
            ServerConnection = serverConnection;
            Persistence = persistence;
        }

        public ServerConnection ServerConnection { get; private set; }
        public Persistence Persistence { get; private set; }
        public bool LogEnabled { get; set; }

        protected void Log(Exception ex)
        {
            if (LogEnabled)
                Debug.Log(ex);
        }
    }
}
