/*
 * Turns a player's picks of slots in the rulebook's dispenser snapshot into int arrays, and
 * brewing-table placements into an int list. A caller sets Rulebook and asks
 * MakePotionWithPickResolutionBuild for a builder matching a potion effect. It then feeds picks
 * through Build: the first accepted pick goes to the builder's StartBuild and later ones to its
 * Build. Each builder keeps a highlights list of slots that may be picked next, narrowed after
 * every pick, and a picks list that its Finalize encodes. The helper's Finalize drops the current
 * builder, ending the build, while the prismatic builder is made and driven separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LSA.Logic.GenericInfrastructure;
using PEX.Extentions;
using PotionExplosionDigital.Rules;
using UnityEngine;
using DispenserTracks = System.Collections.Generic.List<System.Collections.Generic.IEnumerator<int>>;

public class PEXCauseMakerHelper
{
	/// <summary>
	/// StartBuild takes the first pick and Build each later one, both returning whether the pick
	/// was accepted; Highlights lists the slots allowed next, and IsValid tells whether Finalize
	/// has enough picks to encode.
	/// </summary>
	public interface IPotionWithPickResolutionBuild
	{
		bool IsValid { get; }
		IEnumerable<SlotIndex> Highlights { get; }
		int HighlightsCount { get; }
		bool StartBuild(SlotIndex firstPick);
		bool Build(SlotIndex pick);
		int[] Finalize();
	}

	/// <summary>
	/// Lets the player take the top slot (row 0) of several tracks, at most one per ingredient;
	/// Finalize returns the chosen track numbers in pick order.
	/// </summary>
	public class AbyssalDraftPotionResolutionBuild : IPotionWithPickResolutionBuild
	{
		/// <summary>
		/// Ingredient ids already picked; a later slot holding one of them is ignored.
		/// </summary>
		HashSet<int>	takenIngredients;
        List<SlotIndex>	picks;

        PEDigitalRulez rulebook;
        List<SlotIndex> highlightsList;

        public AbyssalDraftPotionResolutionBuild( PEDigitalRulez rulebook )
        {
            this.rulebook        = rulebook;
            takenIngredients     = new HashSet<int>();
            picks                = new List<SlotIndex>( 5 );

			var dSnap            = this.rulebook.Snapshot.DispenserSnapshot;
            highlightsList       = new List<SlotIndex>();
			// Only tracks 0 to 4 are scanned, and only row 0 of a non-empty track is offered.
			for( int i = 0; i < 5; i++ )
			{
				if( dSnap.GetTrackSize( i ) > 0 && !this.takenIngredients.Contains( dSnap.GetMarble( i, 0 ) ) )
					highlightsList.Add( new SlotIndex() { track = i, row = 0 } );
			}
        }

        public bool IsValid
        {
            get;
            private set;
        }

        public IEnumerable<SlotIndex> Highlights
        {
            get { return highlightsList; }
        }

        public int HighlightsCount
        {
            get { return highlightsList.Count; }
        }

        public bool StartBuild(SlotIndex firstPick)
        {
            var dSnap = this.rulebook.Snapshot.DispenserSnapshot;

            // A first pick below row 0 is refused and leaves the build unstarted, so the helper's
            // next Build call tries the next pick as a first pick again.
            if( firstPick.row == 0 )
            {
                picks.Add( firstPick );
                IsValid = true;
                var ing = dSnap.GetMarble( firstPick );
                takenIngredients.Add( ing );
                // Drops every highlight holding the same ingredient, so only other ingredients
                // stay offered.
                highlightsList.RemoveAll( s => dSnap.GetMarble( s.track, s.row ) == ing );
                return true;
            }

            return false;
        }

        public bool Build(SlotIndex pick)
        {
            var dSnap = this.rulebook.Snapshot.DispenserSnapshot;
			if( pick.row == 0 )
            {
				var ing	= dSnap.GetMarble( pick );
                // A repeated ingredient is ignored, yet the method still returns true, so the pick
                // counts as accepted without changing the result.
                if( !takenIngredients.Contains( ing ) )
                {
                    picks.Add( pick );
                    takenIngredients.Add( ing );
                    highlightsList.RemoveAll( s => dSnap.GetMarble( s.track, s.row ) == ing );
                }

                return true;
			}

			return false;
		}

		public int[] Finalize()
		{
            var retList = new int[picks.Count];
			for( int i = 0; i < retList.Length; i++ )
			{
				// Example: picks on track 2 and then track 0 give [2, 0].
				retList[i] = picks[i].track;
			}

            return retList;
		}
	}

	/// <summary>
	/// Lets the player pick two adjacent slots with different ingredients on one track; Finalize
	/// returns the track and the lower row of the pair.
	/// </summary>
	public class MagneticalPotionResolutionBuild : IPotionWithPickResolutionBuild
	{
		HashSet<int>	takenIngredients;
		List<SlotIndex>	picks;
		int firstPickType;

        PEDigitalRulez rulebook;
        List<SlotIndex> highlightsList;

		public MagneticalPotionResolutionBuild( PEDigitalRulez rulebook )
        {
            this.rulebook        = rulebook;
            picks                = new List<SlotIndex>( 2 );

            highlightsList       = new List<SlotIndex>();
            // Highlights both slots of every adjacent pair with different ingredients within rows
            // 0 to 7, and toTake keeps a slot shared by two such pairs from being added twice.
            // Example: A A B C adds rows 1 and 2 at the A-B change, then only row 3 at the B-C
            // change. Row 0 always equals lastId, so row - 1 is never negative.
            var tracks           = rulebook.Snapshot.DispenserSnapshot.Tracks;
            for( int i = 0; i < tracks.Count; i++ )
            {
				int row		= 0;
				int lastId	= rulebook.Snapshot.DispenserSnapshot.GetMarble( i, 0 );
				bool toTake	= false;
				while( tracks[i].MoveNext() )
				{
					if( row < 8 )
					{
						if( tracks[i].Current != lastId )
						{
							if( !toTake )
								highlightsList.Add( new SlotIndex() { track = i, row = row-1 } );
							highlightsList.Add( new SlotIndex() { track = i, row = row } );
							toTake = true;
						}
                        else
                        {
                            toTake = false;
                        }

						lastId = tracks[i].Current;
					}

					++row;
				}
			}
		}

		public bool IsValid
		{
			get;
			private set;
		}

		public IEnumerable<SlotIndex> Highlights
		{
			get
			{
				return highlightsList;
			}
		}

		public int HighlightsCount
		{
			get
			{
				return highlightsList.Count;
			}
		}

		/// <summary>
		/// The first pick is not checked against the highlights, and the method always returns
		/// true.
		/// </summary>
		public bool StartBuild(SlotIndex firstPick)
        {
            var dSnap = rulebook.Snapshot.DispenserSnapshot;

            picks.Add( firstPick );
			firstPickType = dSnap.GetMarble( firstPick );

			// deleting everything except 2 pick range
            highlightsList.RemoveAll( s => s.track != firstPick.track || ( s.row != firstPick.row - 1 && s.row != firstPick.row + 1 ) );
			// Leaves at most the slots directly above and below the first pick that hold a
			// different ingredient.
			highlightsList.RemoveAll( s => dSnap.GetMarble( s ) == firstPickType );

			return true;
		}

		public bool Build(SlotIndex pick)
        {
            var dSnap = rulebook.Snapshot.DispenserSnapshot;

			// Once two picks are held, every further pick is refused.
			if( picks.Count < 2 )
			{
                if( Mathf.Abs( picks[0].row - pick.row ) == 1)
                {
                    if( picks[0].track == pick.track && firstPickType != rulebook.Snapshot.DispenserSnapshot.GetMarble( pick ) )
                    {
                        picks.Add( pick );
                        IsValid = true;
                        // Sorting puts the lower row first for Finalize; clearing the highlights
                        // makes HighlightsCount zero, so the helper's CanContinueBuild turns
                        // false.
                        picks.Sort( ( p1, p2 ) => p1.row.CompareTo( p2.row ) );
                        highlightsList.Clear();

                        return true;
                    }
                }
			}

			return false;
		}

		public int[] Finalize()
		{
            var retList = new int[2];
            // Example: rows 4 and then 3 on track 1, once sorted, give [1, 3].
            retList[0] = picks[0].track;
            retList[1] = picks[0].row;

            return retList;
		}
	}

	/// <summary>
	/// Lets the player pick a run of two or more adjacent slots holding the same ingredient on one
	/// track; Finalize returns the track, the lowest row and the run length.
	/// </summary>
	public class UttermostPotionResolutionBuild : IPotionWithPickResolutionBuild
	{
		HashSet<int>	takenIngredients;
		List<SlotIndex>	picks;
		int pickType;

        PEDigitalRulez rulebook;
        List<SlotIndex> highlightsList;


		public UttermostPotionResolutionBuild( PEDigitalRulez rulebook )
        {
            this.rulebook        = rulebook;
            picks                = new List<SlotIndex>( 8 );

            highlightsList       = new List<SlotIndex>();
            // Highlights every slot in a run of at least two equal ingredients within rows 0 to 7.
            // Example: A A A B adds rows 0 and 1 when row 1 matches, then row 2; toTake stops row
            // 1 being added a second time.
            var tracks           = rulebook.Snapshot.DispenserSnapshot.Tracks;
            for( int i = 0; i < tracks.Count; i++ )
            {
				int row		= 0;
				int lastId	= -1;
				bool toTake	= false;
				while( tracks[i].MoveNext() )
				{
					if( row < 8 )
					{
						if( tracks[i].Current == lastId )
						{
							if( !toTake )
								highlightsList.Add( new SlotIndex() { track = i, row = row-1 } );
							highlightsList.Add( new SlotIndex() { track = i, row = row } );
							toTake = true;
						}
                        else
                        {
                            toTake = false;
                        }

						lastId = tracks[i].Current;
					}

					++row;
				}
			}
		}

		public bool IsValid
		{
			get;
			private set;
		}

		public IEnumerable<SlotIndex> Highlights
		{
			get
			{
				return highlightsList;
			}
		}

		public int HighlightsCount
		{
			get
			{
				return highlightsList.Count;
			}
		}

		public bool StartBuild(SlotIndex firstPick)
		{
			picks.Add( firstPick );

            var dSnap = this.rulebook.Snapshot.DispenserSnapshot;
			pickType = dSnap.GetMarble( firstPick );

			// deleting everything except 2 pick range
            highlightsList.RemoveAll( s => s.track != firstPick.track || ( s.row != firstPick.row - 1 && s.row != firstPick.row + 1 ) );
			// Leaves only the slots directly above and below the first pick that hold the same
			// ingredient.
			highlightsList.RemoveAll( s => dSnap.GetMarble( s ) != pickType );

            return true;
		}

		public bool Build(SlotIndex pick)
		{
            var dSnap = this.rulebook.Snapshot.DispenserSnapshot;
            // Later picks must stay on the first pick's track and match its ingredient.
            if( picks[0].track != pick.track )
                return false;

            if( dSnap.GetMarble( pick ) != pickType )
                return false;

            // A pick is taken only if it extends the run by one row at either end. Example: picks
            // at rows 3 and 4 accept row 5 or row 2 and refuse row 7.
            if( picks.Last().row == pick.row - 1 || picks[0].row == pick.row + 1 )
            {
                picks.Add( pick );
                picks.Sort( ( p1, p2 ) => p1.row.CompareTo( p2.row ) );
                highlightsList.Remove( pick );
                // After sorting, the new pick sits at one end, and the slot beyond that end is
                // offered next if it holds the same ingredient, lies inside the track and is below
                // row 8.
                if( picks.Last() == pick && pick.row + 1 < dSnap.GetTrackSize( pick.track ) && pick.row + 1 < 8 && dSnap.GetMarble( pick.track, pick.row + 1 ) == pickType )
                {
                    highlightsList.Add( new SlotIndex() { track = pick.track, row = pick.row + 1 } );
                }
                else if( picks[0] == pick && pick.row - 1 >= 0 && dSnap.GetMarble( pick.track, pick.row - 1 ) == pickType )
                {
                    highlightsList.Add( new SlotIndex() { track = pick.track, row = pick.row - 1 } );
                }

                // One pick is not a run; two or more are needed.
                IsValid = ( picks.Count >= 2 );

                return true;
			}

			return false;
		}

		public int[] Finalize()
		{
			var retList = new int[3];
			retList[0] = picks[0].track;
			retList[1] = picks[0].row;
			// Example: rows 2, 3 and 4 of track 0 give [0, 2, 3].
			retList[2] = picks.Count;
			return retList;
		}
	}

	/// <summary>
	/// Lets the player pick up to five slots holding one ingredient anywhere on a single track;
	/// Finalize returns the track followed by the picked rows in ascending order.
	/// </summary>
	public class LavamancingPotionResolutionBuild : IPotionWithPickResolutionBuild
	{
		HashSet<int>	takenIngredients;
		List<SlotIndex>	picks;
		int pickType;

        PEDigitalRulez rulebook;
        List<SlotIndex> highlightsList;

		public LavamancingPotionResolutionBuild( PEDigitalRulez rulebook )
        {
            this.rulebook        = rulebook;
            picks                = new List<SlotIndex>( 5 );

            highlightsList       = new List<SlotIndex>();
			// Before the first pick, each of tracks 0 to 4 is offered as row -1.
			for( int i = 0; i < 5; i++ )
				highlightsList.Add( new SlotIndex() { track = i, row = -1 } );
		}

		public bool IsValid
		{
			get;
			private set;
		}

		public IEnumerable<SlotIndex> Highlights
		{
			get
			{
				return highlightsList;
			}
		}

		public int HighlightsCount
		{
			get
			{
				return highlightsList.Count;
			}
		}

		public bool StartBuild(SlotIndex firstPick)
		{
	        picks.Add( firstPick );
	        // A single pick already makes this build valid.
	        IsValid = true;

            var dSnap = this.rulebook.Snapshot.DispenserSnapshot;
            pickType = dSnap.GetMarble( firstPick );

            highlightsList.Clear();
            // Replaces all highlights with every other slot in rows 0 to 7 of the picked track
            // that holds the first pick's ingredient.
            var track = rulebook.Snapshot.DispenserSnapshot.Tracks[firstPick.track];
            int row = 0;
            while( track.MoveNext() )
            {
                if( track.Current == pickType && row != firstPick.row && row < 8 )
                    highlightsList.Add( new SlotIndex() { track = firstPick.track, row = row } );

                ++row;
            }

            return true;
		}

		public bool Build(SlotIndex pick)
		{
            var dSnap = this.rulebook.Snapshot.DispenserSnapshot;
            if( picks[0].track != pick.track )
                return false;

            if( pickType != dSnap.GetMarble( pick ) )
                return false;

            // Build does not check against the highlights, so a row already picked is refused
            // here.
            if( picks.Any( p => p.row == pick.row ) )
                return false;

            // Five picks, counting the first, is the ceiling.
            if( picks.Count < 5 )
            {
                picks.Add( pick );
                picks.Sort( ( p1, p2 ) => p1.row.CompareTo( p2.row ) );
                highlightsList.Remove( pick );
                return true;
            }

            return false;
		}

		public int[] Finalize()
		{
            var retList = new int[picks.Count + 1];
            retList[0] = picks[0].track;
            // Example: rows 6 and then 1 on track 3, once sorted, give [3, 1, 6].
            for( int i = 0; i < picks.Count; ++i )
            {
                retList[i + 1] = picks[i].row;
            }

            return retList;
		}
	}

    /// <summary>
    /// Optional supplier of autofill causes, called by GenerateAutofill when set.
    /// </summary>
    public Func<Cause[]> AutofillFunction=null;
	/// <summary>
	/// The builder in progress; null means no build, as IsBuilding reports.
	/// </summary>
	IPotionWithPickResolutionBuild	currentBuild;
	/// <summary>
	/// False until StartBuild accepts a first pick; decides whether the helper's Build calls
	/// StartBuild or Build.
	/// </summary>
	bool currentBuildStarted;

	/// <summary>
	/// Must be set before a builder is made, since the builders read its dispenser snapshot.
	/// </summary>
	public PotionExplosionDigital.Rules.PEDigitalRulez Rulebook { private get; set; }

    public bool IsBuilding
    {
        get { return currentBuild != null; }
    }

    public bool CanContinueBuild
    {
        get { return HighlightsCount != 0; }
    }

    public bool IsValid
    {
        get { return ( currentBuild != null && currentBuild.IsValid ); }
    }

    public IEnumerable<SlotIndex> Highlights
    {
    	get { return currentBuild != null ? currentBuild.Highlights : null; }
    }

    public int HighlightsCount
    {
    	// -1 when no build is in progress, which sets it apart from a build that has no slots left
    	// to pick.
    	get { return currentBuild != null ? currentBuild.HighlightsCount : -1; }
    }

	public PEXCauseMakerHelper()
	{
		currentBuild = null;
	}

	/// <summary>
	/// Replaces any current builder. Effects 3, 8, 7 and 6 map to the four builders above; any
	/// other value leaves no build and returns null.
	/// </summary>
	public IPotionWithPickResolutionBuild MakePotionWithPickResolutionBuild( int potionEffect )
    {
        currentBuild = null;

        switch( potionEffect )
        {
			case( 3 ):
				currentBuild = new AbyssalDraftPotionResolutionBuild( this.Rulebook );
				break;
            case( 8 ):
                currentBuild = new MagneticalPotionResolutionBuild( this.Rulebook );
                break;
            case( 7 ):
                currentBuild = new UttermostPotionResolutionBuild( this.Rulebook );
                break;
            case( 6 ):
                currentBuild = new LavamancingPotionResolutionBuild( this.Rulebook );
                break;
            default:
                return null;
        }

		// A new builder starts unstarted, so the next pick goes to its StartBuild.
		currentBuildStarted = false;
        return currentBuild;
    }

	/// <summary>
	/// Needs a builder from MakePotionWithPickResolutionBuild, since currentBuild is used without a
	/// null check. A refused first pick keeps the build unstarted, so the next pick is again
	/// treated as a first pick.
	/// </summary>
	public bool Build( SlotIndex pick )
	{
		if( !currentBuildStarted )
		{
			currentBuildStarted = currentBuild.StartBuild( pick );
			return currentBuildStarted;
		}
		else
		{
			return currentBuild.Build( pick );
		}
	}

    public int[] Finalize()
    {
		// Clearing currentBuild ends the build: IsBuilding turns false, and a new builder must be
		// made before more picks.
		var retList = currentBuild.Finalize();
		currentBuild = null;
		return retList;
    }

    public PrismaticPotionResolutionBuilt MakePrismaticPotionResolutionBuild()
    {
        return new PrismaticPotionResolutionBuilt( Rulebook );
    }

    public Cause[] GenerateAutofill()
    {
        if(AutofillFunction != null)
        {
            return AutofillFunction();
        }
        // Without a function set, an empty array is returned rather than null.
        return new Cause[]{};
    }

}

/// <summary>
/// Records which flask ingredients the player places into brewing-table potions in place of which
/// ingredients, capped by flask size and by the interactions offered, and encodes them as a list of
/// ints.
/// </summary>
public class PrismaticPotionResolutionBuilt
{
	/// <summary>
	/// One placement: the flask ingredient put in, the ingredient it replaces and the brewing-table
	/// slot of the target potion.
	/// </summary>
	struct PrismaticBrewStep
	{
		public int flaskIngredient;
		public int targetIngredient;
		public int targetPotion;
	};

	PEDigitalRulez rulebook;
	List<PrismaticBrewStep>	prismBrewSteps;
	PrismaticBrewAvailableInteractionStep[] availableInteractions;
	/// <summary>
	/// Placements still allowed; StartBuild sets it and each recorded step lowers it by one.
	/// </summary>
	int maxInteractionCount;

	public PrismaticPotionResolutionBuilt(PEDigitalRulez rulebook)
	{
		this.rulebook        = rulebook;
		prismBrewSteps = new List<PrismaticBrewStep>();
	}

	public bool IsFinalizeReady
	{
		// Ready when nothing could be placed at all or at least one placement has been recorded.
		get { return maxInteractionCount == 0 || prismBrewSteps.Count > 0; }
	}

    public bool CanContinueBuild
    {
        get { return (maxInteractionCount != 0); }
    }

	/// <summary>
	/// Caps placements at the smaller of the player's flask size and the sum of the offered
	/// interaction counts. Example: a flask size of 3 with interactions offering 2 and 4 gives 3.
	/// The array is kept for Build, and the method always returns true.
	/// </summary>
	public bool StartBuild(int player,PrismaticBrewAvailableInteractionStep[] availableInteractions)
	{
		int allAllowedCount = 0;
		foreach ( var item in availableInteractions ) { allAllowedCount += item.AvailableInteractionCount;}
		maxInteractionCount = Mathf.Min(this.rulebook.Snapshot.Players[player].FlaskSize,allAllowedCount);
		this.availableInteractions = availableInteractions;

		return true;
	}

	public void Build(int slotId, int replacedIngredient, int ingredientType)
	{
		// Each brewing slot entry of the matching potion that has the same replaced ingredient and
		// a free place records one step and uses up one place and one allowed placement; a call
		// that matches nothing records nothing.
		if (maxInteractionCount > 0)
		{
			for (int i = 0; i < availableInteractions.Length; ++i)
			{
				if (availableInteractions[i].brewingTableSlotIndex == slotId)
				{
					for (int j = 0; j < availableInteractions[i].BrewingSlots.Count; ++j)
					{
						if (
							availableInteractions[i].BrewingSlots[j].replacedIngredient == replacedIngredient &&                             
							availableInteractions[i].BrewingSlots[j].freeSlotsCount > 0)
						{
							maxInteractionCount--;
							availableInteractions[i].BrewingSlots[j].freeSlotsCount--;
							PrismaticBrewStep prismBrewStep;
							prismBrewStep.flaskIngredient = ingredientType;
							prismBrewStep.targetIngredient = replacedIngredient;
							prismBrewStep.targetPotion = slotId;
							prismBrewSteps.Add(prismBrewStep);
						}
					}
				}
			}
		}
	}

	public List<int> Finalize()
	{
		// Layout: the flask ingredients of all steps, padded with 15 to at least three entries,
		// then for each of up to two target potions its slot id followed by four counts of
		// replaced ingredients indexed by ingredient. Steps aimed at a third potion add only their
		// flask ingredient.
		var retList = new List<int>(15);

		int[] list1 = new int[4];
		int[] list2 = new int[4];

		int dest1 = -1;
		int dest2 = -1;


		//pick ids:
		for (int i = 0; i < prismBrewSteps.Count; ++i)
		{
			retList.Add(prismBrewSteps[i].flaskIngredient);

			//target ids:
			if (dest1 == -1)
			{
				dest1 = prismBrewSteps[i].targetPotion;
				// targetIngredient indexes a four-entry array, so it must lie in 0 to 3.
				list1[prismBrewSteps[i].targetIngredient] += 1;
			}
			else if (dest1 == prismBrewSteps[i].targetPotion)
			{
				list1[prismBrewSteps[i].targetIngredient] += 1;
			}
			else if (dest2 == -1)
			{
				dest2 = prismBrewSteps[i].targetPotion;
				list2[prismBrewSteps[i].targetIngredient] += 1;
			}
			else if (dest2 == prismBrewSteps[i].targetPotion)
			{
				list2[prismBrewSteps[i].targetIngredient] += 1;
			}
		}

		// Example: two steps putting ingredients 2 and 0 into potion 5, both replacing ingredient
		// 1, give 2, 0, 15, then 5, 0, 2, 0, 0.
		while (retList.Count < 3)
		{
			retList.Add(15);
		}

		//destination ids
		if(dest1 != -1)
		{
			retList.Add(dest1);
			retList.AddRange(list1);
		}

		if(dest2 != -1)
		{
			retList.Add(dest2);
			retList.AddRange(list2);
		}

		// Steps are cleared after encoding, so a second Finalize with no new steps returns only
		// 15, 15, 15.
		prismBrewSteps.Clear();

		return retList;
	}
}
