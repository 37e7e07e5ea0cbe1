/*
 * A game component checks every spawned free colonist every 150 ticks and switches each one
 * between two states, tracked per pawn in a saved dictionary keyed by the pawn's thing ID. When a
 * humanlike pawn is in a bed and either doing the LayDown job or asleep, it gathers unworn apparel
 * that the chosen outfit policy allows from the bed's room, or from the bed cell and its eight
 * neighbours when no room is found. From these it picks a set with no shared layers, nearest the
 * bed first, stores the pawn's worn clothes where the nearest piece came from, and puts the set
 * on. Once the pawn no longer qualifies, it takes off the recorded sleepwear, returns each piece
 * to its recorded container or cell, then finds the daywear again by ID and puts it back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace PajamaShift
{
    public class PajamaShiftGameComponent : GameComponent
    {
        /// <summary>
        /// Polling period in game ticks: the colonist sweep runs at most once per this many ticks,
        /// not on every tick.
        /// </summary>
        private const int CheckIntervalTicks = 150;
        /// <summary>
        /// Tick of the last sweep, saved so the interval carries over a load. With its initial
        /// value of 0, the first sweep waits until TicksGame reaches 150.
        /// </summary>
        private int lastProcessedTick;
        /// <summary>
        /// Per-pawn swap records keyed by Pawn.thingIDNumber. An entry is created when a pawn is
        /// first checked and removed when a pawn fails the eligibility check.
        /// </summary>
        private Dictionary<int, PawnSleepwearState> pawnStates = new Dictionary<int, PawnSleepwearState>();

        public PajamaShiftGameComponent(Game game)
        {
        }

        public override void GameComponentTick()
        {
            if (Find.TickManager == null)
            {
                return;
            }

            int ticksGame = Find.TickManager.TicksGame;
            // Example: a last sweep at 300 and a current tick of 420 give 120, which is below 150,
            // so nothing runs. At 450 the difference reaches 150 and the sweep runs.
            if (ticksGame - lastProcessedTick < CheckIntervalTicks)
            {
                return;
            }

            lastProcessedTick = ticksGame;

            foreach (Pawn pawn in PawnsFinder.AllMaps_FreeColonistsSpawned)
            {
                ProcessPawn(pawn);
            }
        }

        public override void ExposeData()
        {
            // Keys are saved as plain values and each state object deeply, through
            // PawnSleepwearState.ExposeData.
            Scribe_Collections.Look(ref pawnStates, "pawnStates", LookMode.Value, LookMode.Deep);
            Scribe_Values.Look(ref lastProcessedTick, "lastProcessedTick");
        }

        private void ProcessPawn(Pawn pawn)
        {
            if (!CanUseSleepwearSystem(pawn))
            {
                // Dropping the entry also forgets any recorded daywear IDs, so nothing is restored
                // for a pawn that becomes ineligible.
                ClearState(pawn);
                return;
            }

            // Only changes of state do anything: a pawn already in sleepwear is left alone while
            // it sleeps, and a pawn not in sleepwear is left alone while awake.
            bool shouldWearSleepwear = ShouldWearSleepwearNow(pawn);
            var state = GetOrCreateState(pawn);

            if (shouldWearSleepwear)
            {
                if (!state.IsWearingSleepwear)
                {
                    TryChangeIntoSleepwear(pawn, state);
                }
            }
            else if (state.IsWearingSleepwear)
            {
                RestoreDaywear(pawn, state);
            }
        }

        private static bool CanUseSleepwearSystem(Pawn pawn)
        {
            return pawn != null
                && pawn.RaceProps != null
                && pawn.RaceProps.Humanlike
                && !pawn.Dead
                && !pawn.Destroyed
                && pawn.apparel != null
                && pawn.Map != null;
        }

        /// <summary>
        /// A current bed is required. In bed, the LayDown job counts even before the pawn falls
        /// asleep; otherwise the pawn must not be awake.
        /// </summary>
        private static bool ShouldWearSleepwearNow(Pawn pawn)
        {
            if (RestUtility.CurrentBed(pawn) == null)
            {
                return false;
            }

            if (pawn.CurJobDef == JobDefOf.LayDown)
            {
                return true;
            }

            return !pawn.Awake();
        }

        private static void TryChangeIntoSleepwear(Pawn pawn, PawnSleepwearState state)
        {
            Building_Bed bed = RestUtility.CurrentBed(pawn);
            object pajamaOutfit = PajamaShiftMod.Settings?.GetSelectedOutfit();
            // With no bed, no resolvable outfit or no matching apparel, nothing changes and the
            // state stays unchanged, so the attempt repeats on the next sweep.
            if (bed == null || pajamaOutfit == null)
            {
                return;
            }

            List<ApparelCandidate> selectedSleepwear = FindSleepwearInBedroom(pawn, bed, pajamaOutfit);
            if (selectedSleepwear.Count == 0)
            {
                return;
            }

            // Old records are cleared only after a non-empty set has been found.
            state.DaywearThingIds.Clear();
            state.SleepwearThingIds.Clear();
            state.SleepwearSources.Clear();
            state.BedPosition = bed.Position;

            // All daywear goes to the source of the first selected item, which is the candidate
            // nearest the bed after sorting.
            ApparelSourceInfo storageSource = selectedSleepwear[0].Source;
            // A copy is taken because Remove changes WornApparel during the loop.
            List<Apparel> currentApparel = pawn.apparel.WornApparel.ToList();
            foreach (Apparel apparel in currentApparel)
            {
                pawn.apparel.Remove(apparel);
                // If both storing and placing fail, the item is dropped near the bed. Its ID is
                // recorded in every case so RestoreDaywear can search for it later.
                if (!TryStoreApparelAtSource(apparel, pawn.Map, storageSource, bed.Position))
                {
                    GenPlace.TryPlaceThing(apparel, bed.Position, pawn.Map, ThingPlaceMode.Near);
                }
                state.DaywearThingIds.Add(apparel.thingIDNumber);
            }

            foreach (ApparelCandidate candidate in selectedSleepwear)
            {
                // The candidate is taken out of its container, or off its ground cell, before it
                // is worn.
                RemoveFromCurrentHolder(candidate.Apparel);
                pawn.apparel.Wear(candidate.Apparel, dropReplacedApparel: true, locked: false);
                state.SleepwearThingIds.Add(candidate.Apparel.thingIDNumber);
                state.SleepwearSources.Add(candidate.Source);
            }

            state.IsWearingSleepwear = state.SleepwearThingIds.Count > 0;
        }

        private static void RestoreDaywear(Pawn pawn, PawnSleepwearState state)
        {
            IntVec3 fallbackCell = state.BedPosition.IsValid ? state.BedPosition : pawn.Position;
            // Maps each sleepwear ID to where it was found. Candidates were deduplicated by ID
            // during collection, so ToDictionary meets no duplicate keys from that list.
            Dictionary<int, ApparelSourceInfo> sourceMap = state.SleepwearSources.ToDictionary(source => source.ApparelThingId, source => source);

            // Only pieces that are still worn and recorded as sleepwear are taken off; recorded
            // pieces the pawn no longer wears are skipped. The filter result is copied before
            // removal starts.
            foreach (Apparel sleepwear in pawn.apparel.WornApparel.Where(item => state.SleepwearThingIds.Contains(item.thingIDNumber)).ToList())
            {
                pawn.apparel.Remove(sleepwear);
                // A piece with no recorded source, or one whose return fails, is dropped near the
                // fallback cell.
                if (!sourceMap.TryGetValue(sleepwear.thingIDNumber, out ApparelSourceInfo source) || !TryStoreApparelAtSource(sleepwear, pawn.Map, source, fallbackCell))
                {
                    GenPlace.TryPlaceThing(sleepwear, fallbackCell, pawn.Map, ThingPlaceMode.Near);
                }
            }

            foreach (int apparelThingId in state.DaywearThingIds)
            {
                // The whole map is searched again, including one level inside containers. Daywear
                // that is destroyed or off the map is skipped, so the pawn may wake with fewer
                // clothes.
                Apparel apparel = FindThingById<Apparel>(pawn.Map, apparelThingId);
                if (apparel == null)
                {
                    continue;
                }

                RemoveFromCurrentHolder(apparel);
                pawn.apparel.Wear(apparel, dropReplacedApparel: true, locked: false);
            }

            // Reset clears every record so the next bedtime starts fresh.
            state.Reset();
        }

        private static List<ApparelCandidate> FindSleepwearInBedroom(Pawn pawn, Building_Bed bed, object pajamaOutfit)
        {
            List<ApparelCandidate> potentialSleepwear = new List<ApparelCandidate>();
            HashSet<int> seenThingIds = new HashSet<int>();

            // When no room is found, the bed cell and its eight neighbours are scanned instead.
            Room room = RegionAndRoomQuery.GetRoom(bed, RegionType.Set_All);
            IEnumerable<IntVec3> cells = room != null ? room.Cells : GetFallbackCells(bed).ToList();

            foreach (IntVec3 cell in cells)
            {
                // Neighbour cells of a bed at the map edge can lie outside the map.
                if (!cell.InBounds(pawn.Map))
                {
                    continue;
                }

                List<Thing> things = cell.GetThingList(pawn.Map);
                for (int thingIndex = 0; thingIndex < things.Count; thingIndex++)
                {
                    CollectApparelFromThingOrHolder(things[thingIndex], cell, pawn, pajamaOutfit, potentialSleepwear, seenThingIds);
                }
            }

            return SelectCompatibleSleepwear(potentialSleepwear, bed.Position);
        }

        /// <summary>
        /// Greedy selection: candidates are ordered by squared distance from the bed, with ties
        /// broken by the draw order of each item's last layer. Each item is kept only if it shares
        /// no layer with any item already kept. Example: a shirt one cell away and a second shirt
        /// two cells away on the same layer give only the first shirt.
        /// </summary>
        private static List<ApparelCandidate> SelectCompatibleSleepwear(List<ApparelCandidate> candidates, IntVec3 bedPosition)
        {
            List<ApparelCandidate> selected = new List<ApparelCandidate>();

            foreach (ApparelCandidate candidate in candidates
                .OrderBy(item => item.Source.Cell.DistanceToSquared(bedPosition))
                .ThenBy(item => item.Apparel.def.apparel.LastLayer.drawOrder))
            {
                if (selected.All(existing => CanWearTogether(existing.Apparel, candidate.Apparel)))
                {
                    selected.Add(candidate);
                }
            }

            return selected;
        }

        private static bool CanWearTogether(Apparel first, Apparel second)
        {
            if (first == null || second == null)
            {
                return false;
            }

            // Any shared layer counts as a clash, whatever body parts the items cover.
            return !first.def.apparel.layers.Intersect(second.def.apparel.layers).Any();
        }

        /// <summary>
        /// Adds the thing itself if it is valid apparel, then any valid apparel it holds directly,
        /// recording the holder's ID. Only one level of nesting is searched. seenThingIds stops an
        /// item reached twice from being added twice.
        /// </summary>
        private static void CollectApparelFromThingOrHolder(Thing thing, IntVec3 cell, Pawn pawn, object pajamaOutfit, List<ApparelCandidate> result, HashSet<int> seenThingIds)
        {
            if (thing is Apparel apparel && IsValidPajamaApparel(apparel, pawn, pajamaOutfit) && seenThingIds.Add(apparel.thingIDNumber))
            {
                result.Add(new ApparelCandidate(apparel, ApparelSourceInfo.FromGround(apparel.thingIDNumber, cell)));
            }

            if (!(thing is IThingHolder holder))
            {
                return;
            }

            ThingOwner heldThings = holder.GetDirectlyHeldThings();
            if (heldThings == null)
            {
                return;
            }

            for (int index = 0; index < heldThings.Count; index++)
            {
                if (!(heldThings[index] is Apparel heldApparel))
                {
                    continue;
                }

                if (IsValidPajamaApparel(heldApparel, pawn, pajamaOutfit) && seenThingIds.Add(heldApparel.thingIDNumber))
                {
                    result.Add(new ApparelCandidate(heldApparel, ApparelSourceInfo.FromHolder(heldApparel.thingIDNumber, thing.thingIDNumber, cell)));
                }
            }
        }

        /// <summary>
        /// Rejects apparel that someone is wearing, that the outfit filter disallows, or that the
        /// pawn's body cannot wear.
        /// </summary>
        private static bool IsValidPajamaApparel(Apparel apparel, Pawn pawn, object pajamaOutfit)
        {
            return apparel != null
                && apparel.Wearer == null
                && VanillaOutfitUtility.Allows(pajamaOutfit, apparel)
                && ApparelUtility.HasPartsToWear(pawn, apparel.def);
        }

        /// <summary>
        /// Tries the recorded container first, then a spot near the recorded cell, or near
        /// fallbackCell when there is no source or its cell is invalid. Returns whether either step
        /// succeeded.
        /// </summary>
        private static bool TryStoreApparelAtSource(Apparel apparel, Map map, ApparelSourceInfo source, IntVec3 fallbackCell)
        {
            // A HolderThingId of -1 marks an item found on the ground.
            if (source != null && source.HolderThingId != -1)
            {
                IThingHolder holder = FindThingById<Thing>(map, source.HolderThingId) as IThingHolder;
                ThingOwner directThings = holder?.GetDirectlyHeldThings();
                if (directThings != null && directThings.TryAdd(apparel, true))
                {
                    return true;
                }
            }

            IntVec3 destination = source != null && source.Cell.IsValid ? source.Cell : fallbackCell;
            return GenPlace.TryPlaceThing(apparel, destination, map, ThingPlaceMode.Near);
        }

        /// <summary>
        /// A thing inside a ThingOwner is removed from it; otherwise a spawned thing is taken off
        /// the map. A thing that is neither is left as it is.
        /// </summary>
        private static void RemoveFromCurrentHolder(Thing thing)
        {
            if (thing.holdingOwner is ThingOwner owner)
            {
                owner.Remove(thing);
                return;
            }

            if (thing.Spawned)
            {
                thing.DeSpawn(DestroyMode.Vanish);
            }
        }

        private static IEnumerable<IntVec3> GetFallbackCells(Building_Bed bed)
        {
            yield return bed.Position;

            foreach (IntVec3 adjacentCell in GenAdjFast.AdjacentCells8Way(bed.Position))
            {
                yield return adjacentCell;
            }
        }

        /// <summary>
        /// Scans every listed thing on the map and one level of contents inside containers, so each
        /// lookup takes time in proportion to the number of things on the map. Returns null when no
        /// thing of type T has the ID.
        /// </summary>
        private static T FindThingById<T>(Map map, int thingId) where T : Thing
        {
            foreach (Thing thing in map.listerThings.AllThings)
            {
                if (thing is T directMatch && thing.thingIDNumber == thingId)
                {
                    return directMatch;
                }

                if (!(thing is IThingHolder holder))
                {
                    continue;
                }

                ThingOwner heldThings = holder.GetDirectlyHeldThings();
                if (heldThings == null)
                {
                    continue;
                }

                for (int index = 0; index < heldThings.Count; index++)
                {
                    if (heldThings[index] is T heldMatch && heldThings[index].thingIDNumber == thingId)
                    {
                        return heldMatch;
                    }
                }
            }

            return null;
        }

        private PawnSleepwearState GetOrCreateState(Pawn pawn)
        {
            int thingId = pawn.thingIDNumber;
            if (!pawnStates.TryGetValue(thingId, out PawnSleepwearState state))
            {
                state = new PawnSleepwearState();
                pawnStates[thingId] = state;
            }

            return state;
        }

        private void ClearState(Pawn pawn)
        {
            pawnStates.Remove(pawn.thingIDNumber);
        }
    }

    /// <summary>
    /// Saved record of one pawn's swap: the daywear taken off, the sleepwear put on with where each
    /// piece came from, and the bed cell used as a drop point.
    /// </summary>
    public class PawnSleepwearState : IExposable
    {
        public bool IsWearingSleepwear;
        public List<int> DaywearThingIds = new List<int>();
        public List<int> SleepwearThingIds = new List<int>();
        public List<ApparelSourceInfo> SleepwearSources = new List<ApparelSourceInfo>();
        /// <summary>
        /// An invalid cell means no bed is recorded, and RestoreDaywear then uses the pawn's
        /// position.
        /// </summary>
        public IntVec3 BedPosition = IntVec3.Invalid;

        public void ExposeData()
        {
            Scribe_Values.Look(ref IsWearingSleepwear, "isWearingSleepwear");
            Scribe_Collections.Look(ref DaywearThingIds, "daywearThingIds", LookMode.Value);
            Scribe_Collections.Look(ref SleepwearThingIds, "sleepwearThingIds", LookMode.Value);
            Scribe_Collections.Look(ref SleepwearSources, "sleepwearSources", LookMode.Deep);
            Scribe_Values.Look(ref BedPosition, "bedPosition");
        }

        public void Reset()
        {
            IsWearingSleepwear = false;
            DaywearThingIds.Clear();
            SleepwearThingIds.Clear();
            SleepwearSources.Clear();
            BedPosition = IntVec3.Invalid;
        }
    }

    /// <summary>
    /// Where a sleepwear item was found. HolderThingId is -1 for a ground item and the container's
    /// ID otherwise; Cell is the scanned cell in both cases.
    /// </summary>
    public class ApparelSourceInfo : IExposable
    {
        public int ApparelThingId = -1;
        public int HolderThingId = -1;
        public IntVec3 Cell = IntVec3.Invalid;

        public static ApparelSourceInfo FromGround(int apparelThingId, IntVec3 cell)
        {
            return new ApparelSourceInfo
            {
                ApparelThingId = apparelThingId,
                HolderThingId = -1,
                Cell = cell
            };
        }

        public static ApparelSourceInfo FromHolder(int apparelThingId, int holderThingId, IntVec3 cell)
        {
            return new ApparelSourceInfo
            {
                ApparelThingId = apparelThingId,
                HolderThingId = holderThingId,
                Cell = cell
            };
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref ApparelThingId, "apparelThingId", -1);
            Scribe_Values.Look(ref HolderThingId, "holderThingId", -1);
            Scribe_Values.Look(ref Cell, "cell");
        }
    }

    /// <summary>
    /// Pairs a found apparel item with its source during selection; it is not saved.
    /// </summary>
    public class ApparelCandidate
    {
        public Apparel Apparel;
        public ApparelSourceInfo Source;

        public ApparelCandidate(Apparel apparel, ApparelSourceInfo source)
        {
            Apparel = apparel;
            Source = source;
        }
    }
}
