/*
 * Checks that a colonist saved while in sleepwear still swaps back after the game is loaded: the
 * nightshirt returns to its chest, the cap to its cell, and the daywear is worn again.
 */
using System.IO;
using RimWorld;
using Verse;
using Xunit;

namespace PajamaShift.Tests
{
    public class SaveLoadTests
    {
        [Fact]
        public void AColonistSavedInSleepwearGetsItsDaywearBackAfterTheLoad()
        {
            World world = new World();
            world.ChooseSleepwearPolicy();
            Apparel nightshirt = world.Sleepwear("nightshirt", World.OnSkin);
            Building_Container chest = world.ChestHolding(nightshirt);
            Apparel cap = world.Sleepwear("cap", World.Overhead, 5, 5);
            world.Colonist.CurJobDef = JobDefOf.LayDown;
            // Tick 200 is past the sweep at 150, so the save holds the colonist in sleepwear.
            world.TickTo(200);
            string save = Path.Combine(GenFilePaths.ConfigFolderPath, "save.xml");
            Current.Game.Save(save);

            Game.Load(save, Current.Game.Maps);
            world.Wake();
            // The next sweep is at 300, so nothing changes at 299.
            world.TickTo(299);
            Assert.Equal("cap,nightshirt", world.Worn);
            world.TickTo(300);

            Assert.Equal("jacket,shirt", world.Worn);
            Assert.Same(nightshirt, chest.innerContainer[0]);
            Assert.Equal("(5, 0, 5)", World.At(cap));
        }
    }
}
