/*
 * Stand-in for the game, not the game: things, apparel, pawns, beds, a container and the
 * ThingOwner that holds things inside another thing. Written from the mod's calls.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace Verse
{
    public enum DestroyMode
    {
        Vanish
    }

    public class ThingDef
    {
        public string label;
        public ApparelProperties apparel;
    }

    public class Thing
    {
        private static int nextThingId;

        public int thingIDNumber = nextThingId++;
        public ThingDef def;

        public IntVec3 Position { get; set; }
        public Map Map { get; internal set; }
        public bool Spawned => Map != null;
        public bool Destroyed { get; set; }
        public ThingOwner holdingOwner;

        /// <summary>The holder that owns the ThingOwner this thing is in, not the ThingOwner.</summary>
        public IThingHolder ParentHolder => holdingOwner?.Owner;

        public void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            Position.GetThingList(Map).Remove(this);
            Map.listerThings.AllThings.Remove(this);
            Map = null;
        }
    }

    public interface IThingHolder
    {
        ThingOwner GetDirectlyHeldThings();
    }

    public class ThingOwner
    {
        private readonly List<Thing> innerList = new List<Thing>();

        public ThingOwner(IThingHolder owner)
        {
            Owner = owner;
        }

        public IThingHolder Owner { get; }

        public int Count => innerList.Count;

        public Thing this[int index] => innerList[index];

        /// <summary>
        /// Refuses a thing that lies on a map or is held elsewhere.
        /// </summary>
        public bool TryAdd(Thing item, bool canMergeWithExistingStacks = true)
        {
            if (item.Spawned || item.holdingOwner != null)
            {
                return false;
            }

            innerList.Add(item);
            item.holdingOwner = this;
            return true;
        }

        public bool Remove(Thing item)
        {
            item.holdingOwner = null;
            return innerList.Remove(item);
        }
    }

    public class RaceProperties
    {
        public bool Humanlike { get; set; }
    }

    public class JobDef
    {
    }

    public class Pawn : Thing
    {
        public Pawn_ApparelTracker apparel;

        public Pawn()
        {
            apparel = new Pawn_ApparelTracker(this);
        }

        public RaceProperties RaceProps { get; set; } = new RaceProperties { Humanlike = true };
        public bool Dead { get; set; }
        public bool IsFreeColonist { get; set; }
        public JobDef CurJobDef { get; set; }
        /// <summary>Set by the host; Awake() reads it.</summary>
        public bool Asleep { get; set; }

        public bool Awake()
        {
            return !Asleep;
        }
    }
}

namespace RimWorld
{
    public class ApparelLayerDef
    {
        public int drawOrder;
    }

    public class ApparelProperties
    {
        public List<ApparelLayerDef> layers = new List<ApparelLayerDef>();

        public ApparelLayerDef LastLayer => layers[layers.Count - 1];
    }

    public class Apparel : Thing
    {
        public Pawn Wearer { get; internal set; }
    }

    public class Building : Thing
    {
    }

    public class Building_Bed : Building
    {
    }

    /// <summary>
    /// A plain container building: the things it holds are in its ThingOwner, off the map.
    /// </summary>
    public class Building_Container : Building, IThingHolder
    {
        public ThingOwner innerContainer;

        public Building_Container()
        {
            innerContainer = new ThingOwner(this);
        }

        public ThingOwner GetDirectlyHeldThings()
        {
            return innerContainer;
        }
    }

    public class Pawn_ApparelTracker
    {
        private readonly Pawn pawn;

        public Pawn_ApparelTracker(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public List<Apparel> WornApparel { get; } = new List<Apparel>();

        public void Remove(Apparel ap)
        {
            WornApparel.Remove(ap);
            ap.Wearer = null;
        }

        /// <summary>
        /// Takes the piece off the map and puts it on; a worn piece sharing a layer with it is
        /// taken off and, when asked, dropped near the pawn. A piece still held in a container is
        /// refused.
        /// </summary>
        public void Wear(Apparel newApparel, bool dropReplacedApparel = true, bool locked = false)
        {
            if (newApparel.holdingOwner != null)
            {
                return;
            }

            if (newApparel.Spawned)
            {
                newApparel.DeSpawn();
            }

            foreach (Apparel worn in WornApparel.Where(worn => worn.def.apparel.layers.Intersect(newApparel.def.apparel.layers).Any()).ToList())
            {
                Remove(worn);
                if (dropReplacedApparel)
                {
                    GenPlace.TryPlaceThing(worn, pawn.Position, pawn.Map, ThingPlaceMode.Near);
                }
            }

            WornApparel.Add(newApparel);
            newApparel.Wearer = pawn;
        }
    }

    public static class ApparelUtility
    {
        /// <summary>
        /// The stand-in has no bodies: any def with apparel properties can be worn.
        /// </summary>
        public static bool HasPartsToWear(Pawn p, ThingDef apparel)
        {
            return apparel.apparel != null;
        }
    }

    public static class JobDefOf
    {
        public static JobDef LayDown = new JobDef();
    }
}
