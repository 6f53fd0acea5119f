using UnityEngine;
using TMPro;

/// <summary>
/// A player's turn clock on the profile card: it shows the time left that the logic sends, and
/// once fired counts it down between updates, unless paused.
/// </summary>
public class PlayerClockGraphic : MonoBehaviour {
	public TextMeshProUGUI label;

	private double remainingMs;

	public bool Hidden {
		set { gameObject.SetActive(!value); }
	}

	public bool Fired { get; private set; }

	public bool Paused { get; set; }

	public void Fire() {
		Fired = true;
	}

	public void UpdateClock(long milliseconds) {
		remainingMs = milliseconds;
		showTime();
	}

	void Update() {
		if (!Fired || Paused || remainingMs <= 0)
			return;
		remainingMs = System.Math.Max(0, remainingMs - Time.deltaTime * 1000.0);
		showTime();
	}

	private void showTime() {
		int seconds = (int)System.Math.Ceiling(remainingMs / 1000.0);
		label.text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
	}
}
