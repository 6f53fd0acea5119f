/*
 * Holds inspector references to depot and brewing table graphics; Start is empty.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FakeGameplayFSM : MonoBehaviour {

    public PotionDepotGraphic depot;
    public BrewingTableGraphic brewingTable;

    void Start() {

    }
}
