/*
 * Looks up users by login name through a RestAPI client and reports results through two public
 * callbacks. The constructor builds the client. Init subscribes to its events, and Connect starts
 * the connection. The success handler stores the tokens that SearchName passes with each query.
 * Found users arrive as name and id; a missing user arrives as null and -1. Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.Common.Plugin.Network;

public class BuddySearchLogic
{
	public Action<bool> SearchSysReady;
	public Action<string, int> SearchResultReceived;
	private DoWNetworkParameters networkParams;
	private RestAPI restAPI;
	private AuthenticationTokens authToken;
	/// <summary>
	/// The values are in ascending order because InitDone uses &gt;=, so Connected also counts as
	/// initialized.
	/// </summary>
	private enum State
	{
		Inconsistent,
		Instantiated,
		Initialized,
		Connected
	}
	private State state;
	private bool InitDone
	{
		get
		{
			return state >= State.Initialized;
		}
	}
	public bool Connected
	{
		get
		{
			return state == State.Connected;
		}
	}
	/// <summary>
	/// These characters are stripped from search text, so "Bob.Smith!" is sent as "BobSmith".
	/// </summary>
	private HashSet<char> charNotAllowed = new HashSet<char>
	{
		'(',
		')',
		'#',
		'|',
		'@',
		'^',
		'*',
		'%',
		'\u00a7',
		'!',
		'?',
		':',
		';',
		'.',
		',',
		'$',
		'~'
	};
	private StringBuilder sb = new StringBuilder();
	public BuddySearchLogic(DoWNetworkParameters networkParameters)
	{
		networkParams = networkParameters;
		restAPI = new RestAPI(networkParams);
		state = State.Instantiated;
	}
	public void Init()
	{
		if (!InitDone)
		{
			restAPI.ConnectionSuccessEvent += RestAPI_ConnectionSuccessEvent;
			restAPI.LoginFoundEvent += RestAPI_LoginFoundEvent;
			restAPI.LoginNotFoundEvent += RestAPI_LoginNotFoundEvent;
			state = State.Initialized;
		}
	}
	public void Dispose()
	{
		if (InitDone)
		{
			restAPI.ConnectionSuccessEvent -= RestAPI_ConnectionSuccessEvent;
			restAPI.LoginFoundEvent -= RestAPI_LoginFoundEvent;
			restAPI.LoginNotFoundEvent -= RestAPI_LoginNotFoundEvent;
			// This also drops a Connected state, so Init can subscribe again.
			state = State.Instantiated;
		}
	}
	public void Connect()
	{
		if (!Connected)
		{
			restAPI.Connect();
		}
	}
	private void RestAPI_ConnectionSuccessEvent(AuthenticationTokens authenticationTokens)
	{
		authToken = authenticationTokens;
		state = State.Connected;
		if (SearchSysReady != null)
		{
			SearchSysReady(obj: true);
		}
	}
	private void RestAPI_LoginFoundEvent(DataUser userData)
	{
		if (SearchResultReceived != null)
		{
			if (userData != null)
			{
				SearchResultReceived(userData.login_name, userData.user_id);
			}
			else
			{
				// A null user is reported the same way as a not-found result.
				SearchResultReceived(null, -1);
			}
		}
	}
	private void RestAPI_LoginNotFoundEvent()
	{
		if (SearchResultReceived != null)
		{
			SearchResultReceived(null, -1);
		}
	}
	public void SearchName(string name, bool isPartial)
	{
		// The builder is shared, so it is cleared to drop text from the previous search.
		sb.Length = 0;
		for (int i = 0; i < name.Length; i++)
		{
			if (!charNotAllowed.Contains(name[i]))
			{
				sb.Append(name[i]);
			}
		}
		restAPI.SearchByLogin(authToken.access_token, sb.ToString(), isPartial);
	}
}
