// Stand-in for Risk of Rain 2's own code (RoR2, RoR2.UI, RoR2.Projectile, RoR2.Orbs, RoR2.ContentManagement) and the
// Wwise sound engine it ships, not the game: plain bodies, items, equipment, catalogs, runs and stages, and the
// methods the plug-in hooks, each run through its On.* hook around a plain original.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using On;
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex
    {
        None = -1
    }

    public enum EquipmentIndex
    {
        None = -1
    }

    public enum TeamIndex
    {
        None = -1,
        Neutral,
        Player,
        Monster
    }

    public struct ProcChainMask
    {
    }

    public static class ColorCatalog
    {
        public enum ColorIndex
        {
            None,
            Equipment
        }
    }

    public class ItemTierDef : ScriptableObject
    {
    }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        private ItemTierDef _itemTierDef = null;
        public ItemTierDef itemTierDef => _itemTierDef;
    }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public bool appearsInSinglePlayer, appearsInMultiPlayer, isBoss, isLunar, canDrop, enigmaCompatible;
        public ColorCatalog.ColorIndex colorIndex;
        public float cooldown;
    }

    public static class ItemCatalog
    {
        private static readonly List<ItemDef> s_itemDefs = new List<ItemDef>();

        public static ItemDef GetItemDef(ItemIndex itemIndex) => s_itemDefs.ElementAtOrDefault((int)itemIndex);

        public static ItemIndex FindItemIndex(string itemName) => (ItemIndex)s_itemDefs.FindIndex(itemDef => itemDef.name == itemName);

        /// <summary>
        /// The game fills its catalogs from content packs as it loads. In this stub a def is added
        /// on the spot and gets the next index, so the first one registered is 0.
        /// </summary>
        public static ItemDef Register(ItemDef itemDef)
        {
            itemDef.itemIndex = (ItemIndex)s_itemDefs.Count;
            s_itemDefs.Add(itemDef);
            return itemDef;
        }
    }

    public static class EquipmentCatalog
    {
        private static readonly List<EquipmentDef> s_equipmentDefs = new List<EquipmentDef>();

        public static EquipmentDef GetEquipmentDef(EquipmentIndex equipmentIndex) => s_equipmentDefs.ElementAtOrDefault((int)equipmentIndex);

        public static EquipmentIndex FindEquipmentIndex(string equipmentName) => (EquipmentIndex)s_equipmentDefs.FindIndex(equipmentDef => equipmentDef.name == equipmentName);

        public static void Register(EquipmentDef equipmentDef)
        {
            equipmentDef.equipmentIndex = (EquipmentIndex)s_equipmentDefs.Count;
            s_equipmentDefs.Add(equipmentDef);
        }
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static readonly ItemDef InvadingDoppelganger = ItemCatalog.Register(new ItemDef { name = "InvadingDoppelganger" });
        }
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => UnityEngine.Object.Placeholder(typeof(T), path) as T;
    }

    public class EffectData
    {
        public Vector3 origin;
        public GameObject rootObject;

        public void SetNetworkedObjectReference(GameObject networkedObject) => rootObject = networkedObject;
    }

    public static class EffectManager
    {
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // The game's EffectManager builds the effect from the effect data and, with transmit,
            // sends it to clients. This stub only instantiates the prefab at the origin and
            // ignores the rest.
            UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, Quaternion.identity);
        }
    }

    // Set by whoever starts the run.
    public static class RoR2Application
    {
        public static bool isInSinglePlayer;
    }

    public static class FriendlyFireManager
    {
        public enum FriendlyFireMode
        {
            Off,
            FriendlyFire,
            FreeForAll
        }

        public static FriendlyFireMode friendlyFireMode;
    }

    public struct LayerIndex
    {
        public int intVal;
        public int mask => 1 << intVal;
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 1 };
        public static readonly LayerIndex postProcess = new LayerIndex { intVal = 2 };
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public static event Action<Run> onRunStartGlobal;
        private float m_runStopwatch;

        private void Awake()
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            onRunStartGlobal?.Invoke(this);
        }

        private void FixedUpdate()
        {
            if (ShouldUpdateRunStopwatch())
            {
                m_runStopwatch += Time.deltaTime;
            }
        }

        public float GetRunStopwatch() => m_runStopwatch;

        // The clock runs while a stage is on.
        public bool ShouldUpdateRunStopwatch() => Detour.Run(On.RoR2.Run.ShouldUpdateRunStopwatch, s => (bool)Stage.instance, this);
    }

    // The stand-in names the stage object after its scene.
    public class Stage : MonoBehaviour
    {
        public static Stage instance;
        public static event Action<Stage> onStageStartGlobal;

        private void Awake()
        {
            instance = this;
            onStageStartGlobal?.Invoke(this);
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemIndex, int> m_itemStacks = new Dictionary<ItemIndex, int>();

        public int GetItemCount(ItemDef itemDef) => GetItemCountEffective(itemDef.itemIndex);

        public int GetItemCountEffective(ItemIndex itemIndex) => m_itemStacks.TryGetValue(itemIndex, out int count) ? count : 0;

        public void GiveItem(ItemIndex itemIndex, int count = 1) => m_itemStacks[itemIndex] = GetItemCountEffective(itemIndex) + count;
    }

    public class CharacterBody : MonoBehaviour
    {
        public bool hasAuthority = true;
        internal float m_outOfCombatStopwatch = 5f;

        public bool outOfCombat => m_outOfCombatStopwatch >= 5f;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public Inventory inventory => GetComponent<Inventory>();
        public EquipmentSlot equipmentSlot => GetComponent<EquipmentSlot>();

        private void FixedUpdate() => m_outOfCombatStopwatch += Time.deltaTime;
    }

    public class DamageInfo
    {
        public float damage;
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health = 100f, fullHealth = 100f;

        public bool alive => health > 0f;
        public CharacterBody body => GetComponent<CharacterBody>();

        public float HealFraction(float fraction, ProcChainMask procChainMask)
        {
            float before = health;
            // The game heals through Heal, which applies healing bonuses from items. This stub
            // adds the fraction of full health directly, capped at full: at 30 of 100, a fraction
            // of 0.5 gives 80 and returns 50.
            health = Math.Min(fullHealth, health + fraction * fullHealth);
            return health - before;
        }

        // Taking damage puts the body in combat; at no health it enters its death state.
        public void TakeDamage(DamageInfo damageInfo)
        {
            bool wasAlive = alive;
            // The game's TakeDamage also weighs armor, shields, barrier and more before touching
            // health. This stub takes the whole damage off health, which may fall below zero.
            health -= damageInfo.damage;
            body.m_outOfCombatStopwatch = 0f;
            if (wasAlive && !alive)
            {
                GetComponent<EntityStateMachine>()?.SetState(new GenericCharacterDeath());
            }
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public TeamIndex teamIndex => healthComponent.GetComponent<TeamComponent>().teamIndex;
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public Type mainStateType = typeof(GenericCharacterMain);
        public EntityState state { get; private set; }
        public CommonComponentCache commonComponents => new CommonComponentCache { characterBody = GetComponent<CharacterBody>(), rigidbodyMotor = GetComponent<RigidbodyMotor>() };

        private void Awake() => SetNextStateToMain();

        public void SetState(EntityState newState)
        {
            state?.OnExit();
            state = newState;
            newState.outer = this;
            newState.OnEnter();
        }

        public void SetNextStateToMain() => SetState((EntityState)Activator.CreateInstance(mainStateType));

        private void FixedUpdate() => state.FixedUpdate();

        private void Update() => state.Update();

        public struct CommonComponentCache
        {
            public CharacterBody characterBody;
            public RigidbodyMotor rigidbodyMotor;
        }
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public CharacterBody characterBody => GetComponent<CharacterBody>();

        /// <summary>
        /// The game's ExecuteIfReady first checks for a stock and a finished cooldown, then uses up
        /// a stock. This stub calls the action at once every time, so the slot itself never holds
        /// back a repeat use.
        /// </summary>
        public bool ExecuteIfReady() => PerformEquipmentAction(EquipmentCatalog.GetEquipmentDef(equipmentIndex));

        // The game has no action of its own for an equipment it does not know.
        private bool PerformEquipmentAction(EquipmentDef equipmentDef) => Detour.Run(On.RoR2.EquipmentSlot.PerformEquipmentAction, (s, def) => false, this, equipmentDef);
    }

    public class RigidbodyMotor : MonoBehaviour
    {
        public Vector3 moveVector;
        public Rigidbody rigid => GetComponent<Rigidbody>();

        private void FixedUpdate() => Detour.Run(On.RoR2.RigidbodyMotor.FixedUpdate, s => s.rigid.velocity = s.moveVector, this);
    }

    public class AntiGravityForce : MonoBehaviour
    {
        public float antiGravityCoefficient;
    }

    public class CombatDirector : MonoBehaviour
    {
        public float monsterCredit;

        private void FixedUpdate() => Simulate(Time.deltaTime);

        public void Simulate(float deltaTime) => Detour.Run(On.RoR2.CombatDirector.Simulate, (s, dt) => s.monsterCredit += dt, this, deltaTime);
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        /// <summary>
        /// These bodies are empty in this stub, so freeze, stun and pain happen only if a hook
        /// acts. The game puts the body into its frozen, stunned or hurt state here.
        /// </summary>
        public void SetFrozen(float duration) => Detour.Run(On.RoR2.SetStateOnHurt.SetFrozen, (s, d) => { }, this, duration);

        public void SetStun(float duration) => Detour.Run(On.RoR2.SetStateOnHurt.SetStun, (s, d) => { }, this, duration);

        public void SetPain() => Detour.Run(On.RoR2.SetStateOnHurt.SetPain, s => { }, this);
    }

    public class DelayBlast : MonoBehaviour
    {
        private void FixedUpdate() => Detour.Run(On.RoR2.DelayBlast.FixedUpdate, s => { }, this);
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration, age;

        private void FixedUpdate() => Detour.Run(On.RoR2.DestroyOnTimer.FixedUpdate, s =>
        {
            if ((s.age += Time.deltaTime) >= s.duration)
            {
                Destroy(s.gameObject);
            }
        }, this);
    }

    public class WormBodyPositionsDriver : MonoBehaviour
    {
        public Vector3 chaserVelocity;

        private void FixedUpdate() => FixedUpdateServer();

        private void FixedUpdateServer() => Detour.Run(On.RoR2.WormBodyPositionsDriver.FixedUpdateServer, s => { }, this);
    }

    public class WormBodyPositions2 : MonoBehaviour
    {
        public void OnDeathStart() => Detour.Run(On.RoR2.WormBodyPositions2.OnDeathStart, s => { }, this);
    }

    public class CameraRigController : MonoBehaviour
    {
        public Camera sceneCam;
        public static IReadOnlyList<CameraRigController> readOnlyInstancesList => FindObjectsOfType<CameraRigController>();
    }
}

namespace RoR2.Projectile
{
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;

        private void SetForwardSpeed(float speed) => GetComponent<Rigidbody>().velocity = transform.forward * speed;

        /// <summary>
        /// The game's ProjectileSimple also counts down a lifetime and destroys the projectile.
        /// This stub only resets the velocity to forward times desiredForwardSpeed each frame.
        /// </summary>
        private void FixedUpdate() => Detour.Run(On.RoR2.Projectile.ProjectileSimple.FixedUpdate, s => s.SetForwardSpeed(s.desiredForwardSpeed), this);
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        private void FixedUpdate() => Detour.Run(On.RoR2.Projectile.ProjectileImpactExplosion.FixedUpdate, s => { }, this);
    }
}

