using RentaBex.PlayReal.Plugin.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene 1's online part: the "Play Real Manager" object that runs the backend stand-in's client, and the login,
/// online lobby and buddy list flows with the references their Awake, Start and OnEnable use. No art.
/// `PEXMenuFSM` (MenuFlows.cs) finds these flows and enters them.
/// </summary>
public static partial class Scenes
{
	static partial void BuildOnlineFlows()
	{
		new GameObject("Play Real Manager", typeof(PlayRealManager));
		RectTransform online = OnlineNode("Online", null, typeof(Animator));
		Animator flow = online.GetComponent<Animator>();

		PEXLoginFSSM login = OnlineNode("Login", online, typeof(PEXLoginFSSM)).GetComponent<PEXLoginFSSM>();
		login.flow = flow;
		login.extNetworkParameters = new DoWExtendedNetworkParameters();
		login.ui = new PEXLoginFSSM.UI
		{
			loginNameInputField = OnlineNode("Name", login.transform, typeof(InputField)).GetComponent<InputField>(),
			loginPasswordInputField = OnlineNode("Password", login.transform, typeof(InputField)).GetComponent<InputField>(),
			loginButton = OnlineNode("Login", login.transform, typeof(Button)).GetComponent<Button>(),
			closeButton = OnlineNode("Close", login.transform, typeof(Button)).GetComponent<Button>(),
			errorUI = new PEXLoginFSSM.ErrorUI { panel = OnlineNode("Error", login.transform).gameObject },
			waitingLabel = OnlineNode("Waiting", login.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(),
		};
		login.ui.errorUI.feedLabel = OnlineNode("Feed", login.ui.errorUI.panel.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
		login.ui.loginButton.onClick.AddPersistentListener(login.TryLogin);
		login.ui.closeButton.onClick.AddPersistentListener(login.Back);

		RectTransform lobbyNode = OnlineNode("Online lobby", online, typeof(PEXOnlineLobbyFSSM), typeof(PEXOnlineLobbyGraphic));
		PEXOnlineLobbyFSSM lobby = lobbyNode.GetComponent<PEXOnlineLobbyFSSM>();
		lobby.flow = flow;
		lobby.graphic = lobbyNode.GetComponent<PEXOnlineLobbyGraphic>();
		lobby.graphic.ui = new PEXOnlineLobbyGraphic.UI
		{
			buttons = new PEXDefaultAnimatedButton[0],
			filtersLabel = OnlineNode("Filters", lobbyNode, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>(),
			toggles = new[] { OnlineNode("My games", lobbyNode, typeof(Toggle)).GetComponent<Toggle>(), OnlineNode("Open games", lobbyNode, typeof(Toggle)).GetComponent<Toggle>() },
			togglesAnima = OnlineNode("Tabs", lobbyNode, typeof(Animator)).GetComponent<Animator>(),
		};
		lobby.graphic.ui.toggles[0].isOn = true;

		RectTransform buddyNode = OnlineNode("Buddy list", online, typeof(PEXBuddyLobbyFSSM), typeof(BuddyListGraphic));
		PEXBuddyLobbyFSSM buddies = buddyNode.GetComponent<PEXBuddyLobbyFSSM>();
		buddies.flow = flow;
		buddies.onlineLobby = lobby;
		buddies.searchSysNetworkParams = new DoWExtendedNetworkParameters();
		buddies.ui = new PEXBuddyLobbyFSSM.UI { buddyListGraphic = buddyNode.GetComponent<BuddyListGraphic>() };
	}

	static RectTransform OnlineNode(string name, Transform parent, params System.Type[] components)
	{
		RectTransform node = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		if (parent != null)
			node.SetParent(parent, false);
		foreach (System.Type c in components)
			node.gameObject.AddComponent(c);
		return node;
	}
}
