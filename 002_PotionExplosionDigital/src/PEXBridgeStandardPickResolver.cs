/*
 * Maps regular and professor pick message types to bridge sequences that fold a pick cause and its
 * storage or explosion consequences into one dispenser pick graphic event. Initiate reads
 * performer, track and marble through PickParams and must succeed before the other members are
 * used. Continue copies the picked track from the consequence's snapshot, and SingleFinale hands
 * that copy to GraphicPickUtils.CalculateSlidersAndOutsiders. Any other message type gets null
 * from the dispatcher.
 */
using System.Collections.Generic;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;
using PotionExplosionStandalone.Enums;

/// <summary>
/// Uses the PEDigitalRulez backup <see cref="PEMatchStateSnapshot"/> to decode track and marble-in-track
/// indices and provide them to the graphic pickers.
/// </summary>
public static class PEXBridgeStandardPickResolver
{
    public static IBridgeSequence PickResolutionSequence(int pickCause)
    {
        switch ((LogicMessageType)pickCause)
        {
            case LogicMessageType.RegularPick:
                return new RegularPickSequence();
            case LogicMessageType.ProfessorPick:
                return new ProfessorPickSequence();
        }
        return null;
    }

    #region Sequence: Regular Pick

    /// <summary>
    /// Finale packaging for <see cref="LogicMessageType.RegularPick"/>.
    /// </summary>
    public class RegularPickSequence : IBridgeSequence
    {
        /// <summary>
        /// Main pick; storageIndex stays -1 until the first storage consequence.
        /// </summary>
        private GraphicPick regularPick;
        /// <summary>
        /// Explosions reported after the pick, all on the main pick's track, kept in arrival order.
        /// </summary>
        private List<GraphicPick> explosions;
        private int lastStep;
        private List<int> trackSnapshot;
        
        public int Performer { get; private set; }

        public bool IsSingleFinale => true;

        public bool Initiate(Cause starter, PEMatchStateSnapshot preApplySnapshot)
        {
            if (starter.id != (int)LogicMessageType.RegularPick)
                return false;

            Performer = starter.parameters[(int)PickParams.Performer];

            regularPick = new GraphicPick
            {
                trackIndex = starter.parameters[(int)PickParams.Track],
                marbleIndex = starter.parameters[(int)PickParams.Marble],
                length = 1,
                storageIndex = -1
            };

            explosions = new List<GraphicPick>();
            lastStep = (int)LogicMessageType.RegularPick;

            trackSnapshot = new List<int>(16);  // Preallocate, to avoid GC

            return true;
        }

        public void CauseApplied(PEMatchStateSnapshot afterCauseApplySnapshot)
        {
        }

        /// <summary>
        /// Accepts every storage or explosion consequence with no count limit, so the sequence
        /// keeps absorbing steps for as long as they are offered.
        /// </summary>
        public bool CanContinue(Consequence possibleStep)
        {
            return possibleStep.id == (int) LogicMessageType.MarbleInStorageConsequence ||
                   possibleStep.id == (int) LogicMessageType.MarbleExplodedConsequence;
        }
        
        public void Continue(Consequence step, PEMatchStateSnapshot snapshot)
        {
            if (step.id == (int)LogicMessageType.MarbleInStorageConsequence)
            {
                // The track copy is refreshed on every storage step, even repeated ones, so the
                // finale sees the state at the last absorbed step.
                GraphicPickUtils.SaveSnapshot(snapshot.DispenserSnapshot.Tracks[regularPick.trackIndex], trackSnapshot);
                // Only the first storage step fills the main pick; later ones only refresh the
                // track copy.
                if (regularPick.storageIndex == -1)
                {
                    regularPick.storageIndex = step.parameters[(int) StorageParams.StorageIndex];
                    // An optional second parameter widens the main pick beyond one marble.
                    if (step.parameters.Length > 1)
                        regularPick.length = step.parameters[1];
                    lastStep = step.id;
                }
            }
            else if (step.id == (int) LogicMessageType.MarbleExplodedConsequence)
            {
                GraphicPickUtils.SaveSnapshot(snapshot.DispenserSnapshot.Tracks[regularPick.trackIndex], trackSnapshot);
                // Explosion parameters hold the marble index in [0], a value kept in length in [1]
                // and the storage index in [2]; the track is always the main pick's.
                explosions.Add(new GraphicPick
                {
                    trackIndex = regularPick.trackIndex,
                    marbleIndex = step.parameters[0],
                    length = step.parameters[1],  // Abuse of this parameter... OK!
                    storageIndex = step.parameters[2]
                });
                lastStep = step.id;
            }
        }

        public PEXGraphicEvent[] Finale()
        {
            return new [] { SingleFinale() };
        }

        public PEXGraphicEvent SingleFinale()
        {
            // Share slider calculations
            var pick = new PickSequenceGraphic(1 + explosions.Count);   // Inject the main marbleStored and make pick sequence ready for pick player UI to use them
            // Slot 0 holds the main pick and the explosions follow. Example: two explosions give a
            // sequence of 3.
            pick.sequence[0] = regularPick;
            for (int i = 0; i < explosions.Count; i++)
            {
                pick.sequence[i + 1] = explosions[i];
            }

            GraphicPickUtils.CalculateSlidersAndOutsiders(pick, trackSnapshot, true);

            return new PEXGraphicEventDispenserPick(Performer, pick, SpecialPicks.None);
        }
    }
    #endregion

    #region Sequence: Professor Pick

    /// <summary>
    /// Finale packaging for <see cref="LogicMessageType.ProfessorPick"/>.
    /// </summary>
    public class ProfessorPickSequence : IBridgeSequence
    {
        private GraphicPick professorPick;
        private List<int> trackSnapshot;
        
        public int Performer { get; private set; }

        public bool IsSingleFinale => true;

        public bool Initiate(Cause starter, PEMatchStateSnapshot preApplySnapshot)
        {
            if (starter.id != (int)LogicMessageType.ProfessorPick)
                return false;

            Performer = starter.parameters[(int)PickParams.Performer];

            professorPick = new GraphicPick
            {
                trackIndex = starter.parameters[(int)PickParams.Track],
                marbleIndex = starter.parameters[(int)PickParams.Marble],
                length = 1,
                storageIndex = -1
            };

            trackSnapshot = new List<int>(16);  // Preallocate, to avoid GC

            return true;
        }

        public void CauseApplied(PEMatchStateSnapshot afterCauseApplySnapshot)
        {
        }

        public bool CanContinue(Consequence possibleStep)
        {
            // One storage consequence closes the sequence.
            return possibleStep.id == (int) LogicMessageType.MarbleInStorageConsequence &&
                   professorPick.storageIndex == -1;
        }

        public void Continue(Consequence step, PEMatchStateSnapshot snapshot)
        {
            if (CanContinue(step))
            {
                // Professor stops after in-storage, the snapshot is saved to share the common slider code.
                GraphicPickUtils.SaveSnapshot(snapshot.DispenserSnapshot.Tracks[professorPick.trackIndex], trackSnapshot);
                professorPick.storageIndex = step.parameters[(int)StorageParams.StorageIndex];
            }
        }
        
        public PEXGraphicEvent[] Finale()
        {
            return new [] { SingleFinale() };
        }

        public PEXGraphicEvent SingleFinale()
        {
            // Share slider calculations
            var pick = new PickSequenceGraphic(professorPick);
            GraphicPickUtils.CalculateSlidersAndOutsiders(pick, trackSnapshot, true);

            return new PEXGraphicEventDispenserPick(Performer, pick, SpecialPicks.Professor);
        }
    }
    #endregion
}
