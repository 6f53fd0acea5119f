/*
 * Chooses a turn for the active player by walking a fixed priority of moves and emitting Cause
 * objects for the first move that yields any. GetBestPlay asks computeWaitConsequence, which
 * checks the actions the active player may take and tries them in order: a simulated dispenser
 * pick, a professor pick, potion activation, brewing, cupping ingredients and drawing a potion. It
 * ends the turn when none of these applies. Several choosers score candidates by running them
 * through the simulator handed to the base class and summing the consequences in
 * evaluateSimulationResults, with a greedy scan of the dispenser tracks as fallback. Activating a
 * potion appends the cause for its effect, built by the same per-potion helpers that decide
 * whether activation is worthwhile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using LSA.Logic.GenericInfrastructure;
using PE.Component.Data;

using PotionExplosionDigital.AI;
using PotionExplosionDigital.Rules;
using PotionExplosionDigital.Rules.Utils;

using PEX.Extentions;
using UnityEngine;


namespace PE_RulesDebug
{
	/// <summary>
	/// Holds no state of its own beyond ShouldUseProfessor; every choice is recomputed from the
	/// snapshot passed in, and every simulation goes through the simulator given to the base
	/// constructor.
	/// </summary>
	public class DumbDebugAI : PEAIBackbone
	{
        /// <summary>
        /// When false, which is this auto-property's default, computeWaitConsequence skips the
        /// professor pick even if the player is allowed one, so the chain moves on to activation.
        /// </summary>
        public bool ShouldUseProfessor { get; set; }

        /// <summary>
        /// Passes the simulator to the base class; the simulator field used by the simulated
        /// choosers below is reached through that base.
        /// </summary>
        public DumbDebugAI( PEDigitalRulesSimulator simulator ) : base(simulator)
        {
            
        }

        /// <summary>
        /// Yields a single null and returns without adding anything to list; the play itself comes
        /// from the synchronous overload below.
        /// </summary>
        public override IEnumerator GetBestPlay(ActionList list, PEMatchStateSnapshot state)
        {            
            yield return null;
        }

        /// <summary>
        /// Wraps the causes from computeWaitConsequence in an ActionList and logs the first one by
        /// its PECause.Desctiption name.
        /// </summary>
        public override ActionList GetBestPlay(PEMatchStateSnapshot snapshot )
        {            
            List<Cause> consequence = new List<Cause>();
            consequence.AddRange(computeWaitConsequence(snapshot));
            
            // computeWaitConsequence falls back to an END_TURN cause, so the list here is never
            // empty and the log line runs on every call.
            if (consequence.Count > 0)
            {
                Console.WriteLine("Player CAUSE " + (PECause.Desctiption)consequence[0].id);
            }


            return new ActionList
            {
                actions = consequence,
            };
        }

        /// <summary>
        /// Maps a potion type to the cause that carries its effect. Love and stickiness go through
        /// their simulated choosers, and any type not listed gives an empty list. activatePotions
        /// calls this after the activation cause is already queued.
        /// </summary>
        private List<Cause> computePotionEffectConsequence(int potionType, PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            
            Console.WriteLine("computePotionEffectConsequence");
            
            switch(potionType)
            {
                case PotionInstance.ABYSS:
                    cause.AddRange(abyssalDraftPick(snapshot));
                    break;
                case PotionInstance.LAVAMANCING:
                    cause.AddRange(lavamancingPick(snapshot));
                    break;
                case PotionInstance.LOVE:
                    cause.AddRange(simulateLoveElixirChoosePlayer(snapshot));
                    break;
                case PotionInstance.MAGNET:
                    cause.AddRange(magneticalAttractionPick(snapshot));
                    break;
                case PotionInstance.PRISMATIC:
                    cause.AddRange(prismaticBrew(snapshot));
                    break;
                case PotionInstance.SANDS:
                    cause.AddRange(sandsOfTimeChoosePotion(snapshot));
                    break;
                case PotionInstance.STICKINESS:
                    cause.AddRange(simulateUttermostStickinessPick(snapshot));
                    break;
                case PotionInstance.WISDOM:
                    cause.AddRange(wisdomPick(snapshot));
                    break;
            }
            
            return cause;
        }


        /// <summary>
        /// Tries each kind of move in a fixed order, and each stage runs only if the player may
        /// take that action and no earlier stage produced a cause. The result therefore holds the
        /// causes of exactly one stage, or a lone END_TURN.
        /// </summary>
        private List<Cause> computeWaitConsequence( PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            int[] possiblePlayerActions = snapshot.ActivePlayerSnapshot.GetPossibleActionsAsCauseParamaters();
            // Turning the allowed actions into a set makes each membership check below a hash
            // lookup; repeated action codes collapse into one entry.
            HashSet<int> hashActions = new HashSet<int>(possiblePlayerActions);

            if(hashActions.Contains(PEAutoPilotInput.PICK_SIMULATED_SOLO) )
            {
                cause.AddRange(simulatedRegularPick(snapshot));
            }
            
            // Besides the cause count and the permission check, this stage also needs
            // ShouldUseProfessor to be set.
            if(cause.Count == 0 && hashActions.Contains(PEAutoPilotInput.PROFESSOR_PICK) && ShouldUseProfessor )
            {                
                cause.AddRange(professorPick(snapshot));
            }
            
            if(cause.Count == 0 && hashActions.Contains(PEAutoPilotInput.ACTIVATE))
            {
                cause.AddRange(activatePotions(snapshot));
            }
            
            if(cause.Count==0 && hashActions.Contains(PEAutoPilotInput.BREW) )
            {
                // brewPotions asks PERulesHelper for a brew first and falls back to its own
                // ingredient matching only if that gives nothing.
                cause.AddRange(brewPotions(snapshot, true)); // useSimulator
            }
            
            if(cause.Count==0 && hashActions.Contains(PEAutoPilotInput.CUP))
            {
                // stockIngredients returns nothing when the flask has no room or there are no
                // unassigned ingredients, letting the chain reach the draw stage.
                cause.AddRange(stockIngredients(snapshot));
            }
            
            if(cause.Count == 0 && hashActions.Contains( PEAutoPilotInput.DRAW_POTION))
            {                  
                //bot should spend all his potion from the starter pool
                if(snapshot.PotionStackSnapshot.StarterPotionPoolSize > 0)
                {
                    // MoveNext is called once, so only the first potion the starter pool yields is
                    // taken; the size check above ensures there is one to read.
                    var e = snapshot.PotionStackSnapshot.StarterPotionPool;
                    e.MoveNext();
                    uint pot = e.Current;
                    
                    Console.WriteLine("Player " + snapshot.ActivePlayer + " chooses " + pot);
                    cause.Add(new Cause( PEAutoPilotInput.DRAW_POTION, snapshot.ActivePlayer, (int)pot ));
                }
                else
                {
                    // Keeps the last potion the draw enumerator yields unless a prismatic one
                    // comes up first, which stops the scan. For draws [love, prismatic, X] it
                    // picks the prismatic; for [love, X] it picks X.
                    var e = snapshot.PotionStackSnapshot.AvailablePotionDraw;
                    // Stays 0 when the enumerator yields nothing, and the draw cause below is
                    // still built with that 0.
                    uint pot =0;
                    while(e.MoveNext()){
                        PotionInstance potion = e.Current;
                        pot = potion.InstanceID;
                        if(potion.type == PotionInstance.PRISMATIC )
                        {
                            break;
                        }
                    }
                    
                    Console.WriteLine("Player {0} draw potion {1}", snapshot.ActivePlayer, pot);
                    cause.Add(new Cause( PEAutoPilotInput.DRAW_POTION, snapshot.ActivePlayer, (int)pot ));
                }
            }

            // Reached when no stage produced a cause, so the turn always ends rather than
            // returning an empty action list.
            if(cause.Count == 0)
            {
                Console.WriteLine("-- no usefull actions -- ending turn --");
                cause.Add( new Cause(PEProtoEnum.PERequest.END_TURNf, snapshot.ActivePlayer));
            }
            
            return cause;
        }
        
            
        
        /// <summary>
        /// Simulates picking every position of every dispenser track as a single-action list and
        /// keeps the pick with the highest score. If no pick scores above 0, it falls back to
        /// position 0 of the first non-empty track.
        /// </summary>
        private List<Cause> simulatedRegularPick(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
                        
            var actionList = new ActionList() { actions = new List<Cause>() };
            // This preallocated list is replaced by whatever SimulateActionList returns on the
            // first pass through the loop.
            var simResult  = new List<Consequence>(20);
            var tracks = snapshot.DispenserSnapshot.Tracks;

            // Starting at 0 with a strict comparison means only positive scores are kept, and on
            // equal scores the earliest track and position win.
            int bestScore = 0;
            Cause bestCause = null;
            
            for(int ti = 0; ti < tracks.Count; ti++ )
            {
                int pi = 0;
                // The loop advances through the track's contents only to count positions; pi
                // becomes the index named in the candidate cause.
                while(tracks[ti].MoveNext())
                {
                    actionList.actions.Clear();
                    actionList.actions.Add( new Cause(PEAutoPilotInput.PICK_SIMULATED_SOLO, snapshot.ActivePlayer, ti, pi) );
                    
                    simResult = simulator.SimulateActionList(snapshot, actionList, true); 

                    
                    // With atLeastOnePick set, a simulation that produces no END_TURN consequence
                    // scores 0 and is never chosen.
                    int simScore = evaluateSimulationResults(simResult,true);
                    if(simScore > bestScore)
                    {
                        bestScore = simScore;
                        bestCause = new Cause(PEAutoPilotInput.PICK_SIMULATED_SOLO, snapshot.ActivePlayer, ti, pi);
                    }
                    simResult.Clear();
                    pi++;
                }
            }
       
            if(bestCause == null)
            {
                Console.WriteLine("================== simulatedRegularPick FALLBACK");
                
                // Re-reads Tracks instead of reusing the enumerators that the first pass has
                // already advanced to their end.
                tracks = snapshot.DispenserSnapshot.Tracks;
                for(int ti = 0; ti < tracks.Count; ti++ )
                {
                    while(tracks[ti].MoveNext())
                    {
                        // Returns at the first track that has any content, naming position 0 of
                        // that track.
                        cause.Add( new Cause(PEAutoPilotInput.PICK_SIMULATED_SOLO, snapshot.ActivePlayer, ti, 0) );
                        return cause; // fallback add greedy
                    }
                }
            }
            
            // parameters[1] and parameters[2] are the track and position passed after the player
            // when the cause was built.
            Console.WriteLine("Best pick [ {0} ] is [ Tr {1} - Ix {2} ]",bestScore, bestCause.parameters[1], bestCause.parameters[2]);
            cause.Add(bestCause);
            return cause;            
        }
        
        /// <summary>
        /// Greedy pick without simulation: it returns the first position whose removal it judges
        /// useful, scanning tracks in order and stopping at the first hit.
        /// </summary>
        private List<Cause> regularPick(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            var tracks = snapshot.DispenserSnapshot.Tracks;
            var ti = 0;
            var pi = 0;

            
            for(int z = 0; z < tracks.Count; z++ )
            {
                // latestColor is the previous position's color, latestColor2 the color of the run
                // before the current one, and colorCount the length of the current run.
                int latestColor = -1;
                int latestColor2= -1;
                int colorCount = 0;
                int potionCount = 0;
                while(tracks[z].MoveNext()){
                    ti = z;
                    pi = potionCount;
                    int pt = tracks[z].Current;
                    if(pt == latestColor)
                    {
                        colorCount++;
                        // A third equal color in a row picks the position before the current one.
                        // For A A A, the hit comes at index 2 and the pick is index 1.
                        if(colorCount >= 3)
                        {
                            cause.Add( new Cause(PEAutoPilotInput.PICK_SIMULATED_SOLO, snapshot.ActivePlayer, z, potionCount-1) );
                            break;
                        }
                    }
                    else
                    {
                        
                        // A color equal to the one before the current run means a single different
                        // item separates two equal ones. For A B A, the pick is index 1, the B.
                        if(pt == latestColor2)
                        {
                            cause.Add( new Cause(PEAutoPilotInput.PICK_SIMULATED_SOLO, snapshot.ActivePlayer, z, potionCount-1) );
                            break;
                        }
                        
                        colorCount = 1;
                        latestColor2 = latestColor;
                        latestColor = pt;
                    }
                    potionCount ++;
                }
                if(cause.Count > 0)
                {
                    break;
                }
            }
            
            
            // With no pattern found, ti and pi still hold the last position visited, which is the
            // final item of the last non-empty track. If every track is empty, they stay 0 and 0.
            if(cause.Count == 0)
            {
                cause.Add( new Cause(PEAutoPilotInput.PICK_SIMULATED_SOLO, snapshot.ActivePlayer, ti, pi) );
            }
            
            return cause;
        }

        /// <summary>
        /// Greedy professor pick that looks for a color repeating three positions later with two
        /// different colors between it. The pick is the position just before the repeat, and the
        /// scan stops at the first track that has one.
        /// </summary>
        private List<Cause> professorPick(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            int maxSeq = 3;
            var tracks = snapshot.DispenserSnapshot.Tracks;
            var ti = 0;
            var pi = 0;

            
            for(int z = 0; z < tracks.Count; z++ )
            {
                // Before each step, [0] holds the previous position's color, [1] the color two
                // back and [2] the color three back; the shift at the end of the loop keeps this
                // order.
                int[] latestColor = {-1,-1,-1};
                int potionCount = 0;
                while(tracks[z].MoveNext() ){
                    // Only the first 8 positions of a track are examined.
                    if(potionCount == 8)
                    {
                        break;
                    }
                    int pt = tracks[z].Current;
                    ti = z;
                    pi = potionCount;
                    // For X Y Z X, at index 3 the current color equals the one three back and
                    // neither Y nor Z matches it, so the cause names index 2.
                    if(latestColor[maxSeq-1] == pt )
                    {
                        if(latestColor[1] != latestColor[maxSeq-1] && latestColor[0] != latestColor[maxSeq-1])
                        {
                            cause.Add( new Cause(PEAutoPilotInput.PROFESSOR_PICK, snapshot.ActivePlayer, z, potionCount-1) );
                            break;
                        }
                    }
                    latestColor[maxSeq-1] = latestColor[maxSeq-2];
                    latestColor[maxSeq-2] = latestColor[maxSeq-3];
                    latestColor[maxSeq-3] = pt;
                    potionCount ++;
                }
                if(cause.Count > 0)
                {
                    break;
                }
            }
                        
            // Without a match, the last position visited is used, as in regularPick.
            if(cause.Count == 0)
            {
                cause.Add( new Cause(PEAutoPilotInput.PROFESSOR_PICK, snapshot.ActivePlayer, ti, pi) );
            }
            
            return cause;
        }

        /// <summary>
        /// Activates the first completed potion whose effect can be used now, then appends the
        /// causes of that effect. Love, wisdom, abyss and lavamancing are always activated.
        /// Prismatic, sands, magnet and stickiness are activated only when their chooser returns a
        /// cause, and other types are passed over.
        /// </summary>
        private List<Cause> activatePotions(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            // After a break this holds the type of the activated potion; it is read below only
            // when a cause was added.
            int pType = 0;
            var enumerator = snapshot.Players[snapshot.ActivePlayer].CompletedPotions;
            while(enumerator.MoveNext())
            {
                pType = PotionInstance.GetType(enumerator.Current);
                if(pType == PotionInstance.LOVE)
                {
                    Console.WriteLine("***********************************ACTIVATING potion {0}",(PEPotionType.Description)PotionInstance.GetType(enumerator.Current));
                    cause.Add(new Cause(PEProtoEnum.PERequest.ACTIVATE_POTIONf, snapshot.ActivePlayer, (int)enumerator.Current));
                    break;
                }
                
                if(pType == PotionInstance.PRISMATIC)
                {
                    // The chooser runs here only as a test, and it runs again inside
                    // computePotionEffectConsequence to build the effect cause.
                    if( prismaticBrew(snapshot).Count > 0  )
                    {
                        Console.WriteLine("***********************************ACTIVATING potion {0}",(PEPotionType.Description)PotionInstance.GetType(enumerator.Current));
                        cause.Add(new Cause(PEProtoEnum.PERequest.ACTIVATE_POTIONf, snapshot.ActivePlayer, (int)enumerator.Current));
                        break;
                    }
                    
                    continue;
                }
                
                if(pType == PotionInstance.SANDS)
                {
                    
                    if( sandsOfTimeChoosePotion(snapshot).Count > 0 )
                    {
                        Console.WriteLine("***********************************ACTIVATING potion {0}",(PEPotionType.Description)PotionInstance.GetType(enumerator.Current));
                        cause.Add(new Cause(PEProtoEnum.PERequest.ACTIVATE_POTIONf, snapshot.ActivePlayer, (int)enumerator.Current));
                        break;
                    }
                    
                    continue;
                }
                
                
                if(pType == PotionInstance.WISDOM ||
                   pType == PotionInstance.ABYSS ||
                   pType == PotionInstance.LAVAMANCING)
                {
                    Console.WriteLine("***********************************ACTIVATING potion {0}",(PEPotionType.Description)PotionInstance.GetType(enumerator.Current));
                    cause.Add(new Cause(PEProtoEnum.PERequest.ACTIVATE_POTIONf, snapshot.ActivePlayer, (int)enumerator.Current));
                    break;
                }
                
                if(pType == PotionInstance.MAGNET)
                {
                    
                    if( magneticalAttractionPick(snapshot).Count > 0 )
                    {
                        Console.WriteLine("***********************************ACTIVATING potion {0}",(PEPotionType.Description)PotionInstance.GetType(enumerator.Current));
                        cause.Add(new Cause(PEProtoEnum.PERequest.ACTIVATE_POTIONf, snapshot.ActivePlayer, (int)enumerator.Current));
                        break;
                    }
                    continue;
                }
                
                if(pType == PotionInstance.STICKINESS)
                {
                    // The test uses the greedy stickiness scan, while the effect appended later
                    // comes from the simulated chooser.
                    if( uttermostStickinessPick(snapshot).Count > 0 )
                    {
                        Console.WriteLine("***********************************ACTIVATING potion {0}",(PEPotionType.Description)PotionInstance.GetType(enumerator.Current));
                        cause.Add(new Cause(PEProtoEnum.PERequest.ACTIVATE_POTIONf, snapshot.ActivePlayer, (int)enumerator.Current));
                        break;
                    }
                    
                    continue;
                }
            }
            
            
            if(cause.Count > 0 )
            {                
                // The effect causes follow the ACTIVATE_POTION cause in the same list, so they
                // stay in the order activation then effect.
                cause.AddRange(computePotionEffectConsequence(pType, snapshot));
                
                // The sands effect cause is the last entry, with the chosen exhausted potion at
                // parameters[2]. That potion's own effect is appended too, giving three causes in
                // all. sandsOfTimeChoosePotion never chooses a sands or prismatic potion, so this
                // chain stops after one step.
                if(pType == PotionInstance.SANDS)
                {
                    cause.AddRange(
                        computePotionEffectConsequence(
                            PotionInstance.GetType(
                                (uint)cause.Last().parameters[2]
                            ),
                            snapshot
                        )
                    );                
                }
                
            }
            return cause;
        }
        
        
        /// <summary>
        /// Returns at most one brew cause. The helper's brew for the first potion that has one
        /// comes first. Failing that, unassigned ingredients are matched to the brewing table, and
        /// failing that, flask ingredients are.
        /// </summary>
        private List<Cause> brewPotions(PEMatchStateSnapshot snapshot, bool useSimulator = true)
        {
            List<Cause> cause = new List<Cause>();
            
            var activePlayerSnapshot = snapshot.Players[snapshot.ActivePlayer];
            
            PEIncompletePotionSnapshot[] brewTable = activePlayerSnapshot.BrewingTable;
                       
            // use simulator, works best for brewing prismatic
            if( useSimulator)
            {
                foreach(PEIncompletePotionSnapshot ipsnapshot in brewTable)
                {
                    // Returns the first cause from the first incomplete potion for which the
                    // helper produces any.
                    var cs = PERulesHelper.GenerateBrewCause(snapshot, ipsnapshot.InstanceID, false); // DON'T USE PEX RULES TO CHECK
                    if(cs.Count > 0){
                        cause.Add(cs[0]);
                        return cause;
                    }
                }
            }
            // not able to fit simulated brew, fallback to old way calcs
            var ingredients = activePlayerSnapshot.UnassignedIngredients;

            // For each incomplete potion, this maps every ingredient kind it uses to how many of
            // the candidate ingredients could go into it, starting at 0.
            Dictionary<PEIncompletePotionSnapshot, Dictionary<int, int>> IngMatch = new Dictionary<PEIncompletePotionSnapshot, Dictionary<int, int>>();
            foreach(PEIncompletePotionSnapshot ipsnapshot in brewTable)
            {
                IngMatch.Add(ipsnapshot, new Dictionary<int, int>());
                foreach(int ikind in ipsnapshot.IngredientKinds)
                {
                    IngMatch[ipsnapshot].Add(ikind, 0);
                }
            }
            
            while(ingredients.MoveNext())
            {
                int pkind = ingredients.Current;
                
                foreach(PEIncompletePotionSnapshot ipotion in brewTable)
                {
                    // A kind is counted only up to the quantity the potion still needs. If it
                    // needs 2 and 3 of that kind are available, the count stops at 2. Each
                    // ingredient is counted against every potion that needs it.
                    if(IngMatch[ipotion].ContainsKey( pkind ) &&
                       ipotion.GetQuantityToBeFilledForIngredient(pkind) - IngMatch[ipotion][pkind] > 0
                      )
                    {
                        IngMatch[ipotion][pkind]++;
                    }
                }
            }
            
            // The first potion and kind with a nonzero count become a BREW_REQUEST carrying the
            // count, the kind, the BREWINGTABLE constant and the potion id.
            foreach(PEIncompletePotionSnapshot ipotion in IngMatch.Keys)
            {
                foreach( int ikind in IngMatch[ipotion].Keys)
                {
                    if(IngMatch[ipotion][ikind] > 0)
                    {
                        cause.Add(new Cause(PEProtoEnum.PERequest.BREW_REQUESTf, snapshot.ActivePlayer, IngMatch[ipotion][ikind], ikind, PEPlayerSnapshot.BREWINGTABLE,(int)ipotion.InstanceID ));
                        return cause;
                    }
                }
            }
            
            // cycle on potions already brewed but needing more ingredients to be filled
            ingredients = activePlayerSnapshot.Flask;

            // IngMatch is reused without a reset, because any nonzero count would already have
            // returned above, so every count is still 0 here.
            while(ingredients.MoveNext())
            {
                int pkind = ingredients.Current;
                
                foreach(PEIncompletePotionSnapshot ipotion in brewTable)
                {
                    if(IngMatch[ipotion].ContainsKey( pkind ) &&
                       ipotion.GetQuantityToBeFilledForIngredient(pkind) - IngMatch[ipotion][pkind] > 0
                      )
                    {
                        IngMatch[ipotion][pkind]++;
                    }
                }
            }
            
            foreach(PEIncompletePotionSnapshot ipotion in IngMatch.Keys)
            {
                foreach( int ikind in IngMatch[ipotion].Keys)
                {
                    if(IngMatch[ipotion][ikind] > 0)
                    {
                        // Same request as above, but with the FLASK constant in place of
                        // BREWINGTABLE.
                        cause.Add(new Cause(PEProtoEnum.PERequest.BREW_REQUESTf, snapshot.ActivePlayer, IngMatch[ipotion][ikind], ikind, PEPlayerSnapshot.FLASK,(int)ipotion.InstanceID ));
                        return cause;
                    }
                }
            }
            
            return cause;
        }
       
        
        /// <summary>
        /// Builds one CUP_REQUEST for the first ingredient kind tallied, counting only as many
        /// unassigned ingredients as the flask has room for.
        /// </summary>
        private List<Cause> stockIngredients(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            var activePlayerSnapshot = snapshot.Players[snapshot.ActivePlayer];
            
            Dictionary<int, int> ingDic = new Dictionary<int, int>();
            var ingEnum = activePlayerSnapshot.UnassignedIngredients;
            // The counter starts at the current flask size and stops at MAXFLASKSIZE. With a flask
            // holding 1 and a maximum of 3, only the first 2 unassigned ingredients are tallied; a
            // full flask tallies none and the method returns an empty list.
            for(int count = activePlayerSnapshot.FlaskSize; ingEnum.MoveNext() && count < PEPlayerSnapshot.MAXFLASKSIZE; count++)
            {
                int ing = ingEnum.Current;
                if(ingDic.ContainsKey(ing))
                {
                    ingDic[ing] ++;
                }
                else
                {
                    ingDic.Add(ing, 1);
                }
            }
            
            // Only the first key the dictionary enumerates is used, because of the break.
            foreach(int ing in ingDic.Keys)
            {
                cause.Add( new Cause(PEProtoEnum.PERequest.CUP_REQUESTf, snapshot.ActivePlayer, ingDic[ing], ing) );
                break;
            }
            
            return cause;
        }
        
        /// <summary>
        /// Reuses professorPick and rewrites its cause into a wisdom POTION_EFFECT cause.
        /// Parameters (player, track, index) become (player, PEPotion.WISDOM, track, index).
        /// </summary>
        private List<Cause> wisdomPick(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            Console.WriteLine("PEPotionEffect.WisdomPick");
            cause.AddRange(professorPick(snapshot));
            
            // The cause is changed in place; professorPick built it fresh, so nothing else holds
            // it.
            Cause cs = cause.Last();
            int[] p = new int[cs.parameters.Length+1];
            p[0] = cs.parameters[0];
            p[1] = PE.Component.Data.PEPotion.WISDOM;
            for(int z = 1; z < cs.parameters.Length; z++)
            {
                p[z+1] = cs.parameters[z];
            }
            
            cs.id = PEProtoEnum.PERequest.POTION_EFFECTf;
            cs.parameters = p;
            return cause;
        }
        
        /// <summary>
        /// Builds one POTION_EFFECT cause with the player, the literal 3, and then the index of
        /// each track whose front item shows a color not yet seen. Front colors [2, 0, 2, 1] give
        /// track indexes 0, 1 and 3.
        /// </summary>
        private List<Cause> abyssalDraftPick(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            var tracks = snapshot.DispenserSnapshot.Tracks;
            bool[] colorFound = {false,false,false,false};
            var parameters = new List<int>();
            parameters.Add(snapshot.ActivePlayer);
            parameters.Add(3);
            for(var z = 0; z < tracks.Count; z++ )
            {
                // Only the front item of each track is read, and its value indexes the four-slot
                // colorFound array. The cause is built even when no track index is added.
                if(tracks[z].MoveNext() && !colorFound[tracks[z].Current])
                {
                    colorFound[tracks[z].Current] = true;
                    parameters.Add(z);
                }
            }
            
            cause.Add( new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, parameters.ToArray()) );
            return cause;
        }
        
        /// <summary>
        /// Finds the first track holding more than one color and names the last item of its leading
        /// run. For A A B, the change is seen at index 2 and the cause names index 1. If every
        /// track is uniform or empty, the list is empty.
        /// </summary>
        private List<Cause> magneticalAttractionPick(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            var tracks = snapshot.DispenserSnapshot.Tracks;
            for(var z = 0; z < tracks.Count; z++ )
            {
                int latestColor = -1;
                int potionCount = 0;
                while(tracks[z].MoveNext())
                {
                    int pt = tracks[z].Current;
                    // The -1 start value keeps the first item from counting as a color change.
                    if( pt != latestColor && latestColor != -1)
                    {
                        cause.Add( new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, snapshot.ActivePlayer, 8, z, potionCount-1) );
                        break;
                    }
                    latestColor = pt;
                    potionCount ++;
                }
                if(cause.Count > 0 )
                {
                    break;
                }
            }
            
            return cause;
        }
        
        
        /// <summary>
        /// Greedy stickiness pick: it finds the first run of two or more equal adjacent colors in
        /// the first track that has one and names the run's start and length. For A B B B C, the
        /// cause is (player, STICKINESS, track, 1, 3).
        /// </summary>
        private List<Cause> uttermostStickinessPick(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            var tracks = snapshot.DispenserSnapshot.Tracks;
            for(var z = 0; z < tracks.Count; z++ )
            {
                int latestColor = -1;
                int potionCount = 0;
                int itemsPicked = 0;
                int pickIndex = 0;
                while(tracks[z].MoveNext())
                {
                    int pt = tracks[z].Current;
                    if(pt == latestColor)
                    {
                       // A pickIndex of 0 marks that no run has started in this track yet.
                       if(pickIndex == 0)
                       {
                            pickIndex = potionCount-1;
                            itemsPicked = 2;
                       }
                       else
                       {
                            itemsPicked ++;
                       }
                    }
                    else
                    {
                        latestColor = pt;
                        // The first color change after a run has been found ends the scan of this
                        // track.
                        if( itemsPicked > 0)
                        {
                            break;
                        }   
                    }
                    potionCount ++;
                }
                if(itemsPicked > 0 )
                {
                    cause.Add( new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, snapshot.ActivePlayer, PotionInstance.STICKINESS, z, pickIndex, itemsPicked ) );
                    break;
                }
            }
            
            return cause;
        }
        
        /// <summary>
        /// For every track position, simulates stickiness picks of growing length starting at 2 and
        /// keeps the best positive score over all positions. If no simulation scores above 0, it
        /// falls back to the greedy scan.
        /// </summary>
        private List<Cause> simulateUttermostStickinessPick(PEMatchStateSnapshot snapshot)
        {
            Console.WriteLine("SimulateUttermostStickinessPick");
            
            List<Cause> cause = new List<Cause>();
                        
            var actionList = new ActionList() { actions = new List<Cause>() };
            var simResult  = new List<Consequence>(20);
            var tracks = snapshot.DispenserSnapshot.Tracks;

            int bestScore = 0;
            Cause bestCause = null;
            
            for(int ti = 0; ti < tracks.Count; ti++ )
            {
                int pi = 0;
                while(tracks[ti].MoveNext())
                {
                    int sscore = 0;
                    int potionPick = 2;
                    int simPick    = 2;
                    // The length grows while the simulation scores above 0, so this loop ends only
                    // at the first length whose simulated score is 0.
                    while(simPick != 0)
                    {
                        actionList.actions.Clear();
                        actionList.actions.Add( new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, snapshot.ActivePlayer, PotionInstance.STICKINESS, ti, pi, potionPick) );
                    
                        simResult = simulator.SimulateActionList(snapshot, actionList, true); 
                    
                        simPick = evaluateSimulationResults(simResult,true);
                        if(simPick > 0){
                            // sscore ends as the score of the last length that scored, not the
                            // highest one seen.
                            sscore = simPick;
                            potionPick ++;
                        }
                    }
                    
                    if(sscore > bestScore)
                    {
                        bestScore = sscore;
                        // potionPick has already moved one past the last scoring length, so
                        // potionPick-1 is that length.
                        bestCause = new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, snapshot.ActivePlayer, PotionInstance.STICKINESS, ti, pi, potionPick-1);
                    }
                    simResult.Clear();
                    pi++;
                }
            }
       
            // The greedy fallback can itself return an empty list.
            if(bestCause == null)
            {
                Console.WriteLine("================== simulateUttermostStickinessPick FALLBACK");
                return uttermostStickinessPick(snapshot); // fallback add greedy
            }
            
            // parameters[2], [3] and [4] are the track, the position and the length.
            Console.WriteLine("Best uttermost pick [ {0} ] is [ Tr {1} - Ix {2} - L {3} ]",bestScore, bestCause.parameters[2], bestCause.parameters[3], bestCause.parameters[4]);
            cause.Add(bestCause);
            return cause;            
        }
        
        /// <summary>
        /// Sums the score of a simulation's consequences. END_TURN adds its parameters[1], or 1 if
        /// it carries a single parameter; USE_OBJECTIVE adds its parameters[0]; BREW_RESULT adds
        /// the brewed potion's score. For a brew worth 3 and an END_TURN carrying 2, the total is
        /// 5.
        /// </summary>
        private int evaluateSimulationResults( List<Consequence> simResult, bool atLeastOnePick = true )
        {
            int score = 0;
            // With atLeastOnePick set, the multiplier stays 0 until an END_TURN consequence
            // appears, so a simulation without one scores 0 however much it brewed. With it
            // cleared, the multiplier is always 1.
            int match = atLeastOnePick ? 0 : 1;
            foreach(Consequence cons in simResult)
            {
                if(cons.id == PEProtoEnum.PERequest.END_TURNf)
                {
                    match = 1;
                    score += cons.parameters.Length == 1 ? 1 : cons.parameters[1];
                }
                else if( cons.id == PEProtoEnum.PERequest.USE_OBJECTIVEf )
                {
                    score += cons.parameters[0];
                }
                else if( cons.id == PEProtoEnum.PERequest.BREW_RESULTf )
                {
                    score += PotionInstance.GetScore((uint)cons.parameters[0]);
                }
            }
            
            return score * match;
        }
        
        /// <summary>
        /// Picks the track with the largest size, then names every position among its first 8 that
        /// has the same color as its front item. A B A A C gives positions 0, 2 and 3, and the
        /// positions need not be adjacent.
        /// </summary>
        private List<Cause> lavamancingPick(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            PEDispenserSnapshot ds = snapshot.DispenserSnapshot;
            var tracks = ds.Tracks;
            
            int bestIndex = 0;
            int bestSize = 0;
            // The strict comparison keeps the first track on ties. If every size is 0, track 0 is
            // used.
            for(int z = 0; z < tracks.Count; z++)
            {
                if( ds.GetTrackSize(z) > bestSize)
                {
                    bestSize = ds.GetTrackSize(z);
                    bestIndex = z;
                }
            }
            
            int currentColor = -1;
            int count = 0;
            var parameters = new List<int>();
            parameters.Add(snapshot.ActivePlayer);
            // The cause is the player, the literal 6, the chosen track and then the matching
            // positions.
            parameters.Add(6);
            parameters.Add(bestIndex);
            
            while(tracks[bestIndex].MoveNext() && count < 8)
            {
                int pt = tracks[bestIndex].Current;
                if(currentColor == -1)
                {
                    currentColor = pt;
                }
                if(pt == currentColor)
                {
                    parameters.Add( count );
                }

                count++;
            }
            
            cause.Add( new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, parameters.ToArray() ) );
            return cause;
        }
        

        /// <summary>
        /// Only the first exhausted potion the enumerator yields is looked at, and it is chosen
        /// unless it is a sands or prismatic potion.
        /// </summary>
        private List<Cause> sandsOfTimeChoosePotion( PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            // bot should spend only the last potion
            var ponDis     = snapshot.Players[snapshot.ActivePlayer].ExhaustedPotions;
            uint potionPick = 0;
            while(ponDis.MoveNext())
            {
                int currentPotionType = PotionInstance.GetType(ponDis.Current);
                if( 	currentPotionType != PotionInstance.SANDS&&
                   		currentPotionType != PotionInstance.PRISMATIC )
                {
                    potionPick = ponDis.Current;
                }
                // The break is unconditional, so later exhausted potions are never considered.
                break;
            }
            // A potion id of 0 means nothing was chosen, and the list then stays empty.
            if(potionPick != 0)
            {
                cause.Add( new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, snapshot.ActivePlayer, PE.Component.Data.PEPotion.SANDS, (int)potionPick ) );
            }
            return cause;
        }
        
        /// <summary>
        /// Builds a single POTION_EFFECT cause that assigns flask ingredients to the potions on the
        /// brewing table, or returns an empty list when the flask or the table fill is 0.
        /// </summary>
        private List<Cause> prismaticBrew(PEMatchStateSnapshot snapshot)
        {
            List<Cause> cause = new List<Cause>();
            List<int> parameters = new List<int>();
            parameters.Add(snapshot.ActivePlayer);
            parameters.Add(5);

            List<int> result = new List<int>(3);
            // One row per brewing table potion, two rows in all: [0] holds the potion id and [1]
            // to [4] count the assignments to ingredient kinds 0 to 3.
            int[][] p = {new int[5],new int[5]}; 

            var player = snapshot.Players[snapshot.ActivePlayer];
            if(player.FlaskSize > 0 && player.BrewingTableFulfill > 0)
            {
                Console.WriteLine("Flask size : " + player.FlaskSize);
                Console.WriteLine("Table fill : " + player.BrewingTableFulfill);
                
                
                //every potion
                int index = 0;
                foreach(PEIncompletePotionSnapshot ip in player.BrewingTable)
                {
                    Console.WriteLine("Checking potion " + ip.LongDescription());
                    p[index][0] = (int)ip.InstanceID;

                    var flaskEnum = player.Flask;
                    // result is shared across both potions, so the caps on flask size and
                    // MAXFLASKSIZE limit the total number of flask ingredients used, not the
                    // number per potion.
                    while(flaskEnum.MoveNext() && result.Count < player.FlaskSize && result.Count < PEPlayerSnapshot.MAXFLASKSIZE ) // possible flask ingredients
                    {
                        Console.WriteLine("< FLASK ING " + (PEIngredientType.Description)flaskEnum.Current);
                        bool ap = false;
                        // Each flask ingredient is counted against the first kind, from 0 up, that
                        // the potion still needs, whatever the flask ingredient's own kind is.
                        for(int ing = 1; ing < 5 && !ap; ing++)
                        {
                            if(ip.GetQuantityToBeFilledForIngredient(ing-1) - p[index][ing]> 0)
                            {
                                Console.WriteLine("> USED ING " + (PEIngredientType.Description)flaskEnum.Current);
                                result.Add(flaskEnum.Current);
                                p[index][ing] ++;
                                ap = true;
                            }
                        }
                    }
                    index++;
                }

                // The slot layout is: [0] player, [1] the literal 5, [2] to [4] flask ingredients
                // padded with 15, [5] first potion id, [6] to [9] its kind counts, [10] second
                // potion id and [11] to [14] its counts. Example: one potion needing kinds 0 and 2
                // with flask [x, y] gives player, 5, x, y, 15, id, 1, 0, 1, 0.
                parameters.AddRange(result);

                while(parameters.Count < 5)
                {
                    parameters.Add(15); // empty card
                }
                foreach(int[] brewIngredients in p) // every ingredient combination
                {
                    // A row whose id is still 0 was never filled by a table potion and is left
                    // out.
                    if(brewIngredients[0] != 0){
                        parameters.AddRange(brewIngredients);
                    }
                }
                
                // Logs each slot according to the layout above; the kind named for a count is its
                // offset from the potion id slot.
                for(int z = 2; z < parameters.Count; z ++)
                {
                    switch(z)
                    {
                       case 2:
                       case 3:
                       case 4:
                            Console.WriteLine(" _ flask ingredient used = " + parameters[z] +" (" + (PEIngredientType.Description)parameters[z] + ")");
                            break;
                        case 5:
                        case 10:
                            Console.WriteLine(" _ Brew Potion = " + (uint)parameters[z]);
                            break;
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                            Console.WriteLine(" _ ingredient " + parameters[z] +" (" + (PEIngredientType.Description)(z-6) + ")");
                            break;
                        case 11:
                        case 12:
                        case 13:
                        case 14:
                            Console.WriteLine(" _ ingredient " + parameters[z] +" (" + (PEIngredientType.Description)(z-11) + ")"); 
                            break;
                        default:
                            Console.WriteLine(" __ WRONG " + parameters[z]); 
                            break;
                    }
                }
             
                cause.Add(new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, parameters.ToArray()));
                PEDigitalRulez.PrintCause(cause.Last());

            }
            return cause;
        }
        

       
        /// <summary>
        /// Names the next player in seat order, wrapping around. With 3 players and active player
        /// 2, it names player 0.
        /// </summary>
        private List<Cause> loveElixirChoosePlayer( PEMatchStateSnapshot snapshot )
        {
            List<Cause> cause = new List<Cause>();
            int otherPlayer = (snapshot.ActivePlayer + 1) % snapshot.Players.Length;
            cause.Add(new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, snapshot.ActivePlayer, 4, otherPlayer));
            return cause;
        }
        
        /// <summary>
        /// Simulates the love effect aimed at each other player and keeps the highest positive
        /// score, falling back to the next seat when none scores above 0.
        /// </summary>
        private List<Cause> simulateLoveElixirChoosePlayer( PEMatchStateSnapshot snapshot )
        {
            var simResult = new List<Consequence>(20);
            var actionList = new ActionList() { actions = new List<Cause>() };
            int bestScore = 0;
            Cause bestCause = null;
            
            foreach(PEPlayerSnapshot player in snapshot.Players)
            {
                if(player.LocalId != snapshot.ActivePlayer)
                {
                    actionList.actions.Clear();
                    actionList.actions.Add( new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, snapshot.ActivePlayer, 4, player.LocalId) );
                    simResult = simulator.SimulateActionList(snapshot, actionList, true); 
                    // atLeastOnePick is cleared here, so brews and objectives count even when the
                    // simulation produces no END_TURN consequence.
                    int score = evaluateSimulationResults(simResult,false);
                    if(score > bestScore)
                    {
                        bestScore = score;
                        bestCause = new Cause(PEProtoEnum.PERequest.POTION_EFFECTf, snapshot.ActivePlayer, 4, player.LocalId);
                    }
                }
            }
            
            if(bestCause == null)
            {       
                Console.WriteLine("================== simulateLoveElixirChoosePlayer FALLBACK");
                return loveElixirChoosePlayer(snapshot);
            }
            
            List<Cause> cause = new List<Cause>();
            cause.Add(bestCause);
            return cause;
        }

    }
}
