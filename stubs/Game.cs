/*
 * Stand-in for the game, not the game: the current game with its maps, tick, components and
 * outfit policies, and the window stack with its float menus. Saving writes the tick and each
 * component's ExposeData; it saves no maps, so loading is handed the maps of the game it follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace Verse
{
    public static class Current
    {
        public static Game Game { get; set; }
    }

    public static class Find
    {
        public static TickManager TickManager => Current.Game?.tickManager;

        public static WindowStack WindowStack { get; } = new WindowStack();
    }

    public class TickManager
    {
        internal int ticksGameInt;

        public int TicksGame => ticksGameInt;

        public void DoSingleTick()
        {
            ticksGameInt++;
            foreach (GameComponent component in Current.Game.components)
            {
                component.GameComponentTick();
            }
        }
    }

    public abstract class GameComponent : IExposable
    {
        public virtual void GameComponentTick()
        {
        }

        public virtual void ExposeData()
        {
        }
    }

    public class Game
    {
        public TickManager tickManager = new TickManager();
        public List<Map> Maps { get; } = new List<Map>();
        public OutfitDatabase outfitDatabase = new OutfitDatabase();
        public List<GameComponent> components;

        /// <summary>
        /// Constructs every non-abstract GameComponent of the assemblies that build on the game.
        /// </summary>
        public Game()
        {
            string gameAssembly = typeof(Game).Assembly.GetName().Name;
            components = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == gameAssembly))
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsSubclassOf(typeof(GameComponent)) && !type.IsAbstract)
                .Select(type => (GameComponent)Activator.CreateInstance(type, this))
                .ToList();
        }

        public void Save(string path)
        {
            Scribe.Write(path, ExposeData);
        }

        /// <summary>
        /// Makes a new current game on the given maps and reads the saved file into it.
        /// </summary>
        public static Game Load(string path, IEnumerable<Map> maps)
        {
            Current.Game = new Game();
            Current.Game.Maps.AddRange(maps);
            Scribe.Read(path, Current.Game.ExposeData);
            return Current.Game;
        }

        private void ExposeData()
        {
            Scribe_Values.Look(ref tickManager.ticksGameInt, "ticksGame");
            foreach (GameComponent component in components)
            {
                Scribe.EnterNode(component.GetType().FullName, component.ExposeData);
            }
        }
    }

    public class ThingFilter
    {
        private readonly HashSet<ThingDef> allowedDefs = new HashSet<ThingDef>();

        public void SetAllow(ThingDef thingDef)
        {
            allowedDefs.Add(thingDef);
        }

        public bool Allows(Thing t)
        {
            return allowedDefs.Contains(t.def);
        }
    }

    public abstract class Window
    {
    }

    public class FloatMenuOption
    {
        public Action action;

        public FloatMenuOption(string label, Action action)
        {
            Label = label;
            this.action = action;
        }

        public string Label { get; }
    }

    public class FloatMenu : Window
    {
        public List<FloatMenuOption> options;

        public FloatMenu(List<FloatMenuOption> options)
        {
            this.options = options;
        }
    }

    public class WindowStack
    {
        public List<Window> Windows { get; } = new List<Window>();

        public void Add(Window window)
        {
            Windows.Add(window);
        }

        /// <summary>
        /// The host's click: closes the newest float menu and runs its option with that label.
        /// </summary>
        public void ChooseFloatMenuOption(string label)
        {
            FloatMenu menu = Windows.OfType<FloatMenu>().Last();
            Windows.Remove(menu);
            menu.options.First(option => option.Label == label).action();
        }
    }
}

namespace RimWorld
{
    public class ApparelPolicy
    {
        public int uniqueId;
        public string label;
        public ThingFilter filter = new ThingFilter();

        public ApparelPolicy(int uniqueId, string label)
        {
            this.uniqueId = uniqueId;
            this.label = label;
        }
    }

    public class OutfitDatabase
    {
        public List<ApparelPolicy> AllOutfits { get; } = new List<ApparelPolicy>();
    }
}
