using System.Collections.Generic;
using UnityEngine;

namespace NjordWeatherService
{
    /// Read-only weather/wind timeline for panel widgets, sampled with the game's own formulas:
    /// ambient forecast = weighted environment pick per EnvMan.m_environmentDuration window (seed = ticks / window, EnvMan.GetWeather);
    /// wind = multi-octave sine stack per m_windPeriodDuration window (seed = ticks / window, EnvMan.UpdateWind).
    /// Dormant: pure math against the singleton, no state, no trackers - zero cost while no widget consumes it.
    internal static class WeatherForecast
    {
        /// <summary>Hourly forecast for the given biome, starting at the current instant and covering the next 24 hours.</summary>
        internal static List<Entry> GetHourly(Heightmap.Biome biome)
        {
            List<Entry> result = new List<Entry>();
            if (!Ready()) return result;

            // All times are in game seconds, and a day lasts m_dayLengthSec.
            double now = ZNet.instance.GetTimeSeconds();
            double length = EnvMan.instance.m_dayLengthSec;
            double dayStart = System.Math.Floor(now / length) * length;
            // Displayed hour of now, e.g. ClockFraction 0.4 → 9.6 → hour 9.
            int index = (int)System.Math.Floor(ClockFraction(now, length) * 24);

            for (int i = 0; i < 24; i++)
            {
                double hour = index + i;
                // The first entry samples the present instant. Later hours can pass 23, and
                // TimestampForHour carries them into following days.
                double timestamp = i == 0 ? now : TimestampForHour(dayStart, length, hour);
                result.Add(Sample(timestamp, biome));
            }
            return result;
        }

        internal struct DayForecast
        {
            /// 1-based day number of the day.
            internal int Day;
            /// Morning / Noon / Evening samples; null when that instant has already elapsed.
            internal Entry?[] Periods;
        }

        /// <summary>Morning/noon/evening (9/15/21 displayed Dvergr hours) periods for occupied days only, anchored
        /// to the current instant: the in-progress day is trimmed to periods still ahead and the window always
        /// covers up to <paramref name="days"/> occupied days, so next-day weather appears before day end.</summary>
        internal static List<DayForecast> GetDaily(int days, Heightmap.Biome biome)
        {
            List<DayForecast> result = new List<DayForecast>();
            if (!Ready()) return result;

            double now = ZNet.instance.GetTimeSeconds();
            double length = EnvMan.instance.m_dayLengthSec;
            double dayStart = System.Math.Floor(now / length) * length;

            // Counts periods, not days. At 10:00 with 3 days this yields 2+3+3+1 = 9 periods
            // spread over four calendar days.
            int remaining = days * 3;
            int dayOffset = 0;
            while (remaining > 0)
            {
                DayForecast day = new DayForecast
                {
                    Day = EnvMan.instance.GetDay(now) + dayOffset + 1,
                    Periods = new Entry?[3]
                };
                double[] hours = { 9.0, 15.0, 21.0 };
                for (int period = 0; period < 3; period++)
                {
                    double timestamp = TimestampForHour(dayStart, length, dayOffset * 24 + hours[period]);
                    if (timestamp < now)
                        continue; // skip only this period (not the whole day) so wrapped hours can't be dropped
                    day.Periods[period] = Sample(timestamp, biome);
                    remaining--;
                    if (remaining == 0)
                        break;
                }
                if (day.Periods[0].HasValue || day.Periods[1].HasValue || day.Periods[2].HasValue)
                    result.Add(day);
                dayOffset++;
            }
            return result;
        }

        /// <summary>
        /// A wind period of at least 8 keeps the octave-8 window at one second or more.
        /// </summary>
        private static bool Ready() =>
            EnvMan.instance != null && Player.m_localPlayer != null && ZNet.instance != null &&
            WorldGenerator.instance != null && EnvMan.instance.m_dayLengthSec > 0 &&
            EnvMan.instance.m_environmentDuration > 0 && EnvMan.instance.m_windPeriodDuration >= 8;

        /// <summary>Inverse of ClockFraction: the real timestamp at a given day-start + displayed game hour.</summary>
        private static double TimestampForHour(double dayStart, double length, double hour)
        {
            // E.g. hour 30 → day 1, displayed 0.25 → raw 0.15 of that day.
            double dayIndex = System.Math.Floor(hour / 24.0);
            double displayed = (hour - dayIndex * 24.0) / 24.0;
            return dayStart + dayIndex * length + RawFraction(displayed) * length;
        }

        internal struct Entry
        {
            internal string Time;
            internal int Day;
            internal string Weather;
            internal string Direction;
            internal string Strength;
        }

