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
            GenSpawn.Spawn(World.NewApparel("parka", World.Shell), new IntVec3(3, 0, 3), world.Map);
            world.Colonist.CurJobDef = JobDefOf.LayDown;

            world.TickTo(150);

            Assert.Equal("nightshirt", world.Worn);
            Assert.Equal("(4, 0, 4)", World.At(world.Shirt));
            Assert.Equal("(4, 0, 4)", World.At(world.Jacket));
        }
    }
}
