/*
 * Drives the mod's settings window and the settings object behind it. A window is drawn by
 * capturing console output while the host clicks a button by its label, and a float menu option is
 * then chosen through Find.WindowStack. The tests check that a chosen policy survives reloading
 * the mod, how the button names a disabled or missing policy, the order in which GetSelectedOutfit
 * matches label and ID, and that VanillaOutfitUtility.Allows hands a thing's def to a filter.
 */
using System;
using System.IO;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace PajamaShift.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Draws the mod's settings window as the game does, with the host clicking the button of
        /// that label, and gives the lines drawn.
        /// </summary>
        private static string Draw(PajamaShiftMod mod, string click = null)
        {
            // The window writes its lines to the console, so output goes to a StringWriter, and
            // the old writer is restored in finally even if drawing throws.
            TextWriter console = Console.Out;
            StringWriter window = new StringWriter();
            Console.SetOut(window);
            // HostClick is static, so a call without a label sets it back to null and no click is
            // left over from the previous Draw.
            Listing_Standard.HostClick = click;
            try
            {
                mod.DoSettingsWindowContents(new Rect(0, 0, 600, 400));
            }
            finally
            {
                Console.SetOut(console);
            }

            return window.ToString();
        }

        [Fact]
        public void APolicyChosenFromTheMenuIsStoredAndComesBackWhenTheModLoadsAgain()
        {
            World world = new World();
            // Clicking the button opens the policy menu, and the count 2 matches the two policies
            // World adds.
            Assert.Contains("Outfit policies in this game: 2", Draw(world.Mod, "Sleepwear policy: Disabled"));
            Find.WindowStack.ChooseFloatMenuOption("Sleepwear");
            Assert.Equal(1, PajamaShiftMod.Settings.SelectedPajamaOutfitId);

            // With the static settings and the game both cleared, the new mod instance can only
            // show what the mod stored, and it must name the policy with no game to look it up in.
            PajamaShiftMod.Settings = null;
            Current.Game = null;
            PajamaShiftMod reloaded = new PajamaShiftMod(world.Mod.Content);
            string window = Draw(reloaded);

            Assert.Equal("Pajama Shift", reloaded.SettingsCategory());
            Assert.Equal("Sleepwear", PajamaShiftMod.Settings.SelectedPajamaOutfitLabel);
            Assert.Equal(1, PajamaShiftMod.Settings.SelectedPajamaOutfitId);
            Assert.Contains("Current sleepwear policy: Sleepwear", window);
            Assert.DoesNotContain("PajamaShift.", window);
        }

        [Fact]
        public void TheButtonNamesDisabledOrTheMissingPolicyAndAGameWithNoPoliciesSaysSo()
        {
            World world = new World();
            Assert.Contains("[ Sleepwear policy: Disabled ]", Draw(world.Mod));

            // ID 99 matches no policy, so the button shows the stored label after "Missing
            // policy:".
            PajamaShiftMod.Settings.SelectedPajamaOutfitId = 99;
            PajamaShiftMod.Settings.SelectedPajamaOutfitLabel = "Gone";
            Assert.Contains("[ Sleepwear policy: Missing policy: Gone ]", Draw(world.Mod));

            Current.Game.outfitDatabase.AllOutfits.Clear();
            Assert.Contains("This game has no outfit policies.", Draw(world.Mod));
        }

        [Fact]
        public void ThePolicyIsFoundByLabelIgnoringCaseWhereTheIdNamesAnotherThenByIdAndNotWhenDisabled()
        {
            World world = new World();
            PajamaShiftSettings settings = PajamaShiftMod.Settings;

            // ID 2 names Worker, but the label names Sleepwear, and the label wins.
            settings.SelectedPajamaOutfitId = 2;
            settings.SelectedPajamaOutfitLabel = "Sleepwear";
            Assert.Same(world.SleepwearPolicy, settings.GetSelectedOutfit());

            // When the label matches nothing, the ID picks Worker.
            settings.SelectedPajamaOutfitLabel = "Renamed";
            Assert.Equal("Worker", ((ApparelPolicy)settings.GetSelectedOutfit()).label);

            // The label match ignores case: SLEEPWEAR finds the policy even though ID 99 matches
            // nothing.
            settings.SelectedPajamaOutfitId = 99;
            settings.SelectedPajamaOutfitLabel = "SLEEPWEAR";
            Assert.Same(world.SleepwearPolicy, settings.GetSelectedOutfit());

            // The button is clicked under its current label, and choosing Disabled clears the
            // selection, so no policy is returned.
            Draw(world.Mod, "Sleepwear policy: Sleepwear");
            Find.WindowStack.ChooseFloatMenuOption("Disabled");
            Assert.Null(settings.GetSelectedOutfit());
        }

        /// <summary>
        /// A filter whose Allows takes a ThingDef rather than a Thing, compared by reference with
        /// the single allowed def.
        /// </summary>
        private class DefFilter
        {
            public ThingDef allowed;

            public bool Allows(ThingDef def)
            {
                return def == allowed;
            }
        }

        [Fact]
        public void AFilterWhoseAllowsTakesAThingDefIsAskedWithTheThingsDef()
        {
            Apparel nightshirt = World.NewApparel("nightshirt", World.OnSkin);
            // An anonymous object with only a filter field serves as the outfit, so Allows must
            // work with no type shared between this outfit and the game's policies.
            var outfit = new { filter = new DefFilter { allowed = nightshirt.def } };

            Assert.True(VanillaOutfitUtility.Allows(outfit, nightshirt));
            // The shirt's def is a different object from the allowed one, so the filter refuses
            // it.
            Assert.False(VanillaOutfitUtility.Allows(outfit, World.NewApparel("shirt", World.OnSkin)));
        }
    }
}
