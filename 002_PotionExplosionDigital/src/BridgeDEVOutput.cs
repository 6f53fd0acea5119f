/*
 * Keeps a scene-wide singleton, set in Awake, behind static properties that write debug text into
 * four UI labels: brewing table content, available causes, a generic log and player descriptions.
 * Setters do nothing until an instance has awoken, while getters read the instance directly and so
 * need one to exist. The cause setter turns an integer array into readable enum names before
 * display.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

using PotionExplosionDigital.Rules;

public class BridgeDEVOutput : MonoBehaviour {

    public Text brewingTableContent;
    public Text availableCauseList;
    public Text genericLog;
    public Text playersDescription;

    private static BridgeDEVOutput _instance;
    public static BridgeDEVOutput Instance {
        get {
            return _instance;
        }
    }

    private void Awake() {
        // The most recently awoken instance receives all static writes.
        _instance = this;
    }

    public static string BrewingTableContentDescription {
        set {
            if (_instance != null){
                _instance.brewingTableContent.text = value;
            }
        }
        get {
            return _instance.brewingTableContent.text;
        }
    }

    /// <summary>
    /// Takes raw integers and formats them as enum names; the text is built even when no instance
    /// exists to show it.
    /// </summary>
    public static int[] AvailableCauseDescription {
        set {
            StringBuilder sb = new StringBuilder();

			// Last case, important, it happens when legacy_full misdone ingredient or witch coin
			if(value.Length > 1 && value[0] == (int)PotionExplosionDigital.Definitions.CellType.POTION_EFFECT ) {
				sb.Append((PEPotionEffect.Desctiption)value[1]);
			} else {
				// Otherwise every value is read as a cause and followed by a space, so two causes
				// give "A B " with a trailing space.
				for(int i = 0; i <value.Length; i++) {
					sb.Append(((PECause.Desctiption)value[i]).ToString() + " ");
				}
			}
			
            if (_instance != null){
                _instance.availableCauseList.text = sb.ToString();
            }
        }
    }

    public static string GenericLogOutput {
        set {
            if (_instance != null){
                _instance.genericLog.text = value;
            }
        }
        get {
            return _instance.genericLog.text;
        }
    }

    public static string PlayersDescription {
        set {
            if (_instance != null){
                _instance.playersDescription.text = value;
            }
        }
        get {
            return _instance.playersDescription.text;
        }
    }
}