namespace RoR2.Orbs
{
    public class OrbManager : MonoBehaviour
    {
        private void FixedUpdate() => Detour.Run(On.RoR2.Orbs.OrbManager.FixedUpdate, s => { }, this);
    }

    public class OrbEffect : MonoBehaviour
    {
        public float age;

        private void Update() => UpdateOrb(Time.deltaTime);

        private void UpdateOrb(float deltaTime) => Detour.Run(On.RoR2.Orbs.OrbEffect.UpdateOrb, (s, dt) => s.age += dt, this, deltaTime);
    }
}

namespace RoR2.UI
{
    public class TooltipProvider : MonoBehaviour
    {
        public string bodyToken, overrideBodyText;
        public string bodyText => overrideBodyText ?? bodyToken;
    }

    public class ItemIcon : MonoBehaviour
    {
        public TooltipProvider tooltipProvider;
        public ItemIndex itemIndex { get; private set; } = ItemIndex.None;

        public struct SetItemIndexArgs
        {
            public ItemIndex newItemIndex;
        }

        public void SetItemIndex(SetItemIndexArgs args) => Detour.Run(On.RoR2.UI.ItemIcon.SetItemIndex_SetItemIndexArgs, (s, a) =>
        {
            s.itemIndex = a.newItemIndex;
            if (s.tooltipProvider)
            {
                s.tooltipProvider.bodyToken = ItemCatalog.GetItemDef(a.newItemIndex)?.descriptionToken;
            }
        }, this, args);
    }

