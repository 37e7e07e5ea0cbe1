/*
 * Stand-in for the game and Unity, not the game: the mod base class with its settings file, the
 * Keyed strings and Translate(), and a settings window drawn as text lines on the console, whose
 * buttons the host clicks by label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
}

namespace Verse
{
    public class ModContentPack
    {
        public ModContentPack(string rootDir)
        {
            RootDir = rootDir;
        }

        public string RootDir { get; }

        public string FolderName => new DirectoryInfo(RootDir).Name;
    }

    public static class GenFilePaths
    {
        /// <summary>
        /// Where the mods' settings files are kept; the host may point it elsewhere.
        /// </summary>
        public static string ConfigFolderPath { get; set; } = "Config";
    }

    public abstract class ModSettings : IExposable
    {
        public virtual void ExposeData()
        {
        }
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        /// <summary>
        /// Loading the mod reads its Keyed strings from Languages/English/Keyed.
        /// </summary>
        public Mod(ModContentPack content)
        {
            Content = content;
            string keyedFolder = Path.Combine(content.RootDir, "Languages", "English", "Keyed");
            foreach (string file in Directory.Exists(keyedFolder) ? Directory.GetFiles(keyedFolder, "*.xml") : new string[0])
            {
                foreach (XElement entry in XElement.Load(file).Elements())
                {
                    Translator.keyed[entry.Name.LocalName] = entry.Value;
                }
            }
        }

        public ModContentPack Content { get; }

        private string SettingsFilePath(Type settingsType)
        {
            return Path.Combine(GenFilePaths.ConfigFolderPath, "Mod_" + Content.FolderName + "_" + settingsType.Name + ".xml");
        }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                string path = SettingsFilePath(typeof(T));
                if (File.Exists(path))
                {
                    Scribe.Read(path, modSettings.ExposeData);
                }
            }

            return (T)modSettings;
        }

        public void WriteSettings()
        {
            Scribe.Write(SettingsFilePath(modSettings.GetType()), modSettings.ExposeData);
        }

        public virtual string SettingsCategory()
        {
            return string.Empty;
        }

        public virtual void DoSettingsWindowContents(UnityEngine.Rect inRect)
        {
        }
    }

    public struct TaggedString
    {
        private readonly string rawText;

        public TaggedString(string rawText)
        {
            this.rawText = rawText;
        }

        public override string ToString()
        {
            return rawText;
        }

        public static implicit operator string(TaggedString taggedString)
        {
            return taggedString.rawText;
        }
    }

    public static class Translator
    {
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        /// <summary>
        /// The key's text, arguments filling {0}, {1}...; an unknown key gives the key itself.
        /// </summary>
        public static TaggedString Translate(this string key, params object[] args)
        {
            string text = keyed.TryGetValue(key, out string found) ? found : key;
            return new TaggedString(args.Length == 0 ? text : string.Format(text, args));
        }
    }

    /// <summary>
    /// Draws each line on the console. The host clicks a button by setting HostClick to its label
    /// before drawing.
    /// </summary>
    public class Listing_Standard
    {
        public static string HostClick;

        public void Begin(UnityEngine.Rect rect)
        {
        }

        public void End()
        {
        }

        public void Label(string label)
        {
            Console.WriteLine(label);
        }

        public void GapLine()
        {
            Console.WriteLine("----------------");
        }

        public void Gap()
        {
            Console.WriteLine();
        }

        public bool ButtonText(string label)
        {
            Console.WriteLine("[ " + label + " ]");
            bool clicked = label == HostClick;
            if (clicked)
            {
                HostClick = null;
            }

            return clicked;
        }
    }
}
