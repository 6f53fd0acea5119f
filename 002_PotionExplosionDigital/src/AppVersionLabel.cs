/*
 * Puts a version string into a TextMeshPro label; SetLongVersion formats it, so "1.2", 45,
 * "abc1234" shows "v1.2 b.45.abc1234".
 */
using UnityEngine;
using TMPro;

public class AppVersionLabel : MonoBehaviour {

    public TextMeshProUGUI versionLabel;

    public string Version {
        set {
            versionLabel.text = value;
        }
    }

    public void SetLongVersion(string version, int buildNumber, string shortHash) {
        Version = string.Format("v{0} b.{1}.{2}", version, buildNumber, shortHash);
    }

}