    public class MPEventSystem : MonoBehaviour
    {
        public TooltipProvider currentTooltipProvider;
        public TooltipController currentTooltip;
        public static IReadOnlyList<MPEventSystem> readOnlyInstancesList => FindObjectsOfType<MPEventSystem>();
    }

    public class TooltipController : MonoBehaviour
    {
        public MPEventSystem owner;
        public TMPro.TextMeshProUGUI bodyLabel;

        // Opens a tooltip of the provider for the event system's pointer.
        public static TooltipController SetTooltip(MPEventSystem eventSystem, TooltipProvider provider)
        {
            GameObject tooltip = new GameObject("TooltipController");
            TooltipController controller = tooltip.AddComponent<TooltipController>();
            controller.owner = eventSystem;
            controller.bodyLabel = tooltip.AddComponent<TMPro.TextMeshProUGUI>();
            eventSystem.currentTooltip = controller;
            eventSystem.currentTooltipProvider = provider;
            controller.SetTooltipProvider(provider);
            return controller;
        }

        public void SetTooltipProvider(TooltipProvider provider) => Detour.Run(On.RoR2.UI.TooltipController.SetTooltipProvider, (s, p) => s.bodyLabel.text = p.bodyText, this, provider);

        private void LateUpdate() => Detour.Run(On.RoR2.UI.TooltipController.LateUpdate, s => { }, this);
    }
}

namespace RoR2.ContentManagement
{
    // Imported by the plug-in; nothing is taken from it.
    public class ContentPack
    {
    }
}

// The game's sound engine: it keeps what it is given, as nothing plays sound here.
public static class AkSoundEngine
{
    public static readonly List<byte[]> loadedBanks = new List<byte[]>();
    public static readonly List<string> postedEvents = new List<string>();

    public static uint LoadBank(byte[] bank)
    {
        loadedBanks.Add(bank);
        return (uint)loadedBanks.Count;
    }

    /// <summary>
    /// Wwise returns a playing ID, and 0 when posting fails. This stub plays nothing and returns
    /// the count of events posted so far, so it never returns 0.
    /// </summary>
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        postedEvents.Add(eventName);
        return (uint)postedEvents.Count;
    }
}
