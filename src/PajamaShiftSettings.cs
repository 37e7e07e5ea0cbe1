/*
 * Stores the chosen outfit policy as an ID plus a label and looks it up in the current game's
 * outfit database. The database is reached only through reflection by member name (outfitDatabase,
 * AllOutfits, uniqueId, label, filter), so outfits are passed around as plain objects. Lookup
 * takes the ID's outfit when its label agrees, else a label match that ignores case, else the ID's
 * outfit, and returns null when neither matches or no game is loaded.
 */
using RimWorld;
using Verse;
using System.Collections.Generic;
using System.Linq;

namespace PajamaShift
{
    public class PajamaShiftSettings : ModSettings
    {
        public int SelectedPajamaOutfitId = -1;
        public string SelectedPajamaOutfitLabel = string.Empty;

        public override void ExposeData()
        {
            // The defaults, -1 and empty, mean no policy is selected.
            Scribe_Values.Look(ref SelectedPajamaOutfitId, "selectedPajamaOutfitId", -1);
            Scribe_Values.Look(ref SelectedPajamaOutfitLabel, "selectedPajamaOutfitLabel", string.Empty);
        }

        /// <summary>
        /// Example: a stored ID that no longer exists, with a stored label "Night" and an outfit
        /// labelled "night", returns that outfit, because the label comparison ignores case.
        /// </summary>
        public object GetSelectedOutfit()
        {
            object outfitById = VanillaOutfitUtility.GetOutfitById(SelectedPajamaOutfitId);
            if (outfitById != null && (string.IsNullOrWhiteSpace(SelectedPajamaOutfitLabel) || string.Equals(VanillaOutfitUtility.GetOutfitLabel(outfitById), SelectedPajamaOutfitLabel, System.StringComparison.OrdinalIgnoreCase)))
            {
                return outfitById;
            }

            if (!string.IsNullOrWhiteSpace(SelectedPajamaOutfitLabel))
            {
                return VanillaOutfitUtility.GetAllOutfits().FirstOrDefault(outfit => string.Equals(VanillaOutfitUtility.GetOutfitLabel(outfit), SelectedPajamaOutfitLabel, System.StringComparison.OrdinalIgnoreCase)) ?? outfitById;
            }

            return null;
        }
    }

    public static class VanillaOutfitUtility
    {
        /// <summary>
        /// Evaluated lazily. Yields nothing when there is no game, no database, or no enumerable
        /// AllOutfits, and skips null entries.
        /// </summary>
        public static IEnumerable<object> GetAllOutfits()
        {
            object outfitDatabase = GetOutfitDatabase();
            if (outfitDatabase == null)
            {
                yield break;
            }

            if (!(GetMemberValue(outfitDatabase, "AllOutfits") is System.Collections.IEnumerable outfits))
            {
                yield break;
            }

            foreach (object outfit in outfits)
            {
                if (outfit != null)
                {
                    yield return outfit;
                }
            }
        }

        public static object GetOutfitById(int outfitId)
        {
            // Negative IDs, including the -1 of no selection, return null without searching.
            if (outfitId < 0)
            {
                return null;
            }

            return GetAllOutfits().FirstOrDefault(outfit => GetOutfitId(outfit) == outfitId);
        }

        public static int GetOutfitId(object outfit)
        {
            // An outfit with no uniqueId member gets -1.
            return System.Convert.ToInt32(GetMemberValue(outfit, "uniqueId") ?? -1);
        }

        public static string GetOutfitLabel(object outfit)
        {
            return System.Convert.ToString(GetMemberValue(outfit, "label") ?? "Unknown");
        }

        /// <summary>
        /// Looks for a public Allows method on the outfit's filter that takes a Thing, or else one
        /// that takes a ThingDef, and passes the thing or its def to match. A missing filter or
        /// method, or a result that is not true, counts as not allowed.
        /// </summary>
        public static bool Allows(object outfit, Thing thing)
        {
            if (outfit == null || thing == null)
            {
                return false;
            }

            object filter = GetMemberValue(outfit, "filter");
            if (filter == null)
            {
                return false;
            }

            System.Reflection.MethodInfo allowsMethod = filter.GetType().GetMethod("Allows", new[] { typeof(Thing) })
                ?? filter.GetType().GetMethod("Allows", new[] { typeof(ThingDef) });
            if (allowsMethod == null)
            {
                return false;
            }

            object argument = allowsMethod.GetParameters()[0].ParameterType == typeof(Thing)
                ? (object)thing
                : thing.def;

            object result = allowsMethod.Invoke(filter, new[] { argument });
            return result is bool filterResult && filterResult;
        }

        private static object GetOutfitDatabase()
        {
            Game game = Current.Game;
            if (game == null)
            {
                return null;
            }

            return GetMemberValue(game, "outfitDatabase");
        }

        /// <summary>
        /// Looks for an instance property first and then a field, public or not, on the object's
        /// runtime type. Returns null when neither exists or the instance is null.
        /// </summary>
        private static object GetMemberValue(object instance, string memberName)
        {
            if (instance == null)
            {
                return null;
            }

            System.Type type = instance.GetType();
            System.Reflection.PropertyInfo property = type.GetProperty(memberName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (property != null)
            {
                return property.GetValue(instance);
            }

            System.Reflection.FieldInfo field = type.GetField(memberName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return field?.GetValue(instance);
        }
    }
}
