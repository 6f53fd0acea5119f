/*
 * Keeps a set of waiting-room seats and shows each seat's player name in a label. Configure must
 * run first (NeedsConfiguration reports whether it has); it sizes the seats to the player number
 * and marks any extra labels as closed. LoadPlayers overwrites every seat from a list. AddPlayer
 * fills the first empty seat, RemovePlayer clears the seat with a matching id, and each adjusts
 * playerCount.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class PopupWaitOtherPlayers : GenericPopup
{
    private struct PlayerSeat
    {
        public string name;
        public int id; // Player id
    }
    public Text[] playersNameLabels;

    PlayerSeat[] playersNames;

    int playerCount;

    public bool NeedsConfiguration
    {
        get
        {
            return playersNames == null;
        }
    }

    void Start()
    {
    }

    public void Configure(int playerNum)
    {
        playersNames = new PlayerSeat[playerNum];
        for (int i = 0; i < playersNameLabels.Length; ++i)
        {
            if (i < playersNames.Length)
            {
                // An empty seat has id -1 and a null name, and AddPlayer checks for both.
                playersNames[i] = new PlayerSeat() { id = -1, name = null };
                playersNameLabels[i].text = "-- Waiting player --";
            }
            else
            {
                playersNameLabels[i].text = "-- Closed slot --";
            }
        }
        playerCount = 0;
    }

    public void LoadPlayers(List<com.zenmerix.Player> players)
    {
        // Seats past the end of the list are reset to empty, e.g. four seats and two players leave
        // seats 2 and 3 waiting.
        for (int i = 0; i < playersNames.Length; ++i)
        {
            if (i < players.Count)
            { 
		        playersNames[i].name = players[i].name;
                playersNames[i].id = players[i].w_w_w_id;
		        playersNameLabels[i].text = playersNames[i].name;
                playerCount++;
            }
	        else
	        {
		        playersNames[i].id = -1;
		        playersNames[i].name = null;
		        playersNameLabels[i].text = "-- Waiting player --";
	        }
        }
    }

	public void AddPlayer(string name, int playerId)
	{
		for (int i = 0; i < playersNames.Length; ++i)
		{
			if (playersNames[i].name == null && playersNames[i].id == -1)
			{
				playersNames[i].name = name;
                playersNames[i].id = playerId;
				playersNameLabels[i].text = playersNames[i].name;
                playerCount++;
				// If no seat is empty, the player is not placed and playerCount stays the same.
				break;
			}
		}
	}

	public void RemovePlayer(int playerId)
	{
		for (int i = 0; i < playersNames.Length; ++i)
		{
			if (playersNames[i].id == playerId)
			{
				playersNames[i].id = -1;
				playersNames[i].name = null;
				playersNameLabels[i].text = "-- Waiting player --";
                // Only the first seat with this id is cleared, and an unknown id changes nothing.
                playerCount--;
				break;
			}
		}
	}
}
