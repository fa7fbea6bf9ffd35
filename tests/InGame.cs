using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test loads the plug-in into a new world through the start, and unloads it after.
public abstract class InGame : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test loads its own plug-in through this
    /// initializer.
    /// </summary>
    protected GameObject plugin = Host.Load();
    public void Dispose() => UnityEngine.Object.Destroy(plugin);

    /// Runs the lines as the start does, a frame each; returns the texts that the last frame drew.
    protected static List<string> Run(params string[] lines)
    {
        foreach (string line in lines) Host.Frame(line);
        // The drawn texts come back in draw order, so tests can index neighbours of a card's
        // title.
        return GUI.drawn.Select(d => d.text).ToList();
    }

    protected static Rect Place(string text) => GUI.drawn.Last(d => d.text == text).place;
    /// <summary>
    /// Clicks the centre of the last rect drawn with this text. For example, x 100 and width 40
    /// click at 120.
    /// </summary>
    protected static string Click(string text) { Rect r = Place(text); return $"click {r.x + r.width / 2} {r.y + r.height / 2}"; }
}
