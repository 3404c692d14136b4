// Stand-in for the game's entity states (EntityStates): the plain base state, the main and death states, and the
// states whose methods the plug-in hooks, each run through its On.* hook around the base behaviour.
using On;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class EntityState
    {
        public EntityStateMachine outer;
        protected float fixedAge;

        protected RigidbodyMotor rigidbodyMotor => outer.commonComponents.rigidbodyMotor;

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate() => fixedAge += Time.deltaTime;

        public virtual void Update()
        {
        }
    }

    public class GenericCharacterMain : EntityState
    {
    }

    public class GenericCharacterDeath : EntityState
    {
        /// <summary>
        /// The game's death and laser states do their real work in these methods. In this stub each
        /// one only runs the base EntityState behaviour inside its On.* hooks.
        /// </summary>
        public override void OnEnter() => Detour.Run(On.EntityStates.GenericCharacterDeath.OnEnter, s => base.OnEnter(), this);
    }
}

namespace EntityStates.GolemMonster
{
    public class ChargeLaser : EntityState
    {
        public override void Update() => Detour.Run(On.EntityStates.GolemMonster.ChargeLaser.Update, s => base.Update(), this);

        public override void FixedUpdate() => Detour.Run(On.EntityStates.GolemMonster.ChargeLaser.FixedUpdate, s => base.FixedUpdate(), this);
    }
}

namespace EntityStates.TitanMonster
{
    public class ChargeMegaLaser : EntityState
    {
        public override void Update() => Detour.Run(On.EntityStates.TitanMonster.ChargeMegaLaser.Update, s => base.Update(), this);

        public override void FixedUpdate() => Detour.Run(On.EntityStates.TitanMonster.ChargeMegaLaser.FixedUpdate, s => base.FixedUpdate(), this);
    }

    public class FireMegaLaser : EntityState
    {
        public override void FixedUpdate() => Detour.Run(On.EntityStates.TitanMonster.FireMegaLaser.FixedUpdate, s => base.FixedUpdate(), this);
    }

    public class ChargeGoldMegaLaser : EntityState
    {
        public override void FixedUpdate() => Detour.Run(On.EntityStates.TitanMonster.ChargeGoldMegaLaser.FixedUpdate, s => base.FixedUpdate(), this);
    }

    public class FireGoldMegaLaser : EntityState
    {
        public override void FixedUpdate() => Detour.Run(On.EntityStates.TitanMonster.FireGoldMegaLaser.FixedUpdate, s => base.FixedUpdate(), this);
    }
}

namespace EntityStates.ClayBruiser.Weapon
{
    public class MinigunFire : EntityState
    {
        public override void FixedUpdate() => Detour.Run(On.EntityStates.ClayBruiser.Weapon.MinigunFire.FixedUpdate, s => base.FixedUpdate(), this);
    }
}
