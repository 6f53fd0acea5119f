/*
 * Maps potion effect causes to bridge sequences that fold a cause and the consequences after it
 * into one graphic event. For Blind Love that event is a generic event; for the other sequences it
 * is a dispenser pick. Initiate checks the message id and effect and builds the pick data, and
 * every other member reads fields it sets, so it must return true first. CanContinue and Continue
 * take in matching storage consequences, and Finale wraps SingleFinale. Most sequences copy the
 * affected track into trackSnapshot and hand it to GraphicPickUtils.CalculateSlidersAndOutsiders
 * when the finale is built.
 */
using System.Collections.Generic;
using LSA.Logic.GenericInfrastructure;
using PEX.Extentions;
using PotionExplosionDigital.Rules;
using PotionExplosionStandalone.Enums;

/// <summary>
/// Provides finales for <see cref="PotionEffectCause"/>s besides induced and auto picks.
/// </summary>
public static class PEXBridgePotionResolver
{
    /// <summary>
    /// Effect-specific values in a potion effect cause's parameters begin at this index. Every
    /// sequence below reads track, marble and similar values from here onward, while performer and
    /// effect come through PotionEffectParams.
    /// </summary>
    private static readonly int peFirstParamIndex = 2;  // All the potion effects included here use same parameters.

    /// <summary>
    /// Provides event sequences that represent how a specific potion effect was applied on a match.
    /// </summary>
    /// <param name="potionEffect"><see cref="PotionEffectCause"/> enum value.</param>
    /// <returns>
    /// Returns a <see cref="IBridgeSequence"/> that can be used to create a set of graphic events, or null
    /// when a specific sequence is not implemented.
    /// </returns>
    public static IBridgeSequence PotionResolutionSequence(int potionEffect)
    {
        // The int is cast straight to the enum, so any value not matched below, including
        // AffectByExplosivity and AffectByMetallic, reaches the final null and the caller gets no
        // sequence.
        switch ((PotionEffectCause)potionEffect)
        {
            case PotionEffectCause.AffectByWisdom:
                return new PotionEffectSequenceWisdomPick();
            case PotionEffectCause.AffectByExplosivity:
                return null;
            case PotionEffectCause.AffectByAbyss:
                return new PotionEffectSequenceAbyssalDraftPick();
            case PotionEffectCause.AffectByLove:
                return new PotionEffectSequenceBlindLove();
            case PotionEffectCause.AffectByMetallic:
                break;
            case PotionEffectCause.AffectByLavamancy:
                return new PotionEffectSequenceLavamancingPick();
            case PotionEffectCause.AffectByUttermostSticky:
                return new PotionEffectSequenceUttermostPick();
            case PotionEffectCause.AffectByMagneticalAttraction:
                return new PotionEffectSequenceMagneticalPick();
        }
        return null;
    }

    #region Sequence: Filter of Wisdom (and graphic pick special pick event of Wisdom)

    /// <summary>
    /// Finale packaging for <see cref="PotionEffectCause.AffectByWisdom"/>.
    /// </summary>
    public class PotionEffectSequenceWisdomPick : IBridgeSequence
    {
        /// <summary>
        /// Single pick built in Initiate; storageIndex stays -1 until the first storage consequence
        /// arrives, and that same value stops any further absorption.
        /// </summary>
        private GraphicPick wisdomPick;
        /// <summary>
        /// Copy of the picked track taken when the storage consequence is absorbed; SingleFinale
        /// runs the slider calculation against it.
        /// </summary>
        private List<int> trackSnapshot;

        public int Performer { get; private set; }

        public bool IsSingleFinale => true;

        public bool Initiate(Cause starter, PEMatchStateSnapshot preApplySnapshot)
        {
            // A cause of another type or effect is rejected before any field is set, so nothing
            // else here may be used after a false return.
            if (starter.id != (int)LogicMessageType.PotionEffectCause ||
                starter.parameters[(int)PotionEffectParams.PotionEffect] != (int)PotionEffectCause.AffectByWisdom)
                return false;

            Performer = starter.parameters[(int)PotionEffectParams.Performer];

            // The two effect-specific parameters give the track and the marble within it; the pick
            // covers one marble.
            wisdomPick = new GraphicPick
            {
                trackIndex = starter.parameters[peFirstParamIndex],
                marbleIndex = starter.parameters[peFirstParamIndex + 1],
                length = 1,
                storageIndex = -1
            };

            trackSnapshot = new List<int>(16);  // Preallocate, to avoid GC

            return true;
        }

