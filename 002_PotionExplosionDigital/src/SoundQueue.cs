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
                // Fisher-Yates shuffle; the sounds still in the gap are then moved to the front,
                // since GetNext takes from the end, so they come out last.
                for (int i = queue.Count - 1; i > 0; i--)
                {
                    int j = Random.Range(0, i + 1);
                    string swap = queue[i];
                    queue[i] = queue[j];
                    queue[j] = swap;
                }
                if (gap != null)
                {
                    List<string> held = queue.FindAll(s => !gap.CanPlay(s));
                    queue.RemoveAll(s => !gap.CanPlay(s));
                    queue.InsertRange(0, held);
                }
            }
        }
    }
    #endregion    

    #region GETTERS
    /// <summary>
    /// The queue is refilled only when empty, and items are taken from the end, so the sounds still
    /// in the gap, put at the front by the refill, come out last.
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
