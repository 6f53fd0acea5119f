/*
 * Holds inspector references to dispenser interaction, dispenser and storage graphics; Start is
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class FakeInteractionsReceiver : MonoBehaviour
{

    public DispenserInteractions dispenserInteractions;
    public DispenserGraphic dispenserGraphic;
    public StoragesGraphic storageGraphic;

    void Start () {
		
	}
	
}
