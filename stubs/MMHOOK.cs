// Stand-in for MMHOOK, the hook assembly generated for the game (namespaces On.*): each hooked method has its
// orig_ delegate and a field that hooks are added to. The game's hooked methods run through Detour.Run.
using System;
using System.Linq;

namespace On
{
    internal static class Detour
    {
        // As MMHOOK's detours do: the last hook added runs first and gets the rest, then the original, as orig.
        internal static void Run<TOrig, TSelf>(Action<TOrig, TSelf> hooks, Action<TSelf> orig, TSelf self) where TOrig : Delegate
        {
            foreach (Action<TOrig, TSelf> hook in Each(hooks))
            {
                Action<TSelf> next = orig;
                orig = s => hook(As<TOrig>(next), s);
            }
            orig(self);
        }

        internal static void Run<TOrig, TSelf, TArg>(Action<TOrig, TSelf, TArg> hooks, Action<TSelf, TArg> orig, TSelf self, TArg arg) where TOrig : Delegate
        {
            foreach (Action<TOrig, TSelf, TArg> hook in Each(hooks))
            {
                Action<TSelf, TArg> next = orig;
                orig = (s, a) => hook(As<TOrig>(next), s, a);
            }
            orig(self, arg);
        }

        internal static TResult Run<TOrig, TSelf, TResult>(Func<TOrig, TSelf, TResult> hooks, Func<TSelf, TResult> orig, TSelf self) where TOrig : Delegate
        {
            foreach (Func<TOrig, TSelf, TResult> hook in Each(hooks))
            {
                Func<TSelf, TResult> next = orig;
                orig = s => hook(As<TOrig>(next), s);
            }
            return orig(self);
        }

        internal static TResult Run<TOrig, TSelf, TArg, TResult>(Func<TOrig, TSelf, TArg, TResult> hooks, Func<TSelf, TArg, TResult> orig, TSelf self, TArg arg) where TOrig : Delegate
        {
            foreach (Func<TOrig, TSelf, TArg, TResult> hook in Each(hooks))
            {
                Func<TSelf, TArg, TResult> next = orig;
                orig = (s, a) => hook(As<TOrig>(next), s, a);
            }
            return orig(self, arg);
        }

        private static T[] Each<T>(T hooks) where T : Delegate => hooks?.GetInvocationList().Cast<T>().ToArray() ?? new T[0];

        private static T As<T>(Delegate next) where T : Delegate => (T)Delegate.CreateDelegate(typeof(T), next, "Invoke");
    }
}

namespace On.RoR2
{
    public static class CombatDirector
    {
        public delegate void orig_Simulate(global::RoR2.CombatDirector self, float deltaTime);
        /// <summary>
        /// MMHOOK declares each hook as an event with its own hook_ delegate type, and outside code
        /// can only add to it or remove from it. Here each is a plain Action or Func field, so it
        /// can also be assigned or invoked directly. Adding with += works the same way.
        /// </summary>
        public static Action<orig_Simulate, global::RoR2.CombatDirector, float> Simulate;
    }

    public static class Run
    {
        public delegate bool orig_ShouldUpdateRunStopwatch(global::RoR2.Run self);
        public static Func<orig_ShouldUpdateRunStopwatch, global::RoR2.Run, bool> ShouldUpdateRunStopwatch;
    }

    public static class SetStateOnHurt
    {
        public delegate void orig_SetFrozen(global::RoR2.SetStateOnHurt self, float duration);
        public delegate void orig_SetStun(global::RoR2.SetStateOnHurt self, float duration);
        public delegate void orig_SetPain(global::RoR2.SetStateOnHurt self);
        public static Action<orig_SetFrozen, global::RoR2.SetStateOnHurt, float> SetFrozen;
        public static Action<orig_SetStun, global::RoR2.SetStateOnHurt, float> SetStun;
        public static Action<orig_SetPain, global::RoR2.SetStateOnHurt> SetPain;
    }

    public static class RigidbodyMotor
    {
        public delegate void orig_FixedUpdate(global::RoR2.RigidbodyMotor self);
        public static Action<orig_FixedUpdate, global::RoR2.RigidbodyMotor> FixedUpdate;
    }

    public static class DelayBlast
    {
        public delegate void orig_FixedUpdate(global::RoR2.DelayBlast self);
        public static Action<orig_FixedUpdate, global::RoR2.DelayBlast> FixedUpdate;
    }

    public static class DestroyOnTimer
    {
        public delegate void orig_FixedUpdate(global::RoR2.DestroyOnTimer self);
        public static Action<orig_FixedUpdate, global::RoR2.DestroyOnTimer> FixedUpdate;
    }

    public static class WormBodyPositionsDriver
    {
        public delegate void orig_FixedUpdateServer(global::RoR2.WormBodyPositionsDriver self);
        public static Action<orig_FixedUpdateServer, global::RoR2.WormBodyPositionsDriver> FixedUpdateServer;
    }

    public static class WormBodyPositions2
    {
        public delegate void orig_OnDeathStart(global::RoR2.WormBodyPositions2 self);
        public static Action<orig_OnDeathStart, global::RoR2.WormBodyPositions2> OnDeathStart;
    }

