using System.Collections.Generic;
using PEX.Extentions;
using UnityEngine;

/// <summary>
/// a queue to arrange the sounds to be played when randomization is needed.
/// </summary>
public class SoundQueue
{
    private List<string> soundPool;
    private List<string> queue;

    private bool randomReproduction;
    private Gap gap;

    public SoundQueue(List<string> soundPool, bool randomize, int randomGap = 0)
    {
        this.randomReproduction = randomize;
        queue = new List<string>();
        this.soundPool = new List<string>(soundPool);
        // A gap is only built when it is at least 1 and leaves at least two sounds outside it;
        // otherwise repeats are not restricted.
        if (randomGap > 0 && randomGap < soundPool.Count - 1)
        {
            gap = new Gap(randomGap);
        }
        refillQueue();
    }

    #region QUEUE INNER OPERATIONS
    private void refillQueue()
    {
        if (queue.Count == 0)
        {
            queue.AddRange(this.soundPool);
            if (randomReproduction)
            {
                // The comparer is random and not consistent, so the order it gives is loosely
                // shuffled rather than uniform. Sounds still in the gap are ranked higher and
                // drift to the end of the list.
                queue.Sort(delegate(string ps1, string ps2)
                {
                    if (gap == null)
                    {
                        return Random.Range(0, 2);
                    }
                    else if (!gap.CanPlay(ps2))
                    {
                        return 1;
                    }
                    else
                    {
                        return Random.Range(0, 2);
                    }
                });
            }
        }
    }
    #endregion    

    #region GETTERS
    /// <summary>
    /// The queue is refilled only when empty, and items are taken from the end, so sounds pushed to
    /// the end by the gap come out first.
    /// </summary>
    public string GetNext()
    {
        refillQueue();
        if (gap != null)
        {
            gap.Push(this.queue.Last());
        }
        return this.queue.GetAndRemoveLast();
    }
    #endregion


    private class Gap
    {
        private string[] gap;

        public Gap(int gapSize)
        {
            gap = new string[gapSize];
        }

        /// <summary>
        /// Records the sound just played; the array keeps the last gapSize plays.
        /// </summary>
        public void Push(string justPlayed)
        {
            gap.RemoveAndShift(0, justPlayed);
        }

        public bool CanPlay(string nextPlay)
        {
            return System.Array.FindIndex(gap, delegate(string gElement) { return gElement != null && gElement.Equals(nextPlay); }) == -1;
        }
    }
}
