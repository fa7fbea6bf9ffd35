// Stand-in for Valheim (the game): biomes, environments and their manager, the game clock, the world, the local player and the large map.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Heightmap
{
    public enum Biome { Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, AshLands, DeepNorth, Ocean }
}

public class EnvSetup { public string m_name; public float m_windMin, m_windMax; }

public class EnvEntry { public EnvSetup m_env; public float m_weight = 1f; public bool m_ashlandsOverride, m_deepnorthOverride; }

public class BiomeEnvSetup { public Heightmap.Biome m_biome; public List<EnvEntry> m_environments = new List<EnvEntry>(); }

public class EnvMan
{
    public static EnvMan instance;
    public long m_dayLengthSec, m_environmentDuration, m_windPeriodDuration;
    public List<BiomeEnvSetup> m_biomes = new List<BiomeEnvSetup>();
    public int GetDay(double time) => (int)(time / m_dayLengthSec);
    public int GetDay() => GetDay(ZNet.instance.GetTimeSeconds());
    /// The clock's fraction of the day: 06:00 to 18:00 take the middle 70 % of the day's length.
    public float GetDayFraction()
    {
        double f = ZNet.instance.GetTimeSeconds() % m_dayLengthSec / m_dayLengthSec;
        return (float)(f < 0.15 ? f / 0.6 : f <= 0.85 ? 0.25 + (f - 0.15) / 1.4 : 0.75 + (f - 0.85) / 0.6);
    }
    public List<EnvEntry> GetAvailableEnvironments(BiomeSector sector) => m_biomes.Find(b => b.m_biome == sector.m_biome)?.m_environments;
}

public class ZNet
{
    public static ZNet instance;
    public double m_time;
    public double GetTimeSeconds() => m_time;
}

public class BiomeSector { public Heightmap.Biome m_biome; }

/// Biomes lie in rings of m_ringWidth around the centre, in the order of Heightmap.Biome.
public class WorldGenerator
{
    public static WorldGenerator instance;
    public float m_ringWidth = 1000f;
    public Heightmap.Biome GetBiome(Vector3 p) => (Heightmap.Biome)Math.Min(8, (int)(Math.Sqrt(p.x * p.x + p.z * p.z) / m_ringWidth));
    public BiomeSector GetBiomeSector(Vector3 p, bool flag) => new BiomeSector { m_biome = GetBiome(p) };
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public Heightmap.Biome GetCurrentBiome() => WorldGenerator.instance.GetBiome(transform.position);
}

/// The large map is open while m_largeRoot is active; a left click then reaches the map and is kept in clicks.
public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public GameObject m_largeRoot;
    public readonly List<Vector3> clicks = new List<Vector3>();
    void Awake() { instance = this; m_largeRoot = new GameObject(); m_largeRoot.SetActive(false); }
    public bool IsOpen() => m_largeRoot.activeInHierarchy;
    void Update() { if (IsOpen() && Input.GetMouseButton(0)) clicks.Add(Input.mousePosition); }
}
