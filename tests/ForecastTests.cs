/*
 * Checks the hourly and daily forecasts against the game clock, each biome's environment list,
 * wind ranges and the shared random generator. Each test sets EnvMan, ZNet or Player state in the
 * fresh world from InGame, then reads WeatherForecast results directly.
 */
using System.Collections.Generic;
using System.Linq;
using NjordWeatherService;
using Xunit;
using B = Heightmap.Biome;

public class ForecastTests : InGame
{
    /// <summary>
    /// Replaces the biome's whole environment list; Find throws if m_biomes has no entry for that
    /// biome.
    /// </summary>
    static void Only(B biome, params EnvEntry[] entries) => EnvMan.instance.m_biomes.Find(b => b.m_biome == biome).m_environments = entries.ToList();
    /// <summary>
    /// Equal minimum and maximum wind fix every sampled hour's wind at this value.
    /// </summary>
    static EnvSetup Env(string name, float wind) => new EnvSetup { m_name = name, m_windMin = wind, m_windMax = wind };

    [Theory] // seconds into a 1800 s day: night before dawn, day, night after dusk
    [InlineData(135, "03:00", "04:00")]
    [InlineData(585, "09:00", "10:00")]
    [InlineData(1665, "21:00", "22:00")]
    public void HoursFollowTheGameClock(double seconds, string first, string second)
    {
        // In an 1800 s day, 135 s is fraction 0.075, below 0.15, so 0.075 / 0.6 = 0.125, which is
        // 03:00; GetDay gives 4, which the forecast shows as day 5.
        ZNet.instance.m_time = 1800 * 4 + seconds;
        var hours = WeatherForecast.GetHourly(B.Meadows);
        Assert.Equal(24, hours.Count);
        Assert.Equal((5, first, 5, second), (hours[0].Day, hours[0].Time, hours[1].Day, hours[1].Time));
        // Hours that pass midnight take the next day's number.
        Assert.Equal(6, hours.First(h => h.Time == "00:00").Day);
    }

    [Fact]
    public void OutlookLeavesOutPeriodsAlreadyPast()
    {
        // 690 s is fraction 0.25 + 0.2333 / 1.4 ≈ 0.417, which is 10:00, so day 1's morning has
        // passed.
        ZNet.instance.m_time = 690; // day 1, 10:00
        List<WeatherForecast.DayForecast> three = WeatherForecast.GetDaily(3, B.Meadows), five = WeatherForecast.GetDaily(5, B.Meadows);
        Assert.Equal(new[] { 1, 2, 3, 4 }, three.Select(d => d.Day));
        Assert.Equal(new[] { false, true, true }, three[0].Periods.Select(p => p.HasValue));
        Assert.Equal(new[] { true, false, false }, three[3].Periods.Select(p => p.HasValue));
        // Three periods a day over the asked days gives 9 for three days and 15 for five, so the
        // list runs into a fourth or sixth day.
        Assert.Equal(9, three.Sum(d => d.Periods.Count(p => p.HasValue)));
        Assert.Equal(15, five.Sum(d => d.Periods.Count(p => p.HasValue)));
        Assert.Equal(6, five.Last().Day);
    }

    [Fact]
    public void PickLeavesOutAshlandsAndDeepNorthOverrides()
    {
        var clear = new EnvEntry { m_env = Env("Clear", .5f), m_weight = 100, m_ashlandsOverride = true };
        var snow = new EnvEntry { m_env = Env("Snow", .5f), m_weight = 100, m_deepnorthOverride = true };
        Only(B.Plains, clear, snow, new EnvEntry { m_env = Env("Rain", .5f) });
        Only(B.Ocean, clear, snow);
        // The override entries weigh 100 each yet never appear, so they are dropped rather than
        // outweighed.
        Assert.All(WeatherForecast.GetHourly(B.Plains), h => Assert.Equal("Rain", h.Weather));
        // Once every entry is dropped, each hour falls back to placeholder texts.
        Assert.All(WeatherForecast.GetHourly(B.Ocean), h => Assert.Equal(("Unknown", "--", "--"), (h.Weather, h.Direction, h.Strength)));
    }

    [Theory]
    [InlineData(.2f, "Light")]
    [InlineData(.5f, "Moderate")]
    [InlineData(.9f, "Strong")]
    public void WindFallsInItsBucket(float wind, string strength)
    {
        Only(B.Swamp, new EnvEntry { m_env = Env("Rain", wind) });
        Assert.All(WeatherForecast.GetHourly(B.Swamp), h => Assert.Equal(strength, h.Strength));
    }

    [Fact]
    public void NothingBeforeTheWorldIsReady()
    {
        Player.m_localPlayer = null;
        Assert.Empty(WeatherForecast.GetHourly(B.Meadows));
        Assert.Empty(WeatherForecast.GetDaily(3, B.Meadows));
    }

    [Fact]
    public void SamplingRestoresRandom()
    {
        UnityEngine.Random.InitState(42);
        var before = UnityEngine.Random.state;
        WeatherForecast.GetHourly(B.Mountain);
        Assert.Equal(before, UnityEngine.Random.state);
    }
}