    public static class EquipmentSlot
    {
        public delegate bool orig_PerformEquipmentAction(global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
        public static Func<orig_PerformEquipmentAction, global::RoR2.EquipmentSlot, global::RoR2.EquipmentDef, bool> PerformEquipmentAction;
    }
}

namespace On.RoR2.Projectile
{
    public static class ProjectileSimple
    {
        public delegate void orig_FixedUpdate(global::RoR2.Projectile.ProjectileSimple self);
        public static Action<orig_FixedUpdate, global::RoR2.Projectile.ProjectileSimple> FixedUpdate;
    }

    public static class ProjectileImpactExplosion
    {
        public delegate void orig_FixedUpdate(global::RoR2.Projectile.ProjectileImpactExplosion self);
        public static Action<orig_FixedUpdate, global::RoR2.Projectile.ProjectileImpactExplosion> FixedUpdate;
    }
}

namespace On.RoR2.Orbs
{
    public static class OrbEffect
    {
        public delegate void orig_UpdateOrb(global::RoR2.Orbs.OrbEffect self, float deltaTime);
        public static Action<orig_UpdateOrb, global::RoR2.Orbs.OrbEffect, float> UpdateOrb;
    }

    public static class OrbManager
    {
        public delegate void orig_FixedUpdate(global::RoR2.Orbs.OrbManager self);
        public static Action<orig_FixedUpdate, global::RoR2.Orbs.OrbManager> FixedUpdate;
    }
}

namespace On.RoR2.UI
{
    public static class ItemIcon
    {
        public delegate void orig_SetItemIndex_SetItemIndexArgs(global::RoR2.UI.ItemIcon self, global::RoR2.UI.ItemIcon.SetItemIndexArgs args);
        public static Action<orig_SetItemIndex_SetItemIndexArgs, global::RoR2.UI.ItemIcon, global::RoR2.UI.ItemIcon.SetItemIndexArgs> SetItemIndex_SetItemIndexArgs;
    }

    public static class TooltipController
    {
        public delegate void orig_SetTooltipProvider(global::RoR2.UI.TooltipController self, global::RoR2.UI.TooltipProvider provider);
        public delegate void orig_LateUpdate(global::RoR2.UI.TooltipController self);
        public static Action<orig_SetTooltipProvider, global::RoR2.UI.TooltipController, global::RoR2.UI.TooltipProvider> SetTooltipProvider;
        public static Action<orig_LateUpdate, global::RoR2.UI.TooltipController> LateUpdate;
    }
}

namespace On.EntityStates
{
    public static class GenericCharacterDeath
    {
        public delegate void orig_OnEnter(global::EntityStates.GenericCharacterDeath self);
        public static Action<orig_OnEnter, global::EntityStates.GenericCharacterDeath> OnEnter;
    }
}

namespace On.EntityStates.GolemMonster
{
    public static class ChargeLaser
    {
        public delegate void orig_Update(global::EntityStates.GolemMonster.ChargeLaser self);
        public delegate void orig_FixedUpdate(global::EntityStates.GolemMonster.ChargeLaser self);
        public static Action<orig_Update, global::EntityStates.GolemMonster.ChargeLaser> Update;
        public static Action<orig_FixedUpdate, global::EntityStates.GolemMonster.ChargeLaser> FixedUpdate;
    }
}

namespace On.EntityStates.TitanMonster
{
    public static class ChargeMegaLaser
    {
        public delegate void orig_Update(global::EntityStates.TitanMonster.ChargeMegaLaser self);
        public delegate void orig_FixedUpdate(global::EntityStates.TitanMonster.ChargeMegaLaser self);
        public static Action<orig_Update, global::EntityStates.TitanMonster.ChargeMegaLaser> Update;
        public static Action<orig_FixedUpdate, global::EntityStates.TitanMonster.ChargeMegaLaser> FixedUpdate;
    }

    public static class FireMegaLaser
    {
        public delegate void orig_FixedUpdate(global::EntityStates.TitanMonster.FireMegaLaser self);
        public static Action<orig_FixedUpdate, global::EntityStates.TitanMonster.FireMegaLaser> FixedUpdate;
    }

    public static class ChargeGoldMegaLaser
    {
        public delegate void orig_FixedUpdate(global::EntityStates.TitanMonster.ChargeGoldMegaLaser self);
        public static Action<orig_FixedUpdate, global::EntityStates.TitanMonster.ChargeGoldMegaLaser> FixedUpdate;
    }

    public static class FireGoldMegaLaser
    {
        public delegate void orig_FixedUpdate(global::EntityStates.TitanMonster.FireGoldMegaLaser self);
        public static Action<orig_FixedUpdate, global::EntityStates.TitanMonster.FireGoldMegaLaser> FixedUpdate;
    }
}

namespace On.EntityStates.ClayBruiser.Weapon
{
    public static class MinigunFire
    {
        public delegate void orig_FixedUpdate(global::EntityStates.ClayBruiser.Weapon.MinigunFire self);
        public static Action<orig_FixedUpdate, global::EntityStates.ClayBruiser.Weapon.MinigunFire> FixedUpdate;
    }
}
