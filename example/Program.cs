/*
 * The start: does the game's part, on the stand-in for the game in ../stubs. It loads the mod from
 * the repository's root, draws its settings window with no game, then plays one night: a bedroom
 * with a bed, a chest holding a nightshirt and a sleeping cap on the floor, and a colonist in a
 * shirt and a jacket. Settings are kept in ./Config, so a second run shows the stored policy.
 */
using System;
using System.IO;
using System.Linq;
using PajamaShift;
using RimWorld;
using UnityEngine;
using Verse;

namespace PajamaShift.Example
{
    public static class Program
    {
        public static void Main()
        {
            PajamaShiftMod mod = new PajamaShiftMod(new ModContentPack(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."))));
            Console.WriteLine("== " + mod.SettingsCategory() + " settings, no game loaded ==");
            mod.DoSettingsWindowContents(new Rect(0, 0, 600, 400));

            Current.Game = new Game();
            Map map = new Map(10, 10);
            Current.Game.Maps.Add(map);
            map.rooms.Add(new Room(new IntVec3(0, 0, 0), new IntVec3(4, 0, 4)));
            Building_Bed bed = (Building_Bed)GenSpawn.Spawn(new Building_Bed(), new IntVec3(2, 0, 2), map);
            Building_Container chest = (Building_Container)GenSpawn.Spawn(new Building_Container(), new IntVec3(2, 0, 3), map);
            Apparel nightshirt = NewApparel("nightshirt", 0), cap = NewApparel("sleeping cap", 3), shirt = NewApparel("shirt", 0), jacket = NewApparel("jacket", 2);
            chest.innerContainer.TryAdd(nightshirt);
            GenSpawn.Spawn(cap, new IntVec3(4, 0, 4), map);
            ApparelPolicy sleepwear = new ApparelPolicy(1, "Sleepwear");
            sleepwear.filter.SetAllow(nightshirt.def);
            sleepwear.filter.SetAllow(cap.def);
            Current.Game.outfitDatabase.AllOutfits.Add(sleepwear);
            Current.Game.outfitDatabase.AllOutfits.Add(new ApparelPolicy(2, "Worker"));
            Pawn colonist = (Pawn)GenSpawn.Spawn(new Pawn { IsFreeColonist = true }, new IntVec3(7, 0, 7), map);
            colonist.apparel.Wear(shirt);
            colonist.apparel.Wear(jacket);

            void Show(string step)
            {
                Console.WriteLine("== " + step + " (tick " + Find.TickManager.TicksGame + ") ==");
                Console.WriteLine("colonist at " + colonist.Position + " wears: " + string.Join(", ", colonist.apparel.WornApparel.Select(piece => piece.def.label)));
                foreach (Apparel piece in new[] { shirt, jacket, nightshirt, cap }.Where(piece => piece.Wearer == null))
                {
                    Console.WriteLine("  " + piece.def.label + (piece.Spawned ? " lies at " + piece.Position : " is in the chest at " + chest.Position));
                }
            }

            Show("A game starts");
            Console.WriteLine("== Settings window in the game: the host clicks the policy button and chooses Sleepwear ==");
            string stored = PajamaShiftMod.Settings.SelectedPajamaOutfitLabel;
            Listing_Standard.HostClick = "PajamaShift.PolicyButton".Translate(stored == string.Empty ? "PajamaShift.Disabled".Translate().ToString() : stored);
            mod.DoSettingsWindowContents(new Rect(0, 0, 600, 400));
            Find.WindowStack.ChooseFloatMenuOption("Sleepwear");
            Console.WriteLine("chosen: " + PajamaShiftMod.Settings.SelectedPajamaOutfitLabel + " (ID " + PajamaShiftMod.Settings.SelectedPajamaOutfitId + ")");

            colonist.DeSpawn();
            GenSpawn.Spawn(colonist, bed.Position, map);
            colonist.CurJobDef = JobDefOf.LayDown;
            colonist.Asleep = true;
            while (Find.TickManager.TicksGame < 160)
            {
                Find.TickManager.DoSingleTick();
            }

            Show("The colonist went to bed");
            string save = Path.Combine(Path.GetTempPath(), "PajamaShift-example-save.xml");
            Current.Game.Save(save);
            Game.Load(save, Current.Game.Maps);
            colonist.CurJobDef = null;
            colonist.Asleep = false;
            colonist.DeSpawn();
            GenSpawn.Spawn(colonist, new IntVec3(7, 0, 7), map);
            while (Find.TickManager.TicksGame < 310)
            {
                Find.TickManager.DoSingleTick();
            }

            Show("Saved, loaded into a new game, and the colonist woke and got up");
        }

        private static Apparel NewApparel(string label, int drawOrder)
        {
            return new Apparel { def = new ThingDef { label = label, apparel = new ApparelProperties { layers = { Layers[drawOrder] } } } };
        }

        private static readonly ApparelLayerDef[] Layers = Enumerable.Range(0, 4).Select(drawOrder => new ApparelLayerDef { drawOrder = drawOrder }).ToArray();
    }
}
