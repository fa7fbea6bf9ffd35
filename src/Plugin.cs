/*
 * Adds an in-game weather forecast panel. The plugin binds keyboard settings, applies Harmony
 * patches and attaches NwsMapPanel to its own GameObject. NwsMapPanel reads keys in Update to show
 * or hide the panel and to change layout, tab, biome, page and opacity, then draws in OnGUI
 * through a scaled GUI.Window. Each OnGUI pass calls Refresh, which fetches hourly or daily
 * entries from WeatherForecast for the chosen biome and caches them for up to 60 seconds unless a
 * tab or biome change resets the cache markers. The Minimap.Update prefix asks the panel through
 * BlocksMapMouse whether the pointer is over it or dragging it, and skips the map's update while a
 * mouse button is held there.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NjordWeatherService
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    internal class NjordWeatherService : BaseUnityPlugin
    {
        public const string PluginGUID = "nws.njordweatherservice";
        public const string PluginName = "Njord Weather Service";
        public const string PluginVersion = "0.9.3";

        /// <summary>
        /// Static so NwsMapPanel can read bindings without a reference to the plugin; all are null
        /// until Awake binds them.
        /// </summary>
        internal static ConfigEntry<KeyCode> ToggleKey;
        internal static ConfigEntry<KeyCode> PreviousPageKey;
        internal static ConfigEntry<KeyCode> NextPageKey;
        internal static ConfigEntry<KeyCode> OpacityUpKey;
        internal static ConfigEntry<KeyCode> OpacityDownKey;
        internal static ConfigEntry<KeyCode> PreviousTabKey;
        internal static ConfigEntry<KeyCode> NextTabKey;
        internal static ConfigEntry<KeyCode> ModifierKey;
        internal static ConfigEntry<KeyCode> PreviousBiomeKey;
        internal static ConfigEntry<KeyCode> NextBiomeKey;
        internal static ConfigEntry<KeyCode> CurrentBiomeKey;
        /// <summary>
        /// Indexed in the same order as NwsMapPanel.BiomeOrder, so slot i selects BiomeOrder[i];
        /// the loop in Awake fills all nine slots.
        /// </summary>
        internal static ConfigEntry<KeyCode>[] DirectBiomeKeys = new ConfigEntry<KeyCode>[9];
        private Harmony harmony;

        private void Awake()
        {
            // Several defaults share keys. The arrows page and cycle biomes alone, but change tab
            // and opacity while Modifier is held, and Update separates the two sets by checking
            // Modifier first.
            ToggleKey = Config.Bind("Keyboard", "ToggleWindow", KeyCode.F6, "F6 shows/hides NWS; hold the configured Modifier and press F6 to toggle Mini/Full while open.");
            ModifierKey = Config.Bind("Keyboard", "Modifier", KeyCode.RightControl, "Hold this key for outlook and opacity shortcuts. Defaults to RIGHT Control only.");
            PreviousPageKey = Config.Bind("Keyboard", "PreviousPage", KeyCode.LeftArrow, "Previous four forecasts in Mini mode; previous row in Full mode.");
            NextPageKey = Config.Bind("Keyboard", "NextPage", KeyCode.RightArrow, "Next four forecasts in Mini mode; next row in Full mode.");
            PreviousBiomeKey = Config.Bind("Keyboard", "PreviousBiome", KeyCode.UpArrow, "Cycle to previous biome.");
            NextBiomeKey = Config.Bind("Keyboard", "NextBiome", KeyCode.DownArrow, "Cycle to next biome.");
            OpacityUpKey = Config.Bind("Keyboard", "IncreaseOpacity", KeyCode.UpArrow, "Increase opacity by 10 percent while holding Modifier.");
            OpacityDownKey = Config.Bind("Keyboard", "DecreaseOpacity", KeyCode.DownArrow, "Decrease opacity by 10 percent while holding Modifier.");
            PreviousTabKey = Config.Bind("Keyboard", "PreviousTab", KeyCode.LeftArrow, "Previous outlook while holding Modifier; wraps around.");
            NextTabKey = Config.Bind("Keyboard", "NextTab", KeyCode.RightArrow, "Next outlook while holding Modifier; wraps around.");
            CurrentBiomeKey = Config.Bind("Keyboard", "CurrentBiome", KeyCode.Keypad0, "Read and select player's current biome once without a modifier.");
            // names must stay parallel to defaults and to BiomeOrder; each becomes a Select<name>
            // entry, e.g. index 3 gives SelectMountain on Keypad4.
            string[] names = { "Meadows","BlackForest","Swamp","Mountain","Plains","Mistlands","Ashlands","DeepNorth","Ocean" };
            KeyCode[] defaults = { KeyCode.Keypad1,KeyCode.Keypad2,KeyCode.Keypad3,KeyCode.Keypad4,KeyCode.Keypad5,KeyCode.Keypad6,KeyCode.Keypad7,KeyCode.Keypad8,KeyCode.Keypad9 };
            for (int i = 0; i < names.Length; i++) DirectBiomeKeys[i] = Config.Bind("Keyboard", "Select" + names[i], defaults[i], "Select " + names[i] + " forecast without a modifier.");
            // PatchAll applies every Harmony patch class in this assembly, including the
            // Minimap.Update prefix below.
            harmony = new Harmony(PluginGUID);
            harmony.PatchAll();
            // The panel is a component on the plugin's GameObject, so its Update and OnGUI run
            // alongside the plugin.
            gameObject.AddComponent<NwsMapPanel>();
            Logger.LogInfo("Njord Weather Service v" + PluginVersion + " loaded.");
        }

        /// <summary>
        /// Removes only the patches registered under this plugin's Harmony id.
        /// </summary>
        private void OnDestroy() => harmony?.UnpatchSelf();
    }

    /// <summary>
    /// Owns all panel state: Update changes it from keys, OnGUI reads it to draw, and the static
    /// instance lets the Harmony prefix query it.
    /// </summary>
    internal class NwsMapPanel : MonoBehaviour
    {
        private const int WindowId = 731904;
        private const string UiVersion = "NWS UI 0.9.3";
        private const float UiScale = 0.9f;
        private const float FullHeight = 650f;
        private const float MiniHeight = 310f;
        /// <summary>
        /// Position and size are in unscaled GUI units; OnGUI scales drawing by UiScale, so on
        /// screen the window appears at 0.9 times these sizes.
        /// </summary>
        private Rect windowRect = new Rect(25f, 115f, 870f, FullHeight);
        private bool miniMode = true;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; BlocksMapMouse reads it from a static context.
        /// </summary>
        private static NwsMapPanel instance;
        private bool dragging, visible;
        private float opacity = 0.90f;
        private int miniPage;
        /// <summary>
        /// Order matches the plugin's DirectBiomeKeys and is the cycle order for CycleBiome.
        /// </summary>
        private static readonly Heightmap.Biome[] BiomeOrder = {Heightmap.Biome.Meadows,Heightmap.Biome.BlackForest,Heightmap.Biome.Swamp,Heightmap.Biome.Mountain,Heightmap.Biome.Plains,Heightmap.Biome.Mistlands,Heightmap.Biome.AshLands,Heightmap.Biome.DeepNorth,Heightmap.Biome.Ocean};
        private Heightmap.Biome selectedBiome;
        private Heightmap.Biome displayedCurrentBiome;
        private bool biomeChosen;
        private bool biomeDropdown;
        private readonly List<Heightmap.Biome> biomeOptions = new List<Heightmap.Biome>();
        private int tab; // 0=24h, 1=3d, 2=5d
        private List<WeatherForecast.Entry> forecast;
        private List<WeatherForecast.DayForecast> daily;
        private Vector2 scrollPosition;
        /// <summary>
        /// NegativeInfinity here and lastTab -1 are sentinels that make the next Refresh fetch anew
        /// regardless of the 60-second cache.
        /// </summary>
        private double lastUpdate = double.NegativeInfinity;
        private Heightmap.Biome lastBiome;
        private int lastTab = -1;
        private GUIStyle title, text, small, center, iconStyle, buttonStyle;
        private Texture2D background, tile, dark, selected;
        /// <summary>
        /// Both are looked up by reflection and either may be null; MapIsOpen falls back from the
        /// method to the field.
        /// </summary>
        private static readonly System.Reflection.MethodInfo IsOpenMethod = AccessTools.Method(typeof(Minimap), "IsOpen");
        private static readonly System.Reflection.FieldInfo LargeRootField = AccessTools.Field(typeof(Minimap), "m_largeRoot");

        /// <summary>
        /// A 1x1 texture that GUI.DrawTexture stretches over any rect to paint a flat colour.
        /// </summary>
        private static Texture2D Solid(Color c) { var t=new Texture2D(1,1); t.SetPixel(0,0,c); t.Apply(); return t; }
        private void Awake() => instance=this;

        private void Update()
        {
            // Without a local player or network instance the panel is forced hidden, so it has to
            // be reopened once the player exists.
            if (Player.m_localPlayer == null || ZNet.instance == null) { visible = false; return; }
            bool modifier = Input.GetKey(NjordWeatherService.ModifierKey.Value);
            // With Modifier held, the toggle key only flips Mini/Full, and only while open;
            // pressing it with Modifier while hidden does nothing because the else branch is
            // skipped.
            if (Input.GetKeyDown(NjordWeatherService.ToggleKey.Value) && modifier)
            {
                if (visible) { miniMode = !miniMode; miniPage = 0; biomeDropdown = false; }
            }
            else if (Input.GetKeyDown(NjordWeatherService.ToggleKey.Value))
            {
                visible = !visible; dragging = false; biomeDropdown=false;
                if (visible)
                {
                    // Opening snapshots the player's biome and selects it. biomeChosen then stays
                    // true, so Refresh uses selectedBiome rather than tracking the player live.
                    displayedCurrentBiome = Player.m_localPlayer.GetCurrentBiome();
                    selectedBiome = displayedCurrentBiome;
                    biomeChosen = true;
                    // Resetting the sentinels makes the first drawn frame fetch fresh data.
                    miniPage = 0; lastTab = -1; lastUpdate = double.NegativeInfinity;
                }
            }
            if (!visible) return;
            if (modifier)
            {
                // Rounding to tenths stops repeated steps from drifting. E.g. 0.9 up gives 1.0 and
                // stays there, and 0.1 down gives 0.0, which is raised back to the 0.1 floor.
                if (Input.GetKeyDown(NjordWeatherService.OpacityUpKey.Value)) opacity = Mathf.Min(1f, Mathf.Round((opacity + .1f)*10f)/10f);
                if (Input.GetKeyDown(NjordWeatherService.OpacityDownKey.Value)) opacity = Mathf.Max(.1f, Mathf.Round((opacity - .1f)*10f)/10f);
                int tabDir = 0;
                if (Input.GetKeyDown(NjordWeatherService.PreviousTabKey.Value)) tabDir=-1;
                else if (Input.GetKeyDown(NjordWeatherService.NextTabKey.Value)) tabDir=1;
                // Adding 3 before the modulo wraps backwards: tab 0 with direction -1 gives
                // (0-1+3)%3 = 2, the 5-day view.
                if (tabDir != 0) { tab = (tab + tabDir + 3) % 3; lastTab = -1; scrollPosition=Vector2.zero; miniPage=0; Refresh(); }
            }
            else
            {
                if (Input.GetKeyDown(NjordWeatherService.CurrentBiomeKey.Value)) { displayedCurrentBiome=Player.m_localPlayer.GetCurrentBiome(); SelectBiome(displayedCurrentBiome); }
                // The break means only the first pressed direct key in a frame is honoured.
                for (int i=0;i<NjordWeatherService.DirectBiomeKeys.Length;i++) if (Input.GetKeyDown(NjordWeatherService.DirectBiomeKeys[i].Value)) { SelectBiome(BiomeOrder[i]); break; }
                if (Input.GetKeyDown(NjordWeatherService.PreviousBiomeKey.Value)) CycleBiome(-1);
                else if (Input.GetKeyDown(NjordWeatherService.NextBiomeKey.Value)) CycleBiome(1);
                int direction=0;
                if (Input.GetKeyDown(NjordWeatherService.PreviousPageKey.Value)) direction=-1;
                else if (Input.GetKeyDown(NjordWeatherService.NextPageKey.Value)) direction=1;
                if (direction!=0) {
                    // Upper page bound from the largest count per tab: 24 hourly entries give
                    // (24-1)/4 = 5, three days of three periods give 2, and five days give 3.
                    // DrawMini clamps again against the real count.
                    int lastPage=((tab==0?24:tab==1?9:15)-1)/4;
                    miniPage=Mathf.Clamp(miniPage+direction,0,lastPage);
                    // In Full mode the same keys also scroll one card row, clamped to content
                    // height minus the 448-unit viewport. E.g. five days give 34+5*157 = 819, so
                    // scrolling stops at 371.
                    if (!miniMode) {
                        float rowH=145f;
                        // Repeats the content heights used in DrawWindow; 870 is six rows of 145
                        // for 24 hourly cards.
                        float contentH=tab==0 ? 870f : daily==null ? 505f : 34+daily.Count*157;
                        scrollPosition.y=Mathf.Clamp(scrollPosition.y+direction*rowH,0f,Mathf.Max(0f,contentH-448f));
                    }
                }
            }
        }

        private void SelectBiome(Heightmap.Biome biome)
        {
            // Reselecting the shown biome is a no-op, so its scroll and page positions survive.
            if (biomeChosen && selectedBiome == biome) return;
            // Resetting both lastTab and lastUpdate defeats the Refresh cache, so the new biome's
            // data is fetched at once.
            selectedBiome = biome; biomeChosen = true; biomeDropdown = false; miniPage = 0; scrollPosition = Vector2.zero; lastTab = -1; lastUpdate = double.NegativeInfinity;
            Refresh();
        }

        private void CycleBiome(int direction)
        {
            // A selected biome missing from BiomeOrder, such as one picked from the dropdown,
            // restarts the cycle from index 0. Adding Length before the modulo wraps, so Ocean
            // plus one gives Meadows.
            int index = Array.IndexOf(BiomeOrder, selectedBiome); if (index < 0) index = 0;
            SelectBiome(BiomeOrder[(index + direction + BiomeOrder.Length) % BiomeOrder.Length]);
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
            // Textures made by Init are destroyed explicitly here along with the panel.
            foreach (var texture in new[] { background, tile, dark, selected })
                if (texture != null) Destroy(texture);
        }
        private static bool MapIsOpen()
        {
            var minimap = Minimap.instance;
            if (minimap == null) return false;
            // Prefers Minimap.IsOpen; any exception from the invoke counts as closed.
            if (IsOpenMethod != null)
            {
                try { return (bool)IsOpenMethod.Invoke(minimap, null); } catch { return false; }
            }
            // Fallback: the map counts as open when the large-map root object exists and is active
            // in the hierarchy.
            if (LargeRootField != null) return LargeRootField.GetValue(minimap) is GameObject root && root.activeInHierarchy;
            return false;
        }
        internal static bool BlocksMapMouse()
        {
            if (instance == null || !instance.visible) return false;
            Vector3 mouse=Input.mousePosition;
            // Converts to panel coordinates: Input.mousePosition counts y from the bottom, GUI
            // counts it from the top, and the GUI matrix scales by UiScale. E.g. with a 1080-pixel
            // screen and mouse y 1000, the point's y is (1080-1000)/0.9 ≈ 88.9.
            Vector2 point=new Vector2(mouse.x/UiScale,(Screen.height-mouse.y)/UiScale);
            // While dragging, the panel blocks the map even after the pointer leaves the window
            // rect.
            return instance.dragging || instance.windowRect.Contains(point);
        }
        /// <summary>
        /// Builds a fresh label style from the current skin. GUI.skin is usable only during OnGUI,
        /// so this is called from Init and the draw methods.
        /// </summary>
        private static GUIStyle Style(int size, Color color, bool bold = false, TextAnchor alignment = TextAnchor.MiddleLeft) => new GUIStyle(GUI.skin.label) { fontSize = size, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, normal = { textColor = color }, alignment = alignment, clipping = TextClipping.Clip };

        private void Init()
        {
            // background doubles as the initialised flag; all textures and styles are created
            // together on the first drawn frame.
            if (background != null) return;
            background = Solid(new Color(.075f,.130f,.150f,.98f));
            tile = Solid(new Color(.140f,.230f,.250f,1f));
            dark = Solid(new Color(.110f,.180f,.200f,1f));
            selected = Solid(new Color(.210f,.320f,.340f,1f));
            title = Style(18, new Color(1f,.88f,.72f), true);
            text = Style(12, Color.white);
            small = Style(10, new Color(.65f,.83f,.87f));
            center = Style(13, Color.white, true, TextAnchor.MiddleCenter);
            iconStyle = Style(26, Color.white, true, TextAnchor.MiddleCenter);
            buttonStyle = Style(16, Color.white, true, TextAnchor.MiddleCenter);
        }

        private void OnGUI()
        {
            if (!visible) { dragging = false; return; }
            Init();
            // Runs on every GUI event and relies on its cache to fetch at most once a minute per
            // tab and biome.
            Refresh();
            windowRect.height = miniMode ? MiniHeight : FullHeight;
            Matrix4x4 old = GUI.matrix;
            // Scaling is composed over the existing matrix and restored below, so only the panel
            // is drawn at 0.9 scale.
            GUI.matrix = Matrix4x4.Scale(new Vector3(UiScale, UiScale, 1f)) * old;
            bool oldEnabled = GUI.enabled;
            // Controls inside the window respond only while MapIsOpen returns true; otherwise they
            // are drawn disabled.
            GUI.enabled = MapIsOpen();
            Color oldColor=GUI.color;
            // Clearing the skin background hides the window frame, so DrawTint can paint the
            // backdrop at the chosen opacity.
            GUIStyle transparentWindow=new GUIStyle(GUI.skin.window);
            transparentWindow.normal.background=null;
            windowRect = GUI.Window(WindowId, windowRect, DrawWindow, GUIContent.none, transparentWindow);
            GUI.color=oldColor;
            GUI.enabled = oldEnabled;
            GUI.matrix = old;
            // Keeps the window on screen in unscaled units. E.g. a 1920-pixel-wide screen gives
            // 1920/0.9 ≈ 2133, so x is capped near 1263 for the 870-wide window.
            windowRect.x = Mathf.Clamp(windowRect.x, 0f, Mathf.Max(0f, Screen.width / UiScale - windowRect.width));
            windowRect.y = Mathf.Clamp(windowRect.y, 0f, Mathf.Max(0f, Screen.height / UiScale - windowRect.height));
        }

        private void Refresh()
        {
            if (EnvMan.instance == null || Player.m_localPlayer == null || ZNet.instance == null) { forecast = null; return; }
            Heightmap.Biome biome = biomeChosen ? selectedBiome : Player.m_localPlayer.GetCurrentBiome();
            // Reuses data only if tab and biome match and under 60 seconds have passed; the >=
            // test also rejects a lastUpdate in the future. After a reset to NegativeInfinity the
            // difference is infinite, so the fetch always runs.
            if ((forecast != null || daily != null) && tab == lastTab && biome == lastBiome && Time.realtimeSinceStartup >= lastUpdate && Time.realtimeSinceStartup - lastUpdate < 60.0)
                return;
            // After a fetch only one of forecast and daily is non-null, and the draw methods
            // choose between them by tab.
            if (tab == 0) { forecast = WeatherForecast.GetHourly(biome); daily = null; }
            else { daily = WeatherForecast.GetDaily(tab == 1 ? 3 : 5, biome); forecast = null; }
            lastUpdate = Time.realtimeSinceStartup; lastBiome = biome; lastTab = tab;
        }

        private void Label(Rect r, string value, GUIStyle style) => GUI.Label(r, value, style);

        private void DrawTint(Rect r, Texture2D texture)
        {
            Color old = GUI.color;
            // Only alpha changes, so opacity fades the texture without tinting it; the previous
            // colour is restored for later controls.
            GUI.color = new Color(1f,1f,1f,opacity);
            GUI.DrawTexture(r, texture);
            GUI.color = old;
        }

        private void DrawBiomeSelector()
        {
            if (!biomeChosen || EnvMan.instance == null) return;
            if (GUI.Button(new Rect(130,49,245,25), selectedBiome.ToString()+"  ▾")) biomeDropdown=!biomeDropdown;
            if (!biomeDropdown) return;
            // Rebuilt on each pass while the list is open; a biome appearing in several m_biomes
            // entries is added only once.
            biomeOptions.Clear();
            foreach (var entry in EnvMan.instance.m_biomes)
                if (!biomeOptions.Contains(entry.m_biome)) biomeOptions.Add(entry.m_biome);
        }

        private void DrawBiomeMenu()
        {
            if (!biomeDropdown) return;
            // Height fits at most 10 rows of 29 units plus padding; e.g. 9 options give 9*29+8 =
            // 269.
            Rect menu=new Rect(130,76,245,Mathf.Min(biomeOptions.Count,10)*29+8);
            DrawTint(menu, background);
            for (int i=0;i<biomeOptions.Count && i<10;i++) if (GUI.Button(new Rect(135,80+i*29,235,27), biomeOptions[i].ToString())) { SelectBiome(biomeOptions[i]); biomeDropdown=false; }
        }

        private void DrawWindow(int id)
        {
            DrawTint(new Rect(0,0,870,miniMode?MiniHeight:FullHeight), background);
            // Same effect as Modifier plus the toggle key in Update.
            if (GUI.Button(new Rect(625,16,96,30), miniMode ? "FULL" : "MINI")) { miniMode=!miniMode; miniPage=0; biomeDropdown=false; }
            DrawBiomeSelector();
            Label(new Rect(20,17,600,32), "NWS | NJORD WEATHER SERVICE", title);
            Label(new Rect(20,49,110,22), "FORECAST BIOME", small);
            // displayedCurrentBiome is updated only when the panel opens or CurrentBiomeKey is
            // pressed, not every frame.
            if (Player.m_localPlayer != null) Label(new Rect(393,49,230,25), " "+displayedCurrentBiome, small);
            Label(new Rect(680,84,165,16), "Opacity " + Mathf.RoundToInt(opacity * 100f) + "%", small);
            if (EnvMan.instance != null && ZNet.instance != null)
            {
                Label(new Rect(745,15,105,22), "Day " + (EnvMan.instance.GetDay() + 1), center);
                // A day has 1440 minutes: a day fraction of 0.5 gives minute 720, shown as 12:00.
                int minute = Mathf.FloorToInt(EnvMan.instance.GetDayFraction() * 1440f);
                Label(new Rect(745,39,105,26), string.Format("{0:00}:{1:00}", minute / 60, minute % 60), center);
            }
            string[] tabs={"24 Hours","3 Days","5 Days"};
            // Clicking the active tab changes nothing. A new tab resets scroll, page and lastTab
            // and refetches at once.
            for (int i=0;i<3;i++) { Rect r=new Rect(14+i*284,103,276,32); DrawTint(r, tab==i ? selected : dark); if (GUI.Button(r, tabs[i], buttonStyle) && tab!=i) { tab=i; lastTab=-1; scrollPosition=Vector2.zero; miniPage=0; Refresh(); } }
            if (miniMode) { DrawMini(); Label (new Rect(20,279,830,22)," ",small);} else
            {
                Rect outer=new Rect(14,146,842,448);
                // Hourly content is six rows of 145; daily views use a 34-unit header plus 157 per
                // day row, or 505 when no daily data is loaded.
                float contentH=tab==0?870:(daily==null?505:34+daily.Count*157);
                scrollPosition=GUI.BeginScrollView(outer,scrollPosition,new Rect(0,0,818,contentH));
                if (tab==0) DrawHourly(); else DrawDaily();
                GUI.EndScrollView();
                Label(new Rect(20,605,830,24),UiVersion+" ",small);
            }
            // Drawn after the cards so the menu appears above them.
            DrawBiomeMenu();
            Rect dragArea=new Rect(0,0,610,43);
            Event e=Event.current;
            // Begin dragging only when the pointer is over the dedicated title band.
            if (e.type==EventType.MouseDown && e.button==0 && dragArea.Contains(e.mousePosition)) dragging=true;
            // rawType still reports the release when another control has used the event, so
            // dragging does not stay on.
            if (e.rawType==EventType.MouseUp) dragging=false;
            // DragWindow moves the window only for drags that start in the title band.
            GUI.DragWindow(dragArea);
        }

        /// <summary>
        /// Counts only periods with a value, so days with missing periods shrink the Mini total.
        /// </summary>
        private int DailyCount()
        {
            if (daily==null) return 0;
            int count=0;
            foreach(var day in daily)
                for(int i=0;i<3;i++) if(day.Periods[i].HasValue) count++;
            return count;
        }

        private void DailyPosition(int index,out int day,out int part)
        {
            for(day=0;day<daily.Count;day++)
                for(part=0;part<3;part++)
                    if(daily[day].Periods[part].HasValue && index-- == 0) return;
            // An index past the last present period falls back to the first slot.
            day=0; part=0;
        }

        private void DrawMini()
        {
            int total=tab==0?(forecast?.Count??0):(daily==null?0:DailyCount());
            // Ceiling division by four with at least one page: 9 periods give 3 pages, and 0
            // entries still give one.
            int pages=Mathf.Max(1,(total+3)/4);
            // Re-clamps against the real count, because Update's bound assumes full data.
            miniPage=Mathf.Clamp(miniPage,0,pages-1);
            int start=miniPage*4;
            for(int slot=0;slot<4;slot++)
            {
                int index=start+slot;
                if(index>=total) break;
                Rect cardRect=new Rect(17+slot*211,146,201,126);
                if (tab==0)
                {
                    var entry=forecast[index]; DrawCard(cardRect, "Day " + entry.Day + " · " + entry.Time, entry);
                }
                else
                {
                    DailyPosition(index,out int day,out int part); string[] names={"Morning","Afternoon","Evening"};
                    var entry=daily[day].Periods[part];
                    if (entry.HasValue) DrawCard(cardRect, "Day " + daily[day].Day + " · " + names[part], entry.Value);
                }
            }
            // E.g. page index 1 of 9 entries reads "5–8 of 9 (2/3)".
            Label(new Rect(385,279,200,20),(miniPage*4+1)+"–"+Mathf.Min(total,(miniPage+1)*4)+" of "+total+"   ("+(miniPage+1)+"/"+pages+")",small);
        }

        private void DrawHourly()
        {
            if (forecast == null) return;
            for (int i=0;i<forecast.Count;i++)
            {
                // Four cards per row, with a 145-unit row pitch that matches the scroll step in
                // Update.
                int col=i%4, row=i/4;
                Rect r=new Rect(col*204,row*145,195,137);
                DrawCard(r, "Day " + forecast[i].Day + " · " + forecast[i].Time, forecast[i]);
            }
        }

        private void DrawDaily()
        {
            if (daily == null) return;
            string[] names={"Morning · 09:00","Afternoon · 15:00","Evening · 21:00"};
            for (int col=0;col<3;col++) Label(new Rect(65+col*250,0,245,24), names[col], Style(14,new Color(.72f,.86f,.88f),true,TextAnchor.MiddleCenter));
            for (int row=0;row<daily.Count;row++)
            {
                // Rows start below the 34-unit column header and advance 157 per day, the same
                // numbers used for content height.
                float y=34+row*157;
                Rect rowLabel=new Rect(0,y,58,145);
                Label(rowLabel,"Day "+daily[row].Day,Style(13,Color.white,true,TextAnchor.MiddleCenter));
                for(int col=0;col<3;col++)
                {
                    Rect r=new Rect(65+col*250,y,242,145);
                    var entry=daily[row].Periods[col];
                    // Missing periods leave their cell empty.
                    if (entry.HasValue) DrawCard(r,names[col],entry.Value);
                }
            }
        }

        private void DrawCard(Rect r, string heading, WeatherForecast.Entry f)
        {
            DrawTint(r, tile);
            float x=r.x+8, width=r.width-16;
            Label(new Rect(x,r.y+6,width,21), heading, Style(13, new Color(.68f,.87f,.9f), true, TextAnchor.MiddleCenter));
            Label(new Rect(x,r.y+29,width,35), WeatherIcon(f.Weather), iconStyle);
            Label(new Rect(x,r.y+67,width,23), f.Weather, Style(14, Color.white, false, TextAnchor.MiddleCenter));
            // Any strength other than Strong or Moderate, including null, gets the green colour.
            Color c = f.Strength == "Strong" ? new Color(1f,.49f,.40f) : f.Strength == "Moderate" ? new Color(1f,.77f,.34f) : new Color(.47f,.85f,.66f);
            Label(new Rect(x,r.y+101,width,25), Arrow(f.Direction) + "  " + f.Strength, Style(16, c, true, TextAnchor.MiddleCenter));
        }

        private static string WeatherIcon(string name)
        {
            // Checks run in order, so a name mentioning both thunder and rain gets the lightning
            // glyph; null or unmatched names fall back to the sun glyph.
            string value=(name ?? "").ToLowerInvariant();
            if (value.Contains("thunder") || value.Contains("storm")) return "⚡";
            if (value.Contains("snow") || value.Contains("blizzard")) return "❄";
            if (value.Contains("rain")) return "☂";
            if (value.Contains("fog") || value.Contains("mist")) return "≋";
            if (value.Contains("cloud")) return "☁";
            return "☼";
        }

        private static string Arrow(string direction)
        {
            // Eight compass points map to arrows; anything else, including null, gives a dot.
            switch (direction)
            {
                case "N": return "↑"; case "NE": return "↗"; case "E": return "→"; case "SE": return "↘";
                case "S": return "↓"; case "SW": return "↙"; case "W": return "←"; case "NW": return "↖"; default: return "·";
            }
        }

    }

    /// <summary>
    /// Prefix on Minimap.Update; under Harmony, returning false skips the original method for that
    /// frame.
    /// </summary>
    [HarmonyPatch(typeof(Minimap), "Update")]
    internal static class NwsMapInputPatch
    {
        private static bool Prefix()
        {
            // Block only clicks over the NWS panel.
            if (NwsMapPanel.BlocksMapMouse())
            {
                // Only a held left or right button cancels the map update; other input over the
                // panel still lets the map update run.
                if (Input.GetMouseButton(0) || Input.GetMouseButton(1)) return false;
            }
            return true;
        }
    }

}
