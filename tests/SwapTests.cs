/*
 * Runs the bedtime and morning swaps through World's ticks, with sweeps at 150, 300 and 450. A
 * colonist who lies down or sleeps changes into sleepwear that the selected policy allows, and one
 * who has woken changes back at a later sweep. The tests pin down which pieces are taken: from the
 * bedroom, or from the bed's neighbours when there is no room, and only the nearer piece on each
 * layer. They also fix where the daywear is left and where the sleepwear returns. Finally, a pawn
 * that stops being eligible is forgotten.
 */
using RimWorld;
using Verse;
using Xunit;

namespace PajamaShift.Tests
{
    public class SwapTests
    {
        [Fact]
        public void AtBedtimeTheColonistWearsAllowedApparelFromItsRoomAndLeavesItsDaywearThere()
        {
            World world = new World();
            world.ChooseSleepwearPolicy();
            world.Sleepwear("nightshirt", World.OnSkin, 4, 4);
            // The parka lies in the room, but the policy does not allow it, so it stays on the
            // floor.
            GenSpawn.Spawn(World.NewApparel("parka", World.Shell), new IntVec3(3, 0, 3), world.Map);
            world.Colonist.CurJobDef = JobDefOf.LayDown;

            world.TickTo(150);

            Assert.Equal("nightshirt", world.Worn);
            // The daywear is left on the cell where the nightshirt was picked up, (4,4).
            Assert.Equal("(4, 0, 4)", World.At(world.Shirt));
            Assert.Equal("(4, 0, 4)", World.At(world.Jacket));
        }

        [Fact]
        public void OnWakingEachSleepwearPieceGoesBackToItsCellAndTheDaywearIsWornAgain()
        {
            World world = new World();
            world.ChooseSleepwearPolicy();
            Apparel nightshirt = world.Sleepwear("nightshirt", World.OnSkin, 3, 2);
            Apparel cap = world.Sleepwear("cap", World.Overhead, 5, 5);
            // Being asleep is enough to start the swap, with no LayDown job.
            world.Colonist.Asleep = true;
            world.TickTo(150);
            Assert.Equal("cap,nightshirt", world.Worn);

            // Moving the colonist to (8,8), outside the room, shows that the sleepwear goes back
            // to the cells it came from, not to the pawn's side.
            world.Colonist.DeSpawn();
            GenSpawn.Spawn(world.Colonist, new IntVec3(8, 0, 8), world.Map);
            world.Wake();
            world.TickTo(300);

            Assert.Equal("jacket,shirt", world.Worn);
            Assert.Equal("(3, 0, 2)", World.At(nightshirt));
            Assert.Equal("(5, 0, 5)", World.At(cap));
        }

        [Fact]
        public void SweepsRunOnlyEvery150Ticks()
        {
            World world = new World();
            world.ChooseSleepwearPolicy();
            world.Sleepwear("nightshirt", World.OnSkin, 3, 3);
            world.Colonist.CurJobDef = JobDefOf.LayDown;

            // Tick 149 is one short of the first sweep, so the daywear is still on.
            world.TickTo(149);
            Assert.Equal("jacket,shirt", world.Worn);
            world.TickTo(150);
            Assert.Equal("nightshirt", world.Worn);

            world.Wake();
            // Waking changes nothing until the sweep at 300.
            world.TickTo(299);
            Assert.Equal("nightshirt", world.Worn);
            world.TickTo(300);
            Assert.Equal("jacket,shirt", world.Worn);
        }

        [Fact]
        public void OfTwoPiecesOnOneLayerOnlyTheNearerIsWornAndPiecesOnOtherLayersJoinIt()
        {
            World world = new World();
            world.ChooseSleepwearPolicy();
            // Both nightshirts are on OnSkin; from the bed at (2,2), (3,2) is one cell away and
            // (4,2) is two, so only the nearer one is worn.
            world.Sleepwear("far nightshirt", World.OnSkin, 4, 2);
            world.Sleepwear("near nightshirt", World.OnSkin, 3, 2);
            // The cap is on Overhead, which no nightshirt uses, so it is worn along with the
            // nightshirt.
            world.Sleepwear("cap", World.Overhead, 5, 5);
            world.Colonist.CurJobDef = JobDefOf.LayDown;

            world.TickTo(150);

            Assert.Equal("cap,near nightshirt", world.Worn);
        }

        [Fact]
        public void WithNoRoomOnlyTheBedCellAndItsNeighboursAreSearched()
        {
            World world = new World(noRoom: true);
            world.ChooseSleepwearPolicy();
            world.Sleepwear("nightshirt", World.OnSkin, 3, 3);
            // (3,3) is a diagonal neighbour of the bed at (2,2), but (4,2) is two cells off, so
            // this cap is never reached.
            Apparel farCap = world.Sleepwear("cap", World.Overhead, 4, 2);
            world.Colonist.CurJobDef = JobDefOf.LayDown;

            world.TickTo(150);

            Assert.Equal("nightshirt", world.Worn);
            Assert.Equal("(4, 0, 2)", World.At(farCap));
        }

        [Fact]
        public void AContainerAsNearestSourceTakesTheDaywearAndGivesItBackInTheMorning()
        {
            World world = new World();
            world.ChooseSleepwearPolicy();
            Apparel nightshirt = world.Sleepwear("nightshirt", World.OnSkin);
            // The chest at (2,3) is next to the bed and holds the nightshirt off the map.
            Building_Container chest = world.ChestHolding(nightshirt);
            world.Colonist.CurJobDef = JobDefOf.LayDown;

            world.TickTo(150);
            Assert.Equal("nightshirt", world.Worn);
            // The nightshirt has left the chest and the shirt and jacket have gone in, giving a
            // count of 2.
            Assert.Equal(2, chest.innerContainer.Count);
            Assert.Equal("held", World.At(world.Shirt));

            world.Wake();
            world.TickTo(300);
            Assert.Equal("jacket,shirt", world.Worn);
            // The daywear has been taken out and the nightshirt put back, leaving it alone at
            // index 0.
            Assert.Same(nightshirt, chest.innerContainer[0]);
            Assert.Equal(1, chest.innerContainer.Count);
        }

        [Fact]
        public void APawnThatStopsBeingEligibleIsForgotten()
        {
            World world = new World();
            world.ChooseSleepwearPolicy();
            world.Sleepwear("nightshirt", World.OnSkin, 3, 3);
            world.Colonist.CurJobDef = JobDefOf.LayDown;
            world.TickTo(150);

            // Being dead at the 300 sweep makes the colonist ineligible, so the swap is forgotten;
            // after reviving and waking, the 450 sweep leaves the nightshirt on and the shirt at
            // (3,3).
            world.Colonist.Dead = true;
            world.TickTo(300);
            world.Colonist.Dead = false;
            world.Wake();
            world.TickTo(450);

            Assert.Equal("nightshirt", world.Worn);
            Assert.Equal("(3, 0, 3)", World.At(world.Shirt));
        }
    }
}