        public void CauseApplied(PEMatchStateSnapshot afterCauseApplySnapshot)
        {
            // No need to recalculate for a single pick
        }

        public bool CanContinue(Consequence possibleStep)
        {
            // Only the first storage consequence is accepted: once Continue records its index,
            // storageIndex is no longer -1.
            return possibleStep.id == (int)LogicMessageType.MarbleInStorageConsequence &&
                   wisdomPick.storageIndex == -1;
        }

        public void Continue(Consequence step, PEMatchStateSnapshot snapshot)
        {
            if (CanContinue(step))
            {
                // The track is copied from the snapshot handed in with this consequence, so the
                // finale sees the track as it stands at this step.
                GraphicPickUtils.SaveSnapshot(snapshot.DispenserSnapshot.Tracks[wisdomPick.trackIndex], trackSnapshot);
                wisdomPick.storageIndex = step.parameters[(int)StorageParams.StorageIndex];
            }
        }

        public PEXGraphicEvent[] Finale()
        {
            return new [] { SingleFinale() };
        }

        public PEXGraphicEvent SingleFinale()
        {
            // Share slider calculations
            var pick = new PickSequenceGraphic(wisdomPick);
            // Sliders and outsiders are computed against the track copy saved in Continue; if no
            // storage consequence was absorbed, trackSnapshot is still empty here.
            GraphicPickUtils.CalculateSlidersAndOutsiders(pick, trackSnapshot, true);

            return new PEXGraphicEventDispenserPick(Performer, pick, SpecialPicks.PotionOfWisdom);
        }
    }
    #endregion


    #region Sequence: Abyssal Draft (and graphic pick special pick event of Abyssal Draft)

    /// <summary>
    /// Finale packaging for <see cref="PotionEffectCause.AffectByAbyss"/>.
    /// </summary>
    public class PotionEffectSequenceAbyssalDraftPick : IBridgeSequence
    {
        /// <summary>
        /// One pick per track index listed in the cause; each takes marble index 0 of its track.
        /// </summary>
        private GraphicPick[] abyssalPicks;
        /// <summary>
        /// Position of the next pick waiting for a storage index, so storage consequences are
        /// paired with tracks in the order the tracks were listed.
        /// </summary>
        private int nextPick;

        public int Performer { get; private set; }

        public bool IsSingleFinale => true;

        public bool Initiate(Cause starter, PEMatchStateSnapshot preApplySnapshot)
        {
            if (starter.id != (int)LogicMessageType.PotionEffectCause ||
                starter.parameters[(int)PotionEffectParams.PotionEffect] != (int)PotionEffectCause.AffectByAbyss)
                return false;

            // PotionEffectCause message contains track indices to pick from...
            abyssalPicks = new GraphicPick[starter.parameters.Length - peFirstParamIndex];
            Performer = starter.parameters[(int)PotionEffectParams.Performer];

            // Fill to have size ready:
            for (int i = 0; i < abyssalPicks.Length; i++)
            {
                // sliders stays null for a pick that never gets a storage consequence; Continue
                // swaps in an array. Example: 5 parameters give 3 picks on the tracks in
                // parameters[2], [3] and [4].
                abyssalPicks[i] = new GraphicPick
                {
                    trackIndex = starter.parameters[(peFirstParamIndex + i)],
                    marbleIndex = 0,
                    length = 1,
                    storageIndex = -1,
                    sliders = null,
                    outsiders = 0
                };
            }

            nextPick = 0;

            return true;
        }

        public void CauseApplied(PEMatchStateSnapshot afterCauseApplySnapshot)
        {
        }

        public bool CanContinue(Consequence possibleStep)
        {
            // Accepts exactly as many storage consequences as there are listed tracks; later ones
            // are refused.
            return possibleStep.id == (int)LogicMessageType.MarbleInStorageConsequence &&
                   nextPick < abyssalPicks.Length;
        }

