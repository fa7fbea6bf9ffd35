// The start: plays BepInEx loading the plug-in, and Valheim's world, clock, keyboard and mouse; one line of standard input a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

public static class Host
{
    /// Builds the world, then loads the plug-in as BepInEx's chainloader does; returns the plug-in's GameObject.
    public static GameObject Load()
    {
        var clear = Env("Clear", .1f, .5f); var rain = Env("Rain", .3f, .7f); var storm = Env("ThunderStorm", .6f, 1f);
        var fog = Env("Misty", .1f, .4f); var snow = Env("Snow", .3f, .8f);
        EnvMan.instance = new EnvMan { m_dayLengthSec = 1800, m_environmentDuration = 300, m_windPeriodDuration = 120 };
        // Row i becomes biome (Heightmap.Biome)i in the loop below, so the rows run from Meadows
        // to Ocean and the two override entries fall in the AshLands and DeepNorth rows.
        var lists = new[] {
            new[] { E(clear, 3), E(rain, 1), E(fog, 1) }, new[] { E(clear, 2), E(rain, 1), E(fog, 2) }, new[] { E(rain, 3), E(fog, 2) },
            new[] { E(snow, 3), E(clear, 1) }, new[] { E(clear, 3), E(storm, 1) }, new[] { E(fog, 3), E(rain, 1) },
            new[] { E(clear, 1), E(storm, 2), new EnvEntry { m_env = rain, m_weight = 5, m_ashlandsOverride = true } },
            new[] { E(snow, 2), E(storm, 1), new EnvEntry { m_env = clear, m_weight = 5, m_deepnorthOverride = true } },
            new[] { E(clear, 2), E(rain, 1), E(storm, 1) } };
        for (int i = 0; i < 9; i++)
            EnvMan.instance.m_biomes.Add(new BiomeEnvSetup { m_biome = (Heightmap.Biome)i, m_environments = lists[i].ToList() });
        // With the 1800-second day, 480 s is fraction 0.267, which GetDayFraction turns into 0.25
        // + 0.117 / 1.4 = 0.333 of the clock.
        ZNet.instance = new ZNet { m_time = 480 }; // day 1, 08:00
        WorldGenerator.instance = new WorldGenerator();
        Player.m_localPlayer = new GameObject().AddComponent<Player>();
        // Minimap's Awake runs inside AddComponent and sets Minimap.instance, which Frame and Main
        // read.
        new GameObject().AddComponent<Minimap>();
        Screen.width = 1920; Screen.height = 1080;
        // First throws if the assembly has no BaseUnityPlugin subclass that carries BepInPlugin.
        Type plugin = Assembly.Load("NjordWeatherService").GetTypes()
            .First(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.IsDefined(typeof(BepInPlugin), false));
        var go = new GameObject();
        // Adding the component runs BaseUnityPlugin's constructor, which reads the BepInPlugin
        // attribute for the config path and log name, and then sends Awake.
        go.AddComponent(plugin);
        return go;
    }

    static EnvSetup Env(string name, float min, float max) => new EnvSetup { m_name = name, m_windMin = min, m_windMax = max };
    static EnvEntry E(EnvSetup env, float weight) => new EnvEntry { m_env = env, m_weight = weight };

    /// One input line, one frame: keys (A+B: A held while B is pressed), click X Y, drag X1 Y1 X2 Y2, map, wait N, goto X Z, or nothing.
    public static void Frame(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Words after the first that are not numbers count as 0; a command given fewer numbers
        // than it reads throws, so wait needs one number, goto and click two, and drag four.
        float[] n = w.Skip(1).Select(s => float.TryParse(s, out float f) ? f : 0f).ToArray();
        var events = new List<Event>();
        switch (w.FirstOrDefault())
        {
            // A blank line still runs a frame, with only the Repaint pass.
            case null: break;
            case "map": Minimap.instance.m_largeRoot.SetActive(!Minimap.instance.m_largeRoot.activeSelf); break;
            // Moves the game clock and the real-time clock forward by the same N seconds.
            case "wait": ZNet.instance.m_time += n[0]; Time.realtimeSinceStartup += n[0]; break;
            // The biome follows the distance from the centre: goto 3000 4000 is 5000 away, which
            // is ring 5, Mistlands.
            case "goto": Player.m_localPlayer.transform.position = new Vector3(n[0], 0f, n[1]); break;
            case "click":
            case "drag":
                var from = new Vector2(n[0], n[1]); var to = n.Length > 2 ? new Vector2(n[2], n[3]) : from;
                // Input counts y from the bottom and events count it from the top, so click 100
                // 200 puts the pointer at 100,880 on the 1080-high screen; button 0 stays held for
                // this frame only, so an open map records one click.
                Input.mousePosition = new Vector3(from.x, Screen.height - from.y, 0f); Input.buttons.Add(0);
                events.Add(new Event { type = EventType.MouseDown, position = from });
                if (n.Length > 2) events.Add(new Event { type = EventType.MouseDrag, position = to, delta = to - from });
                events.Add(new Event { type = EventType.MouseUp, position = to });
                break;
            default:
                // Each word is a chord: LeftShift+F5 holds LeftShift and F5 and presses F5;
                // Enum.Parse matches key names exactly and throws on an unknown one.
                foreach (string[] keys in w.Select(k => k.Split('+')))
                {
                    foreach (string k in keys) Input.held.Add(Enum.Parse<KeyCode>(k));
                    Input.pressed.Add(Enum.Parse<KeyCode>(keys.Last()));
                }
                break;
        }
        PlayerLoop.Frame(events.ToArray());
    }

    static void Main()
    {
        GameObject plugin = Load();
        int seen = 0;
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Frame(line);
            Console.WriteLine("> " + line);
            // GUI.Begin clears drawn on every pass, so this lists what the last pass, Repaint,
            // drew.
            foreach (var (kind, text, r) in GUI.drawn)
                Console.WriteLine($"  {kind} {(text == "" ? "" : "\"" + text + "\" ")}at {r.x:0},{r.y:0} {r.width:0}x{r.height:0}");
            // Only clicks added since the last input line are printed, with y turned back to count
            // from the top.
            foreach (Vector3 c in Minimap.instance.clicks.Skip(seen)) Console.WriteLine($"  map click at {c.x:0},{Screen.height - c.y:0}");
            seen = Minimap.instance.clicks.Count;
        }
        UnityEngine.Object.Destroy(plugin);
    }
}
