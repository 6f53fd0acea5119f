/*
 * Counts running animations, both in total and per InteractionCategory, so callers can ask whether
 * anything, or a given category, is still playing. Each RegisterAnimation must be matched by one
 * AnimationEnded for the same category. Every end reports the new total and the active categories
 * through CountChanged. When the total reaches zero, the queued green callbacks run once and are
 * cleared.
 */
using System;
using System.Collections.Generic;

public class InteractionSemaphore
{
    public Action<int, HashSet<InteractionCategory>> CountChanged;

	private List<Action> greenCallbacks;
	/// <summary>
	/// Indexed by the category cast to int, with one counter per enum value. A category enters
	/// categoriesInPlay when its counter goes from 0 to 1 and leaves when it returns to 0.
	/// </summary>
	private int[] categoriesLocks;
	private HashSet<InteractionCategory> categoriesInPlay;

    public InteractionSemaphore()
	{
		Counter = 0;
		greenCallbacks = new List<Action>();
		categoriesLocks = new int[Enum.GetValues(typeof(InteractionCategory)).Length];
		categoriesInPlay = new HashSet<InteractionCategory>();
	}

	public bool AnimationsInPlay
	{
		get { return Counter > 0; }
	}

	public int Counter
	{
		get;
		private set;
	}

    public int FutureAnimationsCount
    {
        get;
        set;
    }

	public void RegisterAnimation(InteractionCategory animaCategory)
	{
		categoriesLocks[(int)animaCategory]++;
		if(categoriesLocks[(int)animaCategory] == 1)
		{
			categoriesInPlay.Add(animaCategory);
		}
		Counter++;
	}

	public void AnimationEnded(InteractionCategory animaCategory, Action greenCallback = null)
	{
        if (greenCallback != null)
            greenCallbacks.Add(greenCallback);

		lock(this)
		{
			categoriesLocks[(int)animaCategory]--;
			Counter--;
			
			if(categoriesLocks[(int)animaCategory] == 0)
			{
				categoriesInPlay.Remove(animaCategory);
			}

			if(CountChanged != null)
			{
				CountChanged(Counter, categoriesInPlay);
			}

			if(Counter == 0)
			{
                foreach (var callback in greenCallbacks)
                {
                    callback();
                }
                greenCallbacks.Clear();
			}
		}
	}

	public void AddGreenCallback(Action greenCallback)
	{
		greenCallbacks.Add(greenCallback);
	}

	public bool IsCategoryInPlay(InteractionCategory cat)
	{
		return categoriesInPlay.Contains(cat);
	}
}