        public void Continue(Consequence step, PEMatchStateSnapshot snapshot)
        {
            if (CanContinue(step))
            {
                abyssalPicks[nextPick].storageIndex = step.parameters[(int)StorageParams.StorageIndex];
                // The track size comes from the snapshot passed with the consequence. When size
                // plus one exceeds 9, the marble at index 8 becomes the single slider. Example:
                // size 9 gives 10 > 9, so one slider is taken; size 8 gives 9, so the array stays
                // empty.
                if (snapshot.DispenserSnapshot.GetTrackSize(abyssalPicks[nextPick].trackIndex) + 1 > 9)
                    abyssalPicks[nextPick].sliders = new int[1] { snapshot.DispenserSnapshot.GetMarble(abyssalPicks[nextPick].trackIndex, 8) };
                else  // Mark: Empty slider array to segregate the case no slider is needed to been show
                    abyssalPicks[nextPick].sliders = new int[0];

                // Moving on here pairs the next storage consequence with the next listed track.
                nextPick++;
            }
        }

        public PEXGraphicEvent[] Finale()
        {
            return new [] { SingleFinale() };
        }

        public PEXGraphicEvent SingleFinale()
        {
            // No slider calculation runs here; the per-pick sliders set in Continue are passed on
            // unchanged.
            return new PEXGraphicEventDispenserPick(Performer, new PickSequenceGraphic(abyssalPicks), SpecialPicks.AbyssalDraft);
        }
    }
    #endregion


    #region Sequence: Filter of Lavamancing (and graphic pick special pick event of Lavamancing)

    /// <summary>
    /// Finale packaging for <see cref="PotionEffectCause.AffectByLavamancy"/>.
    /// </summary>
    public class PotionEffectSequenceLavamancingPick : IBridgeSequence
    {
        /// <summary>
        /// All picks share one track; each holds one marble index from the cause.
        /// </summary>
        private GraphicPick[] lavaPicks;
        private List<int> trackSnapshot;

        public int Performer { get; private set; }

        public bool IsSingleFinale => true;

        public bool Initiate(Cause starter, PEMatchStateSnapshot preApplySnapshot)
        {
            if (starter.id != (int)LogicMessageType.PotionEffectCause ||
                starter.parameters[(int)PotionEffectParams.PotionEffect] != (int)PotionEffectCause.AffectByLavamancy)
                return false;

            // The first effect-specific parameter is the track and the rest are marble indices,
            // hence the extra minus one. Example: 6 parameters give 3 picks with marbles from
            // parameters[3], [4] and [5].
            lavaPicks = new GraphicPick[starter.parameters.Length - peFirstParamIndex - 1];
            // Read from the state before the cause is applied: the value at the first listed
            // marble, which every pick then carries as its storageIndex.
            int atStak = preApplySnapshot.DispenserSnapshot.GetMarble(starter.parameters[peFirstParamIndex], starter.parameters[peFirstParamIndex + 1]);

            Performer = starter.parameters[(int)PotionEffectParams.Performer];

            for (var i = 0; i < lavaPicks.Length; i++)
            {
                lavaPicks[i] = new GraphicPick
                {
                    trackIndex = starter.parameters[peFirstParamIndex],
                    marbleIndex = starter.parameters[peFirstParamIndex + 1 + i],
                    length = 1,
                    storageIndex = atStak,
                    sliders = null,
                    outsiders = 0
                };
            }

            trackSnapshot = new List<int>(16);  // Preallocate, to avoid GC

            return true;
        }

        public void CauseApplied(PEMatchStateSnapshot afterCauseApplySnapshot)
        {
            // The track copy is taken right after the cause is applied, because CanContinue always
            // refuses and Continue does nothing, so no consequence step ever reaches this
            // sequence.
            GraphicPickUtils.SaveSnapshot(afterCauseApplySnapshot.DispenserSnapshot.Tracks[lavaPicks[0].trackIndex], trackSnapshot);
        }

        public bool CanContinue(Consequence possibleStep)
        {
            return false;
        }

        public void Continue(Consequence step, PEMatchStateSnapshot snapshot)
        {
        }

        public PEXGraphicEvent[] Finale()
        {
            return new [] { SingleFinale() };
        }

        public PEXGraphicEvent SingleFinale()
        {
            // Reverses the field array in place, so the pick sequence lists the marbles from the
            // last listed to the first.
            System.Array.Reverse(lavaPicks);

            // Share slider calculations
            var pick = new PickSequenceGraphic(lavaPicks);
            GraphicPickUtils.CalculateSlidersAndOutsiders(pick, trackSnapshot, true);

            return new PEXGraphicEventDispenserPick(Performer, pick, SpecialPicks.FilterOfLavamancing);
        }
    }
    #endregion


    #region Sequence: Balm of Uttermost Stickiness (and graphic pick special pick event of Uttermost Stickiness)

