// Replacement for KingModUtilities (NS_KingModUtilities), the plug-in's hard dependency, written from what WelsaTec
// calls: its plug-in class, the custom item manager, bonus stat bundles, Ki, transformations, assets and sounds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using NS_KingModUtilities.CameraEffects;
using RoR2;
using UnityEngine;

namespace NS_KingModUtilities
{
    [BepInPlugin("com.Talnetix.KingModUtilities", "KingModUtilities", "1.0.0")]
    public class MainPlugin : BaseUnityPlugin
    {
        public static readonly bool FASTER_TRAINING = false;
        public static CustomItemManager s_customItemManager = new CustomItemManager();
        public static Action s_updateAction;
        public static Action s_delegate_OnStageStarted;
        public static Action s_delegate_ResetStaticCharacterValues;
        public static float s_overrideMusicTimeLeft;

        private void Awake()
        {
            Stage.onStageStartGlobal += stage => s_delegate_OnStageStarted?.Invoke();
            Run.onRunStartGlobal += run => s_delegate_ResetStaticCharacterValues?.Invoke();
            On.RoR2.EquipmentSlot.PerformEquipmentAction += s_customItemManager.PerformEquipmentAction_Hook;
        }

        private void Update()
        {
            s_customItemManager.UpdateItems();
            s_overrideMusicTimeLeft = Math.Max(0f, s_overrideMusicTimeLeft - Time.deltaTime);
            s_updateAction?.Invoke();
        }

        public static void DebugLog(string message) => Console.WriteLine("[KingModUtilities] " + message);

        public static string ColorText(string text, string hexColor) => "<color=" + hexColor + ">" + text + "</color>";

        public static bool IsInStage(string stageName) => Stage.instance && Stage.instance.name == stageName;

        public static void PlaySoundEvent(GameObject gameObject, string soundEvent, float volume = 100f) => AkSoundEngine.PostEvent(soundEvent, gameObject);

        // The game's music gives way for the given seconds.
        public static void SetOverrideMusic(bool overrideMusic, float duration) => s_overrideMusicTimeLeft = overrideMusic ? duration : 0f;

        public static void CreateCameraShake(Vector3 position, float rampTime, float frequency, float amplitude, float duration, float radius, bool persist)
        {
            GameObject shakeObject = new GameObject("CameraShake");
            shakeObject.transform.position = position;
            CameraShake shake = shakeObject.AddComponent<CameraShake>();
            shake.rampTime = rampTime;
            shake.frequency = frequency;
            shake.amplitude = amplitude;
            shake.duration = duration;
            shake.radius = radius;
            shake.persist = persist;
        }

