// Stand-in for the backend SDK's entry object (RentaBex.PlayReal.Plugin.Manager.PlayRealManager): a component that
// owns one client connection and its persistence, and raises the server's answers on the engine's main loop.
// PlayRealManager.Instance is the game's client; a test may add more managers (more clients of the same
// in-process server): only the first enabled one while Instance is null becomes Instance.
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.PlayReal.Plugin.Network;
using UnityEngine;

namespace RentaBex.PlayReal.Plugin.Manager
{
    public class PlayRealManager : MonoBehaviour
    {
        public static PlayRealManager Instance { get; set; }

        public bool LogLogicEnabled;

        public ServerConnection ServerConnection { get; private set; }
        public Persistence.Persistence Persistence { get; private set; }

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>A connection that was disposed (ClearAndPrepareForReload) is replaced, with a fresh persistence.</summary>
        void OnEnable()
        {
            if (ServerConnection == null || ServerConnection.IsDisposed)
            {
                ServerConnection = new ServerConnection();
                Persistence = new Persistence.Persistence();
            }
            if (Instance == null)
                Instance = this;
        }

        void Update()
        {
            ServerConnection.Pump();
            EventManager.Instance.Update();
        }

        void OnDestroy()
        {
            if (ServerConnection != null)
                ServerConnection.Dispose();
            if (Instance == this)
                Instance = null;
        }
    }
}