    /// <summary>
    /// Finale packaging for <see cref="PotionEffectCause.AffectByUttermostSticky"/>.
    /// </summary>
    public class PotionEffectSequenceUttermostPick : IBridgeSequence
    {
        /// <summary>
        /// Its length comes from the cause, so this single pick can span several marbles, unlike
        /// the one-marble picks of the other sequences.
        /// </summary>
        private GraphicPick uttermostPick;
        private List<int> trackSnapshot;

        public int Performer { get; private set; }

        public bool IsSingleFinale => true;

        public bool Initiate(Cause starter, PEMatchStateSnapshot preApplySnapshot)
        {
            if (starter.id != (int)LogicMessageType.PotionEffectCause ||
                starter.parameters[(int)PotionEffectParams.PotionEffect] != (int)PotionEffectCause.AffectByUttermostSticky)
                return false;

            // The third effect-specific parameter sets how many marbles the pick covers.
            uttermostPick = new GraphicPick
            {
                trackIndex = starter.parameters[peFirstParamIndex],
                marbleIndex = starter.parameters[peFirstParamIndex + 1],
                length = starter.parameters[peFirstParamIndex + 2],
                storageIndex = -1,
                sliders = null,
                outsiders = 0
            };

            trackSnapshot = new List<int>(16);  // Preallocate, to avoid GC

            return true;
        }

        public void CauseApplied(PEMatchStateSnapshot afterCauseApplySnapshot)
        {
        }

        public bool CanContinue(Consequence possibleStep)
        {
            // Same single-absorption rule as Wisdom: once storageIndex leaves -1, the sequence
            // refuses further steps.
            return possibleStep.id == (int)LogicMessageType.MarbleInStorageConsequence &&
                   uttermostPick.storageIndex == -1;
        }

        public void Continue(Consequence step, PEMatchStateSnapshot snapshot)
        {
            if (CanContinue(step))
            {
                // The track is copied at the storage step, before the storage index is recorded,
                // to feed the finale's slider calculation.
                GraphicPickUtils.SaveSnapshot(snapshot.DispenserSnapshot.Tracks[uttermostPick.trackIndex], trackSnapshot);
                uttermostPick.storageIndex = step.parameters[(int)StorageParams.StorageIndex];
            }
        }

        public PEXGraphicEvent[] Finale()
        {
            return new [] { SingleFinale() };
        }

        public PEXGraphicEvent SingleFinale()
        {
            // Share slider calculations
            var pick = new PickSequenceGraphic(uttermostPick);
            GraphicPickUtils.CalculateSlidersAndOutsiders(pick, trackSnapshot, true);

            return new PEXGraphicEventDispenserPick(Performer, pick, SpecialPicks.BalmOfUttermostStickiness);
        }
    }
    #endregion


    #region Sequence: Potion of Magnetical Attraction (and graphic pick special pick event of Magnetical Attraction)

    /// <summary>
    /// Finale packaging for <see cref="PotionEffectCause.AffectByMagneticalAttraction"/>.
    /// </summary>
    public class PotionEffectSequenceMagneticalPick : IBridgeSequence
    {
        /// <summary>
        /// Two picks on the same track: the listed marble and the one right after it.
        /// </summary>
        private GraphicPick[] magneticalPicks;
        private List<int> trackSnapshot;
        private int nextPick;

        public int Performer { get; private set; }

        public bool IsSingleFinale => true;

        public bool Initiate(Cause starter, PEMatchStateSnapshot preApplySnapshot)
        {
            if (starter.id != (int)LogicMessageType.PotionEffectCause ||
                starter.parameters[(int)PotionEffectParams.PotionEffect] != (int)PotionEffectCause.AffectByMagneticalAttraction)
                return false;

            Performer = starter.parameters[(int)PotionEffectParams.Performer];

            magneticalPicks = new GraphicPick[2];

            magneticalPicks[0] = new GraphicPick
            {
                trackIndex = starter.parameters[peFirstParamIndex],
                marbleIndex = starter.parameters[peFirstParamIndex + 1],
                length = 1,
                storageIndex = -1
            };

            // Example: marble 4 from the cause gives picks on marbles 4 and 5 of that track.
            magneticalPicks[1] = new GraphicPick
            {
                trackIndex = starter.parameters[peFirstParamIndex],
                marbleIndex = starter.parameters[peFirstParamIndex + 1] + 1,
                length = 1,
                storageIndex = -1
            };

            trackSnapshot = new List<int>(16);  // Preallocate, to avoid GC
            nextPick = 0;   // Always starts from first one.

            return true;
        }

