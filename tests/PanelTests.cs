/*
 * Drives the loaded plug-in through Run, one input line a frame, and checks the texts and
 * rectangles drawn last. The tests cover keys bound from the config file, patching Minimap.Update
 * and undoing it on unload, and choosing biome, tab, page, mode and opacity. They also cover how
 * clicks divide between panel and map. Tests start at day 1, 08:00, which is 480 s, and "wait n"
 * advances the clock by n seconds, as the traced times show.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using NjordWeatherService;
using UnityEngine;
using Xunit;

/// One test a job of shared/JOBS.md, then the branches the panel rests on.
public class PanelTests : InGame
{
    static Rect Window() => GUI.drawn.First(d => d.kind == "window").place;

    [Fact]
    public void LoadBindsKeysPatchesTheMapAndUnloadUndoesIt()
    {
        // The finally below deletes this file, so later tests load the default keys again.
        string path = Path.Combine("BepInEx", "config", "nws.njordweatherservice.cfg");
        Assert.Contains("## Select Ashlands forecast without a modifier.\nSelectAshlands = Keypad7\n", File.ReadAllText(path));
        MethodInfo update = AccessTools.Method(typeof(Minimap), "Update");
        Assert.Single(Harmony.GetPatchInfo(update).Prefixes);
        Run("F6");
        object panel = Traverse.Create<NwsMapPanel>().Field("instance").GetValue();
        var textures = new[] { "background", "tile", "dark", "selected" }.Select(f => Traverse.Create(panel).Field(f).GetValue<Texture2D>()).ToList();

        UnityEngine.Object.Destroy(plugin);
        // After unpatching, GetPatchInfo may return null or info with no prefixes, and the pattern
        // accepts both.
        Assert.True(Harmony.GetPatchInfo(update) is not { Prefixes.Count: > 0 });
        Assert.All(textures, t => Assert.True(t.destroyed));

        File.WriteAllText(path, File.ReadAllText(path).Replace("ToggleWindow = F6", "ToggleWindow = F7"));
        TextWriter stdout = Console.Out, log = new StringWriter();
        Console.SetOut(log);
        // The console and the config file are restored even if loading throws.
        try { plugin = Host.Load(); }
        finally { Console.SetOut(stdout); File.Delete(path); }
        Assert.Equal("[Info   :Njord Weather Service] Njord Weather Service v0.9.3 loaded.", log.ToString().Trim());
        Assert.Empty(Run("F6"));
        Assert.Contains("NWS | NJORD WEATHER SERVICE", Run("F7"));
    }

    [Fact]
    public void F6ShowsThePanelOnTheCurrentBiomeAndHidesIt()
    {
        // 1500 from the centre is ring 1500 / 1000 = 1, BlackForest, which is shown as the current
        // biome and in the selector.
        var shown = Run("goto 1500 0", "F6");
        Assert.Contains(" BlackForest", shown);
        Assert.Contains("BlackForest  ▾", shown);
        Assert.Empty(Run("F6"));
    }

    [Fact]
    public void DayCardsStartNowAndShowTheSelectedBiomesWeather()
    {
        var t = Run("F6", "Keypad3");
        Assert.Contains("1–4 of 24   (1/6)", t);
        int card = t.IndexOf("Day 1 · 08:00");
        Assert.Equal(new[] { "Day 1 · 08:00", "Day 1 · 09:00", "Day 1 · 10:00", "Day 1 · 11:00" }, t.Where(s => s.StartsWith("Day 1 · ")));
        // Around each card's time label, the icon sits at card + 1, the weather at card + 2, and
        // direction with strength at card + 3.
        Assert.Contains(t[card + 2], new[] { "Rain", "Misty" });
        Assert.Equal(t[card + 2] == "Rain" ? "☂" : "≋", t[card + 1]);
        Assert.Matches("^[↑↗→↘↓↙←↖]  (Light|Moderate|Strong)$", t[card + 3]);
    }

    [Fact]
    public void OutlookShowsThePeriodsAheadOfThreeAndFiveDays()
    {
        // 480 + 300 = 780 s is about 10:51, so day 1's morning is past; Skip(1) drops the header's
        // "Day 1".
        var three = Run("F6", "wait 300", "RightControl+RightArrow");
        Assert.Contains("1–4 of 9   (1/3)", three);
        Assert.Equal(new[] { "Day 1 · Afternoon", "Day 1 · Evening", "Day 2 · Morning", "Day 2 · Afternoon" }, three.Where(s => s.StartsWith("Day ")).Skip(1));
        var five = Run("RightControl+RightArrow", "RightArrow", "RightArrow", "RightArrow");
        // Fifteen periods at four a page make four pages, and the last page holds 13–15.
        Assert.Contains("13–15 of 15   (4/4)", five);
        Assert.Contains("Day 6 · Morning", five);
    }

    [Fact]
    public void ModifierArrowsCycleTheTabsAndClicksSelectThem()
    {
        // Tabs wrap, so left from the hourly tab lands on 5 days.
        Assert.Contains("1–4 of 15   (1/4)", Run("F6", "RightControl+LeftArrow"));
        Assert.Contains("1–4 of 24   (1/6)", Run("RightControl+RightArrow"));
        // Tab buttons answer only once "map" has opened the large map.
        Assert.Contains("1–4 of 9   (1/3)", Run("map", Click("3 Days")));
    }

    [Fact]
    public void KeysAndTheListSelectTheBiome()
    {
        // Down from Ocean, the last biome, wraps to Meadows.
        Assert.Contains("Ocean  ▾", Run("F6", "Keypad9"));
        Assert.Contains("Meadows  ▾", Run("DownArrow"));
        Assert.Contains("Ocean  ▾", Run("UpArrow"));
        // 2500 / 1000 is ring 2, Swamp; Keypad0 selects the player's current biome.
        var current = Run("goto 2500 0", "Keypad0");
        Assert.Contains("Swamp  ▾", current);
        Assert.Contains(" Swamp", current);
        var list = Run("map", Click("Swamp  ▾"));
        Assert.Contains("Mistlands", list);
        Assert.Contains("Mistlands  ▾", Run(Click("Mistlands")));
    }

    [Fact]
    public void MiniPagesByFourAndFullScrollsByARow()
    {
        Assert.Contains("5–8 of 24   (2/6)", Run("F6", "RightArrow"));
        var full = Run("RightControl+F6");
        Assert.Contains("MINI", full);
        Assert.Contains("Day 1 · 08:00", full);
        Assert.DoesNotContain("Day 2 · 00:00", full);
        // Full mode scrolls by a row, so 08:00 leaves view and Day 2 00:00, the 17th hour, enters.
        var scrolled = Run("RightArrow");
        Assert.DoesNotContain("Day 1 · 08:00", scrolled);
        Assert.Contains("Day 2 · 00:00", scrolled);
        Assert.Contains("1–4 of 24   (1/6)", Run("map", Click("MINI")));
    }

    [Fact]
    public void ModifierUpAndDownSetTheOpacityBetweenTenAndHundred()
    {
        // Two steps up reach the 100% cap; ten steps down from there stop at the 10% floor.
        Assert.Contains("Opacity 100%", Run("F6", "RightControl+UpArrow", "RightControl+UpArrow"));
        Assert.Contains("Opacity 10%", Run(Enumerable.Repeat("RightControl+DownArrow", 10).ToArray()));
    }

    [Fact]
    public void HeaderShowsTheGamesDayAndClock()
    {
        var t = Run("F6");
        Assert.Equal(new[] { "Day 1", "08:00" }, t.Skip(t.IndexOf("Day 1")).Take(2));
        t = Run("wait 2220");
        // 2700 s is day index 1, shown as Day 2, and fraction 0.5 maps to 0.25 + 0.35 / 1.4 = 0.5,
        // which is 12:00.
        Assert.Equal(new[] { "Day 2", "12:00" }, t.Skip(t.IndexOf("Day 2")).Take(2));
    }

    [Fact]
    public void MapTakesOnlyClicksBesideThePanelWhoseButtonsAnswerOnTheOpenMap()
    {
        Run("F6");
        // This click point is computed while the map is closed; run then, it changes nothing.
        string full = Click("FULL");
        Assert.Contains("FULL", Run(full));
        Assert.Contains("MINI", Run("map", full, "click 1500 800"));
        // 800 from the top of the 1080-high screen is 280 from the bottom, where
        // Input.mousePosition counts from.
        Assert.Equal(new[] { new Vector3(1500, 280, 0) }, Minimap.instance.clicks);
        Rect before = Window();
        // A drag from 100,300 neither moves the window nor reaches the map.
        Run("drag 100 300 600 600");
        Assert.Equal(before, Window());
        Assert.Single(Minimap.instance.clicks);
        // A drag from 100,120 moves the window, which is clamped so its far corner rests on the
        // screen's edge.
        Run("drag 100 120 5000 5000");
        Rect window = Window();
        Assert.Equal((1920, 1080), (Mathf.RoundToInt(window.x + window.width), Mathf.RoundToInt(window.y + window.height)));
    }

    [Fact]
    public void PagesStopAtTheEndsAndFullScrollReachesTheLastRow()
    {
        Assert.Contains("1–4 of 24   (1/6)", Run("F6", "LeftArrow"));
        Assert.Contains("21–24 of 24   (6/6)", Run(Enumerable.Repeat("RightArrow", 7).ToArray()));
        var outlook = Run("wait 300", "RightControl+RightArrow", "RightControl+F6");
        Assert.DoesNotContain("Day 4", outlook);
        Assert.Contains("Day 4", Run("RightArrow", "RightArrow", "RightArrow"));
    }

    [Fact]
    public void ForecastIsKeptForAMinuteOfRealTime()
    {
        Assert.Contains("Day 1 · 08:00", Run("F6", "wait 30"));
        var later = Run("wait 30");
        Assert.DoesNotContain("Day 1 · 08:00", later);
        // At 540 s the fraction is 0.25 + 0.15 / 1.4 ≈ 0.357, which is 08:34, so the forecast was
        // rebuilt after 60 s but not after 30 s.
        Assert.Contains("Day 1 · 08:34", later);
    }

    [Fact]
    public void ModifierF6SwitchesOnlyAnOpenPanelWhichHidesWithoutAPlayer()
    {
        // While the panel is closed, the modifier key neither opens it nor switches its mode.
        Assert.Empty(Run("RightControl+F6"));
        Assert.Contains("FULL", Run("F6"));
        Player.m_localPlayer = null;
        Assert.Empty(Run(""));
    }
}
