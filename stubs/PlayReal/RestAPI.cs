// Stand-in for the backend SDK's web service client (RentaBex.Common.Plugin.Network.RestAPI) and its data
// (RentaBex.Common.Plugin.Domain.Data): a token, then a search of accounts by login in the in-process server.
// Answers are raised through EventManager, on the main loop.
using System;
using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.PlayReal.Plugin.Network;

namespace RentaBex.Common.Plugin.Domain.Data
{
    /// <summary>Where a service lives. The in-process server needs no address, so nothing is set here.</summary>
    [Serializable]
    public class DoWNetworkParameters { }

    public class AuthenticationTokens { public string access_token; }

    public class DataUser { public string login_name; public int user_id; }
}

namespace RentaBex.Common.Plugin.Network
{
    public class RestAPI
    {
        public RestAPI(DoWNetworkParameters parameters) { }

        public event Action<AuthenticationTokens> ConnectionSuccessEvent;
        public event Action<DataUser> LoginFoundEvent;
        public event Action LoginNotFoundEvent;

        public void Connect()
        {
            var tokens = new AuthenticationTokens { access_token = ServerConnection.Server.Shared.IssueToken() };
            EventManager.Instance.QueueEvent(t => ConnectionSuccessEvent?.Invoke(t), tokens);
        }

        /// <summary>Exact login (any case), or with <paramref name="partial"/> the first login starting with it.</summary>
        public void SearchByLogin(string accessToken, string login, bool partial)
        {
            var server = ServerConnection.Server.Shared;
            var account = server.ValidToken(accessToken) ? server.FindAccount(login, partial) : null;
            if (account == null)
                EventManager.Instance.QueueEvent(() => LoginNotFoundEvent?.Invoke());
            else
                EventManager.Instance.QueueEvent(u => LoginFoundEvent?.Invoke(u), new DataUser { login_name = account.name, user_id = account.id });
        }
    }
}
