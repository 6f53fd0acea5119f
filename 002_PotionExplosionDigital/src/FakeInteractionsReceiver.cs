using UnityEngine;
using RentaBex.Common.Frontend.ActionResolution;
using UnityEngine.UI;
using com.playreal.utils;
using ExitGames.Client.GUI;

/// <summary>
/// Holds references to the dispenser and storage objects; Start does nothing.
/// </summary>
public class FakeInteractionsReceiver : MonoBehaviour
{

    public DispenserInteractions dispenserInteractions;
    public DispenserGraphic dispenserGraphic;
    public StoragesGraphic storageGraphic;

    void Start () {
		
	}
	
}