        public static string GetAssemblyNameFromNamespace(string nameSpace)
        {
            return AppDomain.CurrentDomain.GetAssemblies().First(assembly => LoadableTypes(assembly).Any(type => type.Namespace == nameSpace)).GetName().Name;
        }

        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }
    }

    public class RegisteredEquipment
    {
        public EquipmentDef equipmentDef;
        public Func<EquipmentSlot, bool> function;
    }

    public class RegisteredItem
    {
        public ItemDef itemDef;
        public Action<CharacterBody, int> action;
    }

    public class CustomItemManager
    {
        private readonly DynamicArray<RegisteredEquipment> m_registeredEquipment = new DynamicArray<RegisteredEquipment>();
        private readonly DynamicArray<RegisteredItem> m_registeredItems = new DynamicArray<RegisteredItem>();

        public void RegisterCustomEquipment(EquipmentDef equipmentDef, Func<EquipmentSlot, bool> function)
        {
            EquipmentCatalog.Register(equipmentDef);
            m_registeredEquipment.AddElementUnique(new RegisteredEquipment { equipmentDef = equipmentDef, function = function });
        }

        public void RegisterCustomItem(ItemDef itemDef, Action<CharacterBody, int> action)
        {
            ItemCatalog.Register(itemDef);
            m_registeredItems.AddElementUnique(new RegisteredItem { itemDef = itemDef, action = action });
        }

        public DynamicArray<RegisteredItem> AccessRegisteredItems() => m_registeredItems;

        // A slot that performs a registered equipment calls its function and gives back its result.
        internal bool PerformEquipmentAction_Hook(On.RoR2.EquipmentSlot.orig_PerformEquipmentAction orig, EquipmentSlot self, EquipmentDef equipmentDef)
        {
            RegisteredEquipment equipment = m_registeredEquipment.AccessElement(m_registeredEquipment.FindFirstElementIndex(x => x.equipmentDef == equipmentDef));
            return equipment != null ? equipment.function(self) : orig(self, equipmentDef);
        }

        // Every frame, each body with an inventory has each registered item's action called with its count of it.
        internal void UpdateItems()
        {
            foreach (CharacterBody body in UnityEngine.Object.FindObjectsOfType<CharacterBody>())
            {
                for (int i = 0; body.inventory != null && i < m_registeredItems.GetCount(); i++)
                {
                    RegisteredItem item = m_registeredItems.AccessElement(i);
                    item.action(body, body.inventory.GetItemCount(item.itemDef));
                }
            }
        }
    }

    public class DynamicArray<T>
    {
        private readonly List<T> m_elements = new List<T>();

        public int GetCount() => m_elements.Count;

        public T AccessElement(int index) => m_elements.ElementAtOrDefault(index);

        public void AddElementUnique(T element)
        {
            if (!m_elements.Contains(element))
            {
                m_elements.Add(element);
            }
        }

        public void RemoveElement(int index) => m_elements.RemoveAt(index);

        public int FindFirstElementIndex(Predicate<T> match) => m_elements.FindIndex(match);
    }

    public class Timer
    {
        private readonly float m_duration;
        private float m_elapsed;
        private bool m_running;

        public Timer(float duration)
        {
            m_duration = duration;
        }

        public bool IsRunning() => m_running;

        public void Restart()
        {
            m_elapsed = 0f;
            m_running = true;
        }

        public void Update(float deltaTime) => m_elapsed += m_running ? deltaTime : 0f;

        public bool HasElapsed() => m_elapsed >= m_duration;
    }

    public static class KingUtil
    {
        public static float MultToPercent(float mult) => mult * 100f;

        public static float PercentToMult(float percent) => percent / 100f;
    }

    public struct BonusStat
    {
        public string StatName;
        public float FlatValue;
        public float MultValue;

        public BonusStat(string statName, float flatValue, float multValue)
        {
            StatName = statName;
            FlatValue = flatValue;
            MultValue = multValue;
        }
    }

    public class BonusStatBundle
    {
        public readonly string name;
        public readonly GameObject aura;
        public readonly float duration;
        internal float m_timeLeft;
        private readonly List<BonusStat> m_bonusStats = new List<BonusStat>();

        public BonusStatBundle(string name, GameObject aura = null, float duration = 0f)
        {
            this.name = name;
            this.aura = aura;
            this.duration = m_timeLeft = duration;
        }

        public void AddBonusStat(ref BonusStat bonusStat) => m_bonusStats.Add(bonusStat);

        public List<BonusStat> GetAllBonusStats() => m_bonusStats;
    }

    // The body's bonus stat bundles; one of a name at a time, and a bundle with a duration goes when it runs out.
    public class BonusStatHandler : MonoBehaviour
    {
        private readonly List<BonusStatBundle> m_bundles = new List<BonusStatBundle>();

        public BonusStatBundle GetBonusStatBundle(string name) => m_bundles.Find(bundle => bundle.name == name);

        public bool HasBonusStatBundle(string name) => GetBonusStatBundle(name) != null;

        public void AddBonusStatBundle(BonusStatBundle bundle)
        {
            string name = bundle.name;
            RemoveBonusStatBundle(ref name);
            m_bundles.Add(bundle);
        }

        public void RemoveBonusStatBundle(ref string name)
        {
            string bundleName = name;
            m_bundles.RemoveAll(bundle => bundle.name == bundleName);
        }

        private void FixedUpdate() => m_bundles.RemoveAll(bundle => bundle.duration > 0f && (bundle.m_timeLeft -= Time.deltaTime) <= 0f);
    }

    // The body's link to the server. The replacement keeps the body's Ki here.
    public class NetworkHandler : MonoBehaviour
    {
        public float ki, maxKi = 100f;

        public void CmdRefillKi(float percent) => ki = Math.Min(maxKi, ki + maxKi * KingUtil.PercentToMult(percent));

        public void CmdCallFunction(string assemblyName, string className, string methodName, GameObject gameObject)
        {
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == assemblyName);
            Type type = MainPlugin.LoadableTypes(assembly).First(t => t.Name == className);
            type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, new object[] { gameObject });
        }
    }

    public class TransformationState
    {
        public readonly string name;

        protected TransformationState(string name)
        {
            this.name = name;
        }
    }

    public class KaiokenTransformationState : TransformationState
    {
        private readonly float m_damagePercentBonus, m_attackSpeedPercentBonus, m_moveSpeedPercentBonus;

        public KaiokenTransformationState(string name, float damagePercentBonus, float attackSpeedPercentBonus, float moveSpeedPercentBonus) : base(name)
        {
            m_damagePercentBonus = damagePercentBonus;
            m_attackSpeedPercentBonus = attackSpeedPercentBonus;
            m_moveSpeedPercentBonus = moveSpeedPercentBonus;
        }

        public float GetDamagePercentBonus() => m_damagePercentBonus;

        public float GetAttackSpeedPercentBonus() => m_attackSpeedPercentBonus;

        public float GetMoveSpeedPercentBonus() => m_moveSpeedPercentBonus;

        public BonusStatBundle GenerateBonusStateBundle()
        {
            BonusStatBundle bundle = new BonusStatBundle(name);
            BonusStat[] bonusStats =
            {
                new BonusStat("damage", 0f, m_damagePercentBonus),
                new BonusStat("attackSpeed", 0f, m_attackSpeedPercentBonus),
                new BonusStat("moveSpeed", 0f, m_moveSpeedPercentBonus)
            };
            for (int i = 0; i < bonusStats.Length; i++)
            {
                bundle.AddBonusStat(ref bonusStats[i]);
            }
            return bundle;
        }
    }

    // The transformations that the loaded mods have loaded.
    public static class TransformationBank
    {
        private static readonly List<TransformationState> s_loadedTransformations = new List<TransformationState>();

        public static void LoadTransformation(TransformationState transformation) => s_loadedTransformations.Add(transformation);

        public static TransformationState FindLoadedTransformation(string name) => s_loadedTransformations.Find(t => t.name == name);
    }

    // The body's Form Mastery; every exp gain runs through s_onTransformationExpGain_Delegate.
    public class TransformationHandler : MonoBehaviour
    {
        public delegate void OnTransformationExpGain(Inventory inventory, ref float expGainMult);

        public static OnTransformationExpGain s_onTransformationExpGain_Delegate;
        public float formMasteryExp;

        public void GainFormMasteryExp(float exp)
        {
            float expGainMult = 1f;
            s_onTransformationExpGain_Delegate?.Invoke(GetComponent<CharacterBody>().inventory, ref expGainMult);
            formMasteryExp += exp * expGainMult;
        }
    }

    public static class AssetLoader
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadAssetBundle(string resourceName, ref AssetBundle assetBundle)
        {
            assetBundle = AssetBundle.LoadFromStream(Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadSoundBank(string resourceName)
        {
            using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
            using (MemoryStream bank = new MemoryStream())
            {
                stream.CopyTo(bank);
                AkSoundEngine.LoadBank(bank.ToArray());
            }
        }

        public static void LoadAsset<T>(ref T asset, string assetName, AssetBundle assetBundle) where T : UnityEngine.Object
        {
            asset = assetBundle.LoadAsset<T>(assetName);
        }
    }

    public static class BaseSounds
    {
        public const string aura_kaioken_start = "aura_kaioken_start";
    }
}

namespace NS_KingModUtilities.CameraEffects
{
    // A camera shake around a point; it ends by itself once its duration has passed.
    public class CameraShake : MonoBehaviour
    {
        public float rampTime, frequency, amplitude, duration, radius;
        public bool persist;
        private float m_age;

        private void Update()
        {
            if ((m_age += Time.deltaTime) >= duration)
            {
                Destroy(gameObject);
            }
        }
    }
}