        public void CauseApplied(PEMatchStateSnapshot afterCauseApplySnapshot)
        {
        }

        public bool CanContinue(Consequence possibleStep)
        {
            // Up to two storage consequences, one per pick.
            return possibleStep.id == (int)LogicMessageType.MarbleInStorageConsequence &&
                   nextPick < magneticalPicks.Length;
        }

        public void Continue(Consequence step, PEMatchStateSnapshot snapshot)
        {
            if (CanContinue(step))
            {
                // The track copy is overwritten at each accepted step, so the finale works from
                // the state at the last storage consequence.
                GraphicPickUtils.SaveSnapshot(snapshot.DispenserSnapshot.Tracks[magneticalPicks[0].trackIndex], trackSnapshot);
                // The first storage consequence goes to the listed marble, the second to its
                // neighbour.
                magneticalPicks[nextPick].storageIndex = step.parameters[(int)StorageParams.StorageIndex];
                nextPick++;
            }
        }

        public PEXGraphicEvent[] Finale()
        {
            return new [] { SingleFinale() };
        }

        public PEXGraphicEvent SingleFinale()
        {
            // The in-place reversal puts the neighbouring marble first in the sequence handed to
            // the slider calculation.
            System.Array.Reverse(magneticalPicks);
            // Share slider calculations
            var pick = new PickSequenceGraphic(magneticalPicks);
            GraphicPickUtils.CalculateSlidersAndOutsiders(pick, trackSnapshot, true);

            return new PEXGraphicEventDispenserPick(Performer, pick, SpecialPicks.PotionOfMagneticalAttraction);
        }
    }
    #endregion


    #region Sequence: Blind Love

    /// <summary>
    /// Finale packaging for <see cref="PotionEffectCause.AffectByLove"/>.
    /// </summary>
    public class PotionEffectSequenceBlindLove : IBridgeSequence
    {
        /// <summary>
        /// Player targeted by the effect, taken from the first effect-specific parameter.
        /// </summary>
        private int loveTarget;
        /// <summary>
        /// Values gathered from storage consequences; the capacity of 3 matches the cap checked in
        /// CanContinue.
        /// </summary>
        private List<int> stolen;
        private int nextPick;

        public int Performer { get; private set; }

        public bool IsSingleFinale => true;

        public bool Initiate(Cause starter, PEMatchStateSnapshot preApplySnapshot)
        {
            if (starter.id != (int)LogicMessageType.PotionEffectCause ||
                starter.parameters[(int)PotionEffectParams.PotionEffect] != (int)PotionEffectCause.AffectByLove)
                return false;

            Performer = starter.parameters[(int)PotionEffectParams.Performer];
            loveTarget = starter.parameters[peFirstParamIndex];

            stolen = new List<int>(3);

            return true;
        }

        public void CauseApplied(PEMatchStateSnapshot afterCauseApplySnapshot)
        {
        }

        public bool CanContinue(Consequence possibleStep)
        {
            // The count is checked before each step, so one step with a repeat count can add
            // several entries at once.
            return possibleStep.id == (int)LogicMessageType.MarbleInStorageConsequence &&
                   stolen.Count < 3;
        }

        public void Continue(Consequence step, PEMatchStateSnapshot snapshot)
        {
            if (CanContinue(step))
            {
                // With a second parameter, parameters[0] is added that many times; otherwise it is
                // added once. Example: parameters {7, 2} add 7 twice.
                if (step.parameters.Length > 1)
                {
                    for (int i = 0; i < step.parameters[1]; i++)
                        stolen.Add(step.parameters[0]);
                }
                else
                    stolen.Add(step.parameters[0]);
            }
        }

        public PEXGraphicEvent[] Finale()
        {
            return new [] { SingleFinale() };
        }

        /// <summary>
        /// Event id 33 is passed as given. The payload is the stolen values with the target and the
        /// performer added through AddOnTop, laid out as the note below describes.
        /// </summary>
        public PEXGraphicEvent SingleFinale()
        {
            // Finale: performing-player-index, target-player-index, stolen1, stolen 2, stolen 3.
            return new PEXGraphicEvent(33, 
                stolen.ToArray().AddOnTop(loveTarget).AddOnTop(Performer));
        }
    }
    #endregion
}
