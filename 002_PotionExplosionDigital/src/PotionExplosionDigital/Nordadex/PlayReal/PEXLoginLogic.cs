/*
 * Wraps a PlayReal server connection for login. Init subscribes to the connection's four events
 * and Dispose removes the same handlers, so Init must run before Connect for any result to be
 * seen. Each handler records session and player changes in the shared Persistence. It then
 * re-raises the result through EventManager's queue, but only when something is subscribed.
 * AuthenticateUser either resends the stored last credentials or sends the given login, in both
 * cases with the stored session and a device token built from the device's unique identifier.
 */
using System;
using System.Text;
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using UnityEngine;

namespace PotionExplosionDigital.Nordadex.PlayReal
{
    public class PEXLoginLogic : LogicBase, IDisposable
    {
        private string gameID;

        public PEXLoginLogic(ServerConnection serverConnection, Persistence persistence, string gameID)
          : base(serverConnection, persistence)
        {
            this.gameID = gameID;
        }

        public event Action ConnectedToServerEvent;

        public event Action DisconnectedFromServerEvent;

        public event Action<com.zenmerix.async.AsyncConnectedRequest> AuthenticatedEvent;

        public event Action<com.zenmerix.async.AsyncConnectionErrorRequest> AuthenticateErrorEvent;

        /// <summary>
        /// Calling Init twice subscribes each handler twice, and a single Dispose then removes only
        /// one copy of each.
        /// </summary>
        public void Init()
        {
            this.ServerConnection.ConnectedToServerEvent += new Action(this.ServerConnection_ConnectedToServerEvent);
            this.ServerConnection.DisconnectedFromServerEvent += new Action(this.ServerConnection_DisconnectedFromServerEvent);
            this.ServerConnection.AsyncConnectedEvent += new Action<com.zenmerix.async.AsyncConnectedRequest>(this.ServerConnection_AsyncConnectedEvent);
            this.ServerConnection.AsyncConnectionErrorEvent += new Action<com.zenmerix.async.AsyncConnectionErrorRequest>(this.ServerConnection_AsyncConnectionErrorEvent);
        }

        public void Connect()
        {
            this.ServerConnection.Connect();
        }

        public void Disconnect()
        {
            this.ServerConnection.Disconnect();
        }

        public void AuthenticateUser()
        {
            byte[] numArray = (byte[])null;
            com.zenmerix.game.push.Devices.Type Type = com.zenmerix.game.push.Devices.Type.Gcm;

              // The identifier is encoded as ASCII, so any non-ASCII character becomes '?' in the
              // token.
              numArray = Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier);
            try
            {
                // Index 0 is read as the name and index 1 as the password. A null or shorter array
                // throws inside the try and is only logged through Log, so no authentication call
                // is made.
                string[] lastCredentials = DataManager.Instance.LastCredentials();
                com.zenmerix.async.Packet packet = new com.zenmerix.async.Packet();
                packet.payload = new com.zenmerix.async.Message();
                packet.payload.request_number = 400;
                packet.payload.async_auth_request = new com.zenmerix.async.AsyncAuthRequest();
                packet.payload.async_auth_request.name = lastCredentials[0];
                packet.payload.async_auth_request.pass = lastCredentials[1];
                packet.payload.async_auth_request.game_type = this.gameID;
                packet.payload.async_auth_request.session = this.Persistence.Session;
                if (numArray != null)
                {
                    packet.payload.async_auth_request.device = new com.zenmerix.game.push.DeviceType();
                    packet.payload.async_auth_request.device.type = Type;
                    packet.payload.async_auth_request.device.token = numArray;
                }
                this.ServerConnection.AuthenticatePreviousUser(lastCredentials[0], lastCredentials[1], this.Persistence.Session, Type, numArray);
            }
            catch (Exception ex)
            {
                this.Log(ex);
            }
        }

        /// <summary>
        /// Unlike the stored-credentials overload, this one does not catch exceptions, so they
        /// reach the caller.
        /// </summary>
        public void AuthenticateUser(string login, string password)
        {
            com.zenmerix.game.push.Devices.Type Type = com.zenmerix.game.push.Devices.Type.Gcm;

            byte[] numArray = Encoding.ASCII.GetBytes(SystemInfo.deviceUniqueIdentifier);

            this.ServerConnection.AuthenticateUser(login, password, this.Persistence.Session, Type, numArray);
        }

        private void ServerConnection_ConnectedToServerEvent()
        {
            // QueueEvent receives the event's delegate as it is at this moment, so handlers added
            // later are not part of that queued call.
            if (this.ConnectedToServerEvent == null)
                return;
            EventManager.Instance.QueueEvent(this.ConnectedToServerEvent);
        }

        private void ServerConnection_DisconnectedFromServerEvent()
        {
            // Session and player are cleared before the subscriber check, so Persistence drops the
            // player after every reported disconnection, even with no listener.
            this.Persistence.Session = null;
            this.Persistence.ConnectedPlayer = (com.zenmerix.Player)null;

            if (this.DisconnectedFromServerEvent == null)
                return;
            EventManager.Instance.QueueEvent(this.DisconnectedFromServerEvent);
        }

        private void ServerConnection_AsyncConnectedEvent(com.zenmerix.@async.AsyncConnectedRequest asyncConnectedRequest)
        {
            // The session and player are stored before AuthenticatedEvent is queued, so
            // subscribers already find them in Persistence.
            this.Persistence.Session = asyncConnectedRequest.session;
            this.Persistence.ConnectedPlayer = asyncConnectedRequest.player;
            if (this.AuthenticatedEvent == null)
                return;
            EventManager.Instance.QueueEvent(this.AuthenticatedEvent, asyncConnectedRequest);
        }

        private void ServerConnection_AsyncConnectionErrorEvent(com.zenmerix.@async.AsyncConnectionErrorRequest asyncConnectionErrorRequest)
        {
            // An error only logs its code and is forwarded; Persistence is left unchanged.
            Debug.Log(string.Format("User connection error : {0}", asyncConnectionErrorRequest.code));

            if (this.AuthenticateErrorEvent == null)
                return;

            EventManager.Instance.QueueEvent(this.AuthenticateErrorEvent, asyncConnectionErrorRequest);
        }

        public void Dispose()
        {
            // Removing newly created delegates works because delegates for the same method on the
            // same instance compare equal, so this undoes Init.
            this.ServerConnection.ConnectedToServerEvent -= new Action(this.ServerConnection_ConnectedToServerEvent);
            this.ServerConnection.DisconnectedFromServerEvent -= new Action(this.ServerConnection_DisconnectedFromServerEvent);
            this.ServerConnection.AsyncConnectedEvent -= new Action<com.zenmerix.@async.AsyncConnectedRequest>(this.ServerConnection_AsyncConnectedEvent);
            this.ServerConnection.AsyncConnectionErrorEvent -= new Action<com.zenmerix.@async.AsyncConnectionErrorRequest>(this.ServerConnection_AsyncConnectionErrorEvent);
        }
    }
}