        private static Entry Sample(double timestamp, Heightmap.Biome biome)
        {
            EnvMan env = EnvMan.instance;
            Player player = Player.m_localPlayer;
            Entry entry = new Entry
            {
                Time = Clock(timestamp, env.m_dayLengthSec),
                Day = env.GetDay(timestamp) + 1,
                Weather = "Unknown",
                Direction = "--",
                Strength = "--"
            };

            List<EnvEntry> available = null;
            if (biome == player.GetCurrentBiome())
            {
                Vector3 p = player.transform.position;
                BiomeSector sector = WorldGenerator.instance.GetBiomeSector(p, false);
                available = env.GetAvailableEnvironments(sector);
            }
            else
            {
                foreach (BiomeEnvSetup bes in env.m_biomes)
                    if (bes.m_biome == biome) { available = bes.m_environments; break; }
            }
            if (available == null || available.Count == 0)
                return entry;

            List<EnvEntry> copy = new List<EnvEntry>(available);
            // Truncated to whole seconds; every timestamp in one window shares a seed.
            long t = (long)timestamp;
            // Sampling reseeds the global Unity random generator, so its state is restored in
            // finally.
            Random.State previous = Random.state;
            try
            {
                Random.InitState((int)(t / env.m_environmentDuration));
                float total = 0f;
                // Override entries take no share of the weight and are never picked.
                foreach (EnvEntry e in copy)
                    if (!e.m_ashlandsOverride && !e.m_deepnorthOverride)
                        total += e.m_weight;

                EnvSetup chosen = null;
                if (total > 0f)
                {
                    float roll = Random.Range(0f, total);
                    float acc = 0f;
                    foreach (EnvEntry e in copy)
                    {
                        if (e.m_ashlandsOverride || e.m_deepnorthOverride) continue;
                        acc += e.m_weight;
                        if (acc >= roll) { chosen = e.m_env; break; }
                    }
                }
                // No pickable environment leaves the Unknown/-- placeholders.
                if (chosen == null)
                    return entry;

                // mirrors EnvMan.UpdateWind so the strength bucket and direction match the actual visuals
                float angleRad = 0f;
                float strength = 0.5f;
                int[] octaves = { 1, 2, 4, 8 };
                foreach (int octave in octaves)
                {
                    // E.g. a period of 80 gives windows of 80, 40, 20 and 10 seconds.
                    long window = env.m_windPeriodDuration / octave;
                    if (window <= 0) continue;
                    Random.InitState((int)(t / window));
                    angleRad += Random.value * (Mathf.PI * 2f / octave);
                    // Each octave adds ±0.5/octave. Lerp clamps the sum to 0..1.
                    strength += -0.5f / octave + Random.value / octave;
                }
                strength = Mathf.Lerp(chosen.m_windMin, chosen.m_windMax, strength);
                float angleDeg = Mathf.Repeat(angleRad * Mathf.Rad2Deg, 360f);

                string[] dirs = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
                entry.Weather = chosen.m_name;
                // Eight 45° sectors centred on each heading, e.g. 350° → 372.5/45 → 8 % 8 → N.
                entry.Direction = dirs[Mathf.FloorToInt((angleDeg + 22.5f) / 45f) % 8];
                // Buckets the lerped wind value, so windMin = windMax = 0.5 always reads Moderate.
                entry.Strength = strength < 0.33f ? "Light" : (strength < 0.66f ? "Moderate" : "Strong");
            }
            finally
            {
                Random.state = previous;
            }
            return entry;
        }

        private static double RawFraction(double displayed)
        {
            // Displayed 06:00–18:00 (0.25–0.75) spans raw 0.15–0.85, e.g. 0.5 → 0.5. The nights
            // are compressed by 0.6.
            if (displayed >= 0.25 && displayed <= 0.75)
                return 0.15 + (displayed - 0.25) * 1.4;
            if (displayed < 0.25)
                return displayed * 0.6;
            return 0.85 + (displayed - 0.75) * 0.6;
        }

        private static double ClockFraction(double timestamp, double dayLength)
        {
            // The double modulo keeps negative timestamps in 0..1.
            double raw = (timestamp % dayLength + dayLength) % dayLength / dayLength;
            if (raw >= 0.15 && raw <= 0.85)
                return 0.25 + (raw - 0.15) / 1.4;
            if (raw < 0.15)
                return raw / 0.6;
            return 0.75 + (raw - 0.85) / 0.6;
        }

        /// <summary>Rounded to whole displayed minutes so fraction/1.4-era float error can't print e.g. "06:44" for 06:45.</summary>
        private static string Clock(double timestamp, double dayLength)
        {
            // The small epsilon lifts values such as 404.99999 up to 405.
            int minutes = (int)System.Math.Floor(ClockFraction(timestamp, dayLength) * 1440.0 + 0.00001);
            return $"{minutes / 60:00}:{minutes % 60:00}";
        }
    }
}
