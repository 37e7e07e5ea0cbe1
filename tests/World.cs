using System;
using System.IO;
using System.Linq;
using PajamaShift;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PajamaShift.Tests
{
    /// <summary>
    /// The game's part for a test: the mod loaded from the repository's root with a fresh config
    /// folder, and a new game with one 12x12 map, a bedroom from (0,0) to (5,5) (unless noRoom), a
    /// bed at (2,2) with a free colonist on it wearing a shirt and a jacket, and the outfit policies
    /// "Sleepwear" (ID 1) and "Worker" (ID 2).
    /// </summary>
    public class World
    {
        public static readonly ApparelLayerDef OnSkin = new ApparelLayerDef { drawOrder = 0 };
        public static readonly ApparelLayerDef Shell = new ApparelLayerDef { drawOrder = 2 };
        public static readonly ApparelLayerDef Overhead = new ApparelLayerDef { drawOrder = 3 };

        public readonly PajamaShiftMod Mod;
        public readonly Map Map = new Map(12, 12);
        public readonly Building_Bed Bed = new Building_Bed();
        public readonly Pawn Colonist = new Pawn { IsFreeColonist = true };
        public readonly Apparel Shirt = NewApparel("shirt", OnSkin);
        public readonly Apparel Jacket = NewApparel("jacket", Shell);
        public readonly ApparelPolicy SleepwearPolicy = new ApparelPolicy(1, "Sleepwear");

        public World(bool noRoom = false)
        {
            GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Mod = new PajamaShiftMod(new ModContentPack(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."))));
            Current.Game = new Game();
            Current.Game.Maps.Add(Map);
            Current.Game.outfitDatabase.AllOutfits.Add(SleepwearPolicy);
            Current.Game.outfitDatabase.AllOutfits.Add(new ApparelPolicy(2, "Worker"));
            if (!noRoom)
            {
                Map.rooms.Add(new Room(new IntVec3(0, 0, 0), new IntVec3(5, 0, 5)));
            }

            GenSpawn.Spawn(Bed, new IntVec3(2, 0, 2), Map);
            GenSpawn.Spawn(Colonist, Bed.Position, Map);
            Colonist.apparel.Wear(Shirt);
            Colonist.apparel.Wear(Jacket);
        }

        public static Apparel NewApparel(string label, ApparelLayerDef layer)
        {
            return new Apparel { def = new ThingDef { label = label, apparel = new ApparelProperties { layers = { layer } } } };
        }

        /// <summary>
        /// Sleepwear that the "Sleepwear" policy allows, spawned at (x, z) or, with no cell, unspawned.
        /// </summary>
        public Apparel Sleepwear(string label, ApparelLayerDef layer, int x = -1, int z = -1)
        {
            Apparel apparel = NewApparel(label, layer);
            SleepwearPolicy.filter.SetAllow(apparel.def);
            if (x >= 0)
            {
                GenSpawn.Spawn(apparel, new IntVec3(x, 0, z), Map);
            }

            return apparel;
        }

        /// <summary>
        /// A container at (2,3), next to the bed, holding the given apparel.
        /// </summary>
        public Building_Container ChestHolding(Apparel apparel)
        {
            Building_Container chest = (Building_Container)GenSpawn.Spawn(new Building_Container(), new IntVec3(2, 0, 3), Map);
            chest.innerContainer.TryAdd(apparel);
            return chest;
        }

        public void ChooseSleepwearPolicy()
        {
            PajamaShiftMod.Settings.SelectedPajamaOutfitId = 1;
        }

        public void TickTo(int tick)
        {
            while (Find.TickManager.TicksGame < tick)
            {
                Find.TickManager.DoSingleTick();
            }
        }

        public void Wake()
        {
            Colonist.CurJobDef = null;
            Colonist.Asleep = false;
        }

        public string Worn => string.Join(",", Colonist.apparel.WornApparel.Select(apparel => apparel.def.label).OrderBy(label => label));

        public static string At(Thing thing)
        {
            return thing.Spawned ? thing.Position.ToString() : thing.holdingOwner != null ? "held" : "nowhere";
        }
    }
}
