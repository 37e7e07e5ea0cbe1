/*
 * Registers the mod, loads its saved settings into a static field that the game component reads,
 * and draws the settings window. Outfit policies come from the loaded game, so with no game loaded
 * the window only shows the stored policy label. In a loaded game, a button opens a menu with a
 * Disabled option and every outfit policy. Each choice stores the policy's ID and label and writes
 * the settings at once.
 */
using System.Linq;
using UnityEngine;
using Verse;

namespace PajamaShift
{
    public class PajamaShiftMod : Mod
    {
        /// <summary>
        /// Set in the constructor; PajamaShiftGameComponent reads it with a null-conditional
        /// access.
        /// </summary>
        public static PajamaShiftSettings Settings;

        public PajamaShiftMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<PajamaShiftSettings>();
        }

        public override string SettingsCategory()
        {
            return "PajamaShift.ModName".Translate();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            listing.Label("PajamaShift.SettingsIntro".Translate());
            listing.GapLine();

            if (Current.Game == null)
            {
                listing.Label("PajamaShift.NoSaveLoaded".Translate());
                listing.Gap();
                listing.Label("PajamaShift.CurrentPolicy".Translate(string.IsNullOrWhiteSpace(Settings.SelectedPajamaOutfitLabel) ? "PajamaShift.NotConfigured".Translate().ToString() : Settings.SelectedPajamaOutfitLabel));
                listing.End();
                return;
            }

            var vanillaOutfits = VanillaOutfitUtility.GetAllOutfits().ToList();
            object selectedOutfit = Settings.GetSelectedOutfit();
            // The button shows the resolved policy's label, or Disabled when nothing was ever
            // chosen, or a missing-policy text naming the stored label when that label no longer
            // resolves.
            string currentSelection = selectedOutfit != null
                ? VanillaOutfitUtility.GetOutfitLabel(selectedOutfit)
                : string.IsNullOrWhiteSpace(Settings.SelectedPajamaOutfitLabel)
                    ? "PajamaShift.Disabled".Translate().ToString()
                    : "PajamaShift.PolicyMissing".Translate(Settings.SelectedPajamaOutfitLabel).ToString();

            if (vanillaOutfits.Count == 0)
            {
                listing.Label("PajamaShift.NoOutfitsFound".Translate());
                listing.End();
                return;
            }

            if (listing.ButtonText("PajamaShift.PolicyButton".Translate(currentSelection)))
            {
                var options = new System.Collections.Generic.List<FloatMenuOption>
                {
                    new FloatMenuOption("PajamaShift.Disabled".Translate(), delegate
                    {
                        // An ID of -1 with an empty label makes GetSelectedOutfit return null,
                        // which stops all swapping.
                        Settings.SelectedPajamaOutfitId = -1;
                        Settings.SelectedPajamaOutfitLabel = string.Empty;
                        WriteSettings();
                    })
                };

                foreach (object outfit in vanillaOutfits)
                {
                    string label = VanillaOutfitUtility.GetOutfitLabel(outfit);
                    options.Add(new FloatMenuOption(label, delegate
                    {
                        // Both the ID and the label are stored so the label can still match an
                        // outfit in a game where the ID differs.
                        Settings.SelectedPajamaOutfitId = VanillaOutfitUtility.GetOutfitId(outfit);
                        Settings.SelectedPajamaOutfitLabel = label;
                        WriteSettings();
                    }));
                }

                Find.WindowStack.Add(new FloatMenu(options));
            }

            listing.Gap();
            listing.Label("PajamaShift.UsageTitle".Translate());
            listing.Label("PajamaShift.UsageSteps".Translate());
            listing.Gap();
            listing.Label("PajamaShift.OutfitCount".Translate(vanillaOutfits.Count));
            listing.End();
        }
    }

}
