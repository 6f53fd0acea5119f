using System.Collections.Generic;

/// <summary>
/// Remembers the stock and restore actions the player made on the flask until the logic reports
/// them, so each animation plays on the slot the player touched, and lays the logic's flask
/// snapshots onto the graphic slots so ingredients keep their places.
/// </summary>
public class FlaskGraphicMap {
	private const int EMPTY = 15;

	public enum Interaction {
		Stock, Restore
	}

	private struct Queued {
		public int ingredient;
		public int slot;
	}

	private readonly List<Queued>[] queues = { new List<Queued>(), new List<Queued>() };
	private int[] content;
	private int[] savedContent;

	public FlaskGraphicMap(FlaskGraphic flask) {
		content = new int[flask.slots.Length];
		for (int f = 0; f < content.Length; ++f)
			content[f] = flask.slots[f].StockedType;
	}

	public void QueueStockInteraction(int ingredient, int slot) {
		queues[(int)Interaction.Stock].Add(new Queued { ingredient = ingredient, slot = slot });
	}

	public void QueueRestoreInteraction(int slot) {
		queues[(int)Interaction.Restore].Add(new Queued { ingredient = -1, slot = slot });
	}

	/// <summary>
	/// A restore matches on the slot alone.
	/// </summary>
	public bool CheckDuplicate(Interaction kind, int ingredient, int slot) {
		return queues[(int)kind].Exists(q => q.slot == slot && (kind == Interaction.Restore || q.ingredient == ingredient));
	}

	/// <summary>
	/// The graphic slot of the oldest queued interaction of this kind, or -1, leaving it queued.
	/// </summary>
	public int CheckInteraction(Interaction kind) {
		List<Queued> queue = queues[(int)kind];
		return queue.Count > 0 ? queue[0].slot : -1;
	}

	/// <summary>
	/// Takes the oldest queued interaction of this kind for the animation now starting; -1 when the
	/// player queued none (an opponent's or the AI's move).
	/// </summary>
	public int ActivateInteraction(Interaction kind) {
		int slot = CheckInteraction(kind);
		if (slot != -1)
			queues[(int)kind].RemoveAt(0);
		return slot;
	}

	/// <summary>
	/// The animation has ended: the slot now holds the ingredient (stock) or nothing (restore).
	/// </summary>
	public void ConsumeActiveInteraction(Interaction kind, int ingredient, int slot) {
		if (slot >= 0 && slot < content.Length)
			content[slot] = kind == Interaction.Stock ? ingredient : EMPTY;
	}

	public void SaveGraphicState() {
		savedContent = (int[])content.Clone();
	}

	public void LoadSavedGraphicState() {
		if (savedContent != null)
			content = (int[])savedContent.Clone();
	}

	/// <summary>
	/// Puts every ingredient of the logic snapshot on a graphic slot holding that ingredient, the
	/// rest on free slots. withQueued first applies the interactions still waiting for their
	/// animation, which the logic has already counted. Without it the result becomes the known
	/// content of the flask.
	/// </summary>
	public FlaskSlotSnapshot[] MapFlaskSnapshot(FlaskSlotSnapshot[] logicSnap, bool withQueued) {
		int[] graphic = (int[])content.Clone();
		if (withQueued) {
			foreach (Queued q in queues[(int)Interaction.Stock])
				graphic[q.slot] = q.ingredient;
			foreach (Queued q in queues[(int)Interaction.Restore])
				graphic[q.slot] = EMPTY;
		}
		int[] mapped = new int[graphic.Length];
		bool[] taken = new bool[graphic.Length];
		List<int> unplaced = new List<int>();
		for (int f = 0; f < mapped.Length; ++f)
			mapped[f] = EMPTY;
		foreach (FlaskSlotSnapshot s in logicSnap) {
			if (s.ingredientType == EMPTY)
				continue;
			int at = System.Array.FindIndex(graphic, f => f == s.ingredientType);
			while (at != -1 && taken[at])
				at = System.Array.FindIndex(graphic, at + 1, f => f == s.ingredientType);
			if (at == -1)
				unplaced.Add(s.ingredientType);
			else {
				taken[at] = true;
				mapped[at] = s.ingredientType;
			}
		}
		for (int f = 0; f < mapped.Length && unplaced.Count > 0; ++f) {
			if (!taken[f]) {
				taken[f] = true;
				mapped[f] = unplaced[0];
				unplaced.RemoveAt(0);
			}
		}
		if (!withQueued)
			content = (int[])mapped.Clone();
		FlaskSlotSnapshot[] result = new FlaskSlotSnapshot[mapped.Length];
		for (int f = 0; f < result.Length; ++f)
			result[f] = new FlaskSlotSnapshot { slotIndex = f, ingredientType = mapped[f] };
		return result;
	}
}
