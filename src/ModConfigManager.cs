/*
 * Runs as a BepInEx plugin that sets up two settings, language and debug logging, and gathers the
 * config files of every loaded plugin, keyed by display name. Harmony prefixes on Unity raycasters
 * and legacy Input queries read IsUIShown, so while the config UI is visible, pointer hits outside
 * it and game button queries are suppressed. A scene-load handler resets or sets a transition flag
 * kept by MenuControllerPatches. Localization helpers choose between a Chinese and an English
 * string from the Language setting, then the game's current translator, then the system language.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

namespace ModConfigManager
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class ModConfigManager : BaseUnityPlugin
    {
        public const string PluginGuid = "com.brivevio.yapyap.modconfigmanager";
        public const string PluginName = "MOD通用配置框架";
        public const string PluginVersion = "1.0.6";
        public const string CreatorInfo = "制作：哔哩哔哩-示例作者";
        internal static ModConfigManager Instance;
        private Harmony _harmony;

        // Config for Language: Auto, Chinese, English
        public static ConfigEntry<string> ConfigLanguage;
        // Config for Debug Mode
        public static ConfigEntry<bool> ConfigDebugMode;

        public static bool IsUIShown => ModConfigUI.Instance != null && ModConfigUI.Instance.IsVisible;

        private void Awake()
        {
            // Instance is set first because LogDebug dereferences it once debug mode is on.
            Instance = this;
            _harmony = new Harmony(PluginGuid);

            // Bind config
            ConfigLanguage = Config.Bind("General", "Language", "Auto", "UI语言 (Auto/Chinese/English)");
            ConfigDebugMode = Config.Bind("General", "DebugMode", false, "是否开启调试模式 (Debug Mode)");

            // Register global patches
            _harmony.PatchAll();
            // Several [HarmonyPatch] names on one method merge into the last one, so the other
            // Input methods get the same prefixes here, each called straight from its method.
            foreach (var name in new[] { "GetMouseButton", "GetMouseButtonDown" })
                _harmony.Patch(AccessTools.Method(typeof(Input), name), new HarmonyMethod(typeof(InputBlockingPatch), nameof(InputBlockingPatch.Prefix_GetMouseButton)));
            _harmony.Patch(AccessTools.Method(typeof(Input), "GetButton"), new HarmonyMethod(typeof(InputBlockingPatch), nameof(InputBlockingPatch.Prefix_GetButton)));

            // Listen to scene changes to update the menu transition state.
            SceneManager.sceneLoaded += OnSceneLoaded;

            Logger.LogInfo($"{PluginName} v{PluginVersion} loaded!");
        }

        /// <summary>
        /// The load mode is ignored, so an additively loaded scene also changes the flag. A menu
        /// scene clears it and any other scene name sets it.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name == "MainMenu" || scene.name == "Menu")
            {
                // 回到主菜单了，允许再次触发转场
                MenuControllerPatches.SetTransitionState(false);
            }
            else
            {
                // 进入了任何其他场景，标记转场已执行完毕
                MenuControllerPatches.SetTransitionState(true);
            }
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        public static void LogDebug(string cn, string en)
        {
            // The null check lets this be called before Awake has bound the setting, in which case
            // nothing is logged.
            if (ConfigDebugMode != null && ConfigDebugMode.Value)
            {
                Instance.Logger.LogInfo("[DEBUG] " + cn + " | " + en);
            }
        }

        // --- Language Helper ---
        public static string GetLocalizedText(string cn, string en)
        {
            // This needs Awake to have bound ConfigLanguage. Any value other than "Auto" or
            // "Chinese", including a typo, falls through to English.
            string pref = ConfigLanguage.Value;
            if (pref == "Auto")
            {
                return IsChinese() ? cn : en;
            }
            return pref == "Chinese" ? cn : en;
        }

        public static bool IsChinese()
        {
            // Try to get language from game's LocalisationManager via Service
            try
            {
                YAPYAP.LocalisationManager localisationManager;
                // Any exception from the game's service lookup is swallowed, and the code falls
                // back to the OS language below.
                if (YAPYAP.Service.Get<YAPYAP.LocalisationManager>(out localisationManager) && localisationManager.CurrentTranslator != null)
                {
                    var lang = localisationManager.CurrentTranslator.Language;
                    return lang == SystemLanguage.ChineseSimplified ||
                           lang == SystemLanguage.ChineseTraditional ||
                           lang == SystemLanguage.Chinese;
                }
            }
            catch { }

            // Fallback to system language
            var sysLang = Application.systemLanguage;
            return sysLang == SystemLanguage.ChineseSimplified ||
                   sysLang == SystemLanguage.ChineseTraditional ||
                   sysLang == SystemLanguage.Chinese;
        }

        /// <summary>
        /// Keys are display names, so two plugins sharing a name collapse into one entry. In the
        /// Chainloader loop the later one wins, while the fallback never overwrites an existing
        /// key.
        /// </summary>
        public static Dictionary<string, ConfigFile> GetAllModConfigs()
        {
            Dictionary<string, ConfigFile> result = new Dictionary<string, ConfigFile>();
            var plugins = Chainloader.PluginInfos;
            LogDebug($"发现插件数量: {plugins.Count}", $"Found {plugins.Count} plugins via Chainloader.");

            foreach (var kvp in plugins)
            {
                try
                {
                    var metadata = kvp.Value.Metadata;
                    var plugin = kvp.Value.Instance;
                    // Plugins without a live instance or without a ConfigFile are skipped, so
                    // result.Count can be lower than plugins.Count.
                    if (plugin != null)
                    {
                        // 优先使用插件名称作为显示名，缺失时使用 GUID
                        string nameToUse = !string.IsNullOrEmpty(metadata.Name) ? metadata.Name : metadata.GUID;
                        
                        if (plugin.Config != null)
                        {
                            result[nameToUse] = plugin.Config;
                        }
                    }
                }
                catch (Exception e)
                {
                    LogDebug($"解析插件失败: {kvp.Key} - {e.Message}", $"Failed to parse plugin {kvp.Key}: {e.Message}");
                }
            }

            // 备用：如果 Chainloader 扫描丢失了某些动态加载的 MOD，通过 Unity 内存搜索补全
            try 
            {
                var allPlugins = Resources.FindObjectsOfTypeAll<BaseUnityPlugin>();
                // The fallback runs only when Unity holds more plugin objects than there are
                // entries. For example, 5 plugin objects where one has no config gives 4 entries,
                // so the scan runs even though nothing is missing, and it adds nothing new.
                if (allPlugins.Length > result.Count)
                {
                    LogDebug($"发现额外插件: {allPlugins.Length}", $"Found extra plugins via FindObjectsOfTypeAll: {allPlugins.Length}");
                    foreach (var plugin in allPlugins)
                    {
                        if (plugin == null || plugin.Config == null) continue;
                        var metadata = plugin.GetType().GetCustomAttribute<BepInPlugin>();
                        // Without a BepInPlugin name, the runtime type name is used, which can
                        // differ from the GUID-based key used above.
                        string nameToUse = metadata != null && !string.IsNullOrEmpty(metadata.Name) ? metadata.Name : plugin.GetType().Name;
                        if (!result.ContainsKey(nameToUse))
                        {
                            result[nameToUse] = plugin.Config;
                            LogDebug($"补全 MOD: {nameToUse}", $"Added missing MOD: {nameToUse}");
                        }
                    }
                }
            }
            catch (Exception e) 
            {
                LogDebug($"暴力搜索插件失败: {e.Message}", $"Search for plugins failed: {e.Message}");
            }

            LogDebug($"最终扫描结果: {result.Count} 个有效 MOD", $"Final result: {result.Count} valid MODs found.");
            return result;
        }

        // --- DIRECTLY ATTACHED PATCHES ---

        [HarmonyPatch(typeof(GraphicRaycaster), "Raycast", new Type[] { typeof(PointerEventData), typeof(List<RaycastResult>) })]
        public static class GraphicRaycasterBlockingPatch
        {
            [HarmonyPrefix]
            public static bool Prefix(GraphicRaycaster __instance)
            {
                // Returning false skips the original Raycast, so that raycaster adds no hits.
                // Raycasters under the config UI root and the one named ModConfigCornerCanvas keep
                // working. All others are silenced while the UI is shown.
                if (IsUIShown)
                {
                    var uiRoot = ModConfigUI.Instance?.UIRoot;
                    // If the UI reports visible but has no root yet, nothing is blocked.
                    if (uiRoot == null) return true;

                    // ONLY allow raycasting specifically on our Config UI.
                    if (!__instance.transform.IsChildOf(uiRoot.transform))
                    {
                        if (__instance.gameObject.name == "ModConfigCornerCanvas")
                            return true;

                        return false;
                    }
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(PhysicsRaycaster), "Raycast", new Type[] { typeof(PointerEventData), typeof(List<RaycastResult>) })]
        public static class PhysicsRaycasterBlockingPatch
        {
            [HarmonyPrefix]
            public static bool Prefix()
            {
                // All 3D pointer hits are dropped while the UI is visible, so world objects cannot
                // be clicked through it.
                if (IsUIShown) return false;
                return true;
            }
        }

        [HarmonyPatch(typeof(Input))]
        public static class InputBlockingPatch
        {
            [HarmonyPrefix]
            [HarmonyPatch("GetMouseButton")]
            [HarmonyPatch("GetMouseButtonDown")]
            [HarmonyPatch("GetMouseButtonUp")]
            public static bool Prefix_GetMouseButton(ref bool __result)
            {
                if (IsUIShown)
                {
                    var stackTrace = new System.Diagnostics.StackTrace();
                    // Frame 0 is this prefix and frame 1 the patched Input method, so frames 2 to
                    // 4 are the nearest three callers. If one of them lives in a UI, EventSystems
                    // or InputSystem namespace, the real value is returned so the config UI still
                    // gets clicks.
                    for (int i = 2; i < 5; i++)
                    {
                        // GetFrame returns null past the top of the stack, and the
                        // null-conditional chain turns that into a null namespace, which counts as
                        // no match.
                        var ns = stackTrace.GetFrame(i)?.GetMethod()?.DeclaringType?.Namespace;
                        if (ns != null && (ns.StartsWith("UnityEngine.UI") || ns.StartsWith("UnityEngine.EventSystems") || ns.StartsWith("UnityEngine.InputSystem")))
                        {
                            return true;
                        }
                    }
                    __result = false;
                    return false;
                }
                return true;
            }

            [HarmonyPrefix]
            [HarmonyPatch("GetButton")]
            [HarmonyPatch("GetButtonDown")]
            public static bool Prefix_GetButton(ref bool __result)
            {
                if (IsUIShown)
                {
                    __result = false;
                    return false;
                }
                return true;
            }
        }
    }
}
