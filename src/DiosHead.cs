/*
 * Implements a single-player equipment that stops time for about thirteen seconds around its user.
 * CreateCustomEquipmentDef builds the equipment definition and installs the game hooks once. Each
 * hook reads one of the shared static flags (TIMESTOP_ACTIVE, TIMESTOP_FREEZE_PROJECTILES,
 * TIMESTOP_FREEZE_SPAWNS) and skips or overrides the game's own update while that flag is set.
 * Activation sets the flags, spawns a post-process effect and freezes enemies. A chain of
 * LeanTween callbacks then plays a 2-second start, a 9-second hold and a 2-second end. A per-frame
 * update re-freezes enemies once per second, and the end of the chain, the user's death or a new
 * stage clears the flags.
 */
namespace NS_WelsaTec
{
    using RoR2;
    using UnityEngine;
    using System;
    using System.Linq;
    using UnityEngine.Networking;
    using UnityEngine.AddressableAssets;
    using System.Collections.Generic;
    using BepInEx.Configuration;
    using static NS_KingModUtilities.MainPlugin;
    using NS_KingModUtilities.CameraEffects;
    using EntityStates;
    using Path = System.IO.Path;
    using UnityEngine.Rendering.PostProcessing;
    using R2API.Utils;

    public class DiosHead
    {
        /// <summary>
        /// Effect object spawned at activation and parented to the user. Its PostProcessVolume
        /// profile is animated by the FX callbacks, and ResetTimeStopValues sets it back to null.
        /// </summary>
        private static UnityEngine.GameObject timeStopFX;
        /// <summary>
        /// Body that activated the equipment. It is the centre of each freeze pass and is excluded
        /// from freezing, and its death ends the time stop. ResetTimeStopValues does not clear it.
        /// </summary>
        private static CharacterBody characterBodyUsed = null;
        private readonly static float TIMESTOP_DURATION = 9.0f;
        private readonly static float TIMESTOP_STARTUP_DURATION = 2.0f;
        /// <summary>
        /// Set on activation and cleared only in ResetTimeStopValues, so it covers the whole
        /// 13-second run including the closing second. It gates the stopwatch, stagger and
        /// attack-state hooks and blocks a second activation.
        /// </summary>
        private static bool TIMESTOP_ACTIVE = false;
        /// <summary>
        /// Unlike TIMESTOP_ACTIVE, this is cleared in OnTimeStop_PreEnd, 12 seconds after
        /// activation. Projectiles and orbs therefore resume while the last second of the closing
        /// animation still plays.
        /// </summary>
        private static bool TIMESTOP_FREEZE_PROJECTILES = false;
        private static bool TIMESTOP_FREEZE_SPAWNS = false;
        /// <summary>
        /// Seconds until the next periodic freeze pass. IntervalFreeze_Update_Hook counts it down
        /// by Time.deltaTime and refills it with FREEZE_TIMER_INTERVAL.
        /// </summary>
        private static float FREEZE_TIMER = 0.0f;
        private readonly static float FREEZE_TIMER_INTERVAL = 1.0f;
        /// <summary>
        /// Time.time at activation, used to work out how much freeze time each later pass should
        /// grant.
        /// </summary>
        private static float TIMESTOP_STARTED_TIME = 0.0f;
        /// <summary>
        /// Hold sequence created after the start animation, kept so OnTimeStop_End can cancel it by
        /// id.
        /// </summary>
        private static LTSeq currentSequence = null;
        /// <summary>
        /// Scene camera post-process layers that DisableSceneCamPostProcessLayers switched off.
        /// Only these are switched back on, and the list is emptied afterwards.
        /// </summary>
        private static readonly List<PostProcessLayer> deferredScenePostProcessLayers = new List<PostProcessLayer>();
        /// <summary>
        /// When true, the next IntervalFreeze_Update_Hook call re-enables the deferred layers, so
        /// they stay off for one update after the effect is spawned.
        /// </summary>
        private static bool recachePostProcessNextUpdate = false;

        /// <summary>
        /// Builds a single-player, droppable equipment with a 300-second cooldown, taking its text
        /// and assets from this class. It also subscribes every hook and the update and stage-start
        /// handlers, so calling it again would subscribe each of them a second time.
        /// </summary>
        public static EquipmentDef CreateCustomEquipmentDef()
        {
            EquipmentDef instance = ScriptableObject.CreateInstance(typeof(EquipmentDef)) as EquipmentDef;

            instance.name = CreateName();
            instance.appearsInMultiPlayer = false;
            instance.appearsInSinglePlayer = true;
            instance.isBoss = false;
            instance.isLunar = false;
            instance.canDrop = true;
            instance.colorIndex = ColorCatalog.ColorIndex.Equipment;
            instance.enigmaCompatible = true;
            instance.pickupIconSprite = WelsaTecAssets.Img_DiosHead;
            instance.pickupModelPrefab = WelsaTecAssets.DiosHead;
            instance.loreToken = CreateItemLore();
            instance.descriptionToken = CreateItemComplexDescription();
            instance.pickupToken = CreateItemSimpleDescription();
            instance.nameToken = CreateNameToken();
            instance.cooldown = 300.0f;

            // Each hook below checks a static flag; while the flag is set it skips the original
            // method or replaces what it does.
            On.RoR2.CombatDirector.Simulate += CombatDirector_Simulate_Hook;
            On.RoR2.Projectile.ProjectileSimple.FixedUpdate += ProjectileSimple_FixedUpdate_Hook;
            On.RoR2.Run.ShouldUpdateRunStopwatch += Run_ShouldUpdateRunStopwatch_Hook;
            On.RoR2.Orbs.OrbEffect.UpdateOrb += OrbEffect_UpdateOrb_Hook;
            On.RoR2.Orbs.OrbManager.FixedUpdate += OrbManager_FixedUpdate_Hook;
            On.RoR2.SetStateOnHurt.SetFrozen += SetStateOnHurt_SetFrozen_Hook;
            On.RoR2.SetStateOnHurt.SetStun += SetStateOnHurt_SetStun_Hook;
            On.RoR2.SetStateOnHurt.SetPain += SetStateOnHurt_SetPain_Hook;
            On.RoR2.Projectile.ProjectileImpactExplosion.FixedUpdate += ProjectileImpactExplosion_FixedUpdate_Hook;
            On.RoR2.RigidbodyMotor.FixedUpdate += RigidbodyMotor_FixedUpdate_Hook;
            On.RoR2.DelayBlast.FixedUpdate += DelayBlast_FixedUpdate_Hook;
            On.RoR2.DestroyOnTimer.FixedUpdate += DestroyOnTimer_FixedUpdate_Hook;
            On.EntityStates.GolemMonster.ChargeLaser.Update += ChargeLaser_Update;
            On.EntityStates.GolemMonster.ChargeLaser.FixedUpdate += ChargeLaser_FixedUpdate;
            On.EntityStates.TitanMonster.ChargeMegaLaser.Update += ChargeMegaLaser_Update_Hook;
            On.EntityStates.TitanMonster.ChargeMegaLaser.FixedUpdate += ChargeMegaLaser_FixedUpdate_Hook;
            On.EntityStates.TitanMonster.FireMegaLaser.FixedUpdate += FireMegaLaser_FixedUpdate_Hook;
            On.EntityStates.TitanMonster.ChargeGoldMegaLaser.FixedUpdate += ChargeGoldMegaLaser_FixedUpdate_Hook;
            On.EntityStates.TitanMonster.FireGoldMegaLaser.FixedUpdate += FireGoldMegaLaser_FixedUpdate_Hook;
            On.RoR2.WormBodyPositionsDriver.FixedUpdateServer += WormBodyPositionsDriver_FixedUpdateServer_Hook;
            On.RoR2.WormBodyPositions2.OnDeathStart += WormBodyPositions2_OnDeathStart_Hook;
            On.EntityStates.ClayBruiser.Weapon.MinigunFire.FixedUpdate += MinigunFire_FixedUpdate_Hook;
            On.EntityStates.GenericCharacterDeath.OnEnter += GenericCharacterDeath_OnEnter_Hook;
            
            // The shared per-frame action drives the periodic freeze and the deferred post-process
            // re-enable, and stage start clears any leftover time stop flags.
            s_updateAction +=IntervalFreeze_Update_Hook;
            s_delegate_OnStageStarted += ResetTimeStopValues;

            return instance;
        }

        /// <summary>
        /// Gives the velocity forced onto a frozen rigidbody every fixed step. A body that uses
        /// gravity gets a small upward velocity, unless its AntiGravityForce coefficient is exactly
        /// 1. Every other body gets zero.
        /// </summary>
        private static Vector3 GenerateTimeStopFrozenVelocity(Rigidbody rb) {
            bool antiGravityCoeff1 = false;
            AntiGravityForce antiGravityComp = rb.GetComponent<AntiGravityForce>();
            if (antiGravityComp != null)
            {
                antiGravityCoeff1 = antiGravityComp.antiGravityCoefficient == 1.0f;
            }

            // Example: a projectile with useGravity and no AntiGravityForce gets (0, 0.5, 0); the
            // same projectile in the moon2 stage gets (0, 0.5 - 0.16, 0) = (0, 0.34, 0).
            if (rb.useGravity && !antiGravityCoeff1)
            {
                return new Vector3(0, +0.5f - (IsInStage("moon2") ? 0.16f : 0.0f), 0);
            }
            return Vector3.zero;
        }
        
        /// <summary>
        /// While time is stopped, the motor's own update is skipped and the body's velocity is
        /// overwritten every fixed step instead.
        /// </summary>
        private static void RigidbodyMotor_FixedUpdate_Hook(On.RoR2.RigidbodyMotor.orig_FixedUpdate orig, RoR2.RigidbodyMotor self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
                return;
            }
            self.rigid.velocity = GenerateTimeStopFrozenVelocity(self.rigid);
        }

        public static string CreateName()
        {
            return "DiosHead"; //Name of the process cannot contain whitespace
        }

        public static string CreateNameToken()
        {
            return "Dio's Head";
        }

        public static string CreateItemComplexDescription()
        {
            return CreateItemSimpleDescription();
        }

        public static string CreateItemSimpleDescription()
        {
            // TIMESTOP_DURATION formatted with "n0" prints without decimals, so the text ends "for
            // 9 Seconds."
            return "Unleash Dio's Stand..." + ColorText("Stopping Time", "#03f4fc") + " for " + TIMESTOP_DURATION.ToString("n0") + " Seconds.";
        }

        public static string CreateItemLore()
        {
            return "Dio's signature power is its ability to stop time, allowing DIO and anyone with the same power, to act within the duration of stopped time.";
        }

        /// <summary>
        /// Returns false in multiplayer, when the slot, body or health component is missing or the
        /// body is dead, or when a time stop is already running. A true result reports to the
        /// caller that the equipment fired.
        /// </summary>
        public static bool OnCustomEquipmentActivated(EquipmentSlot self)
        {
            if (!RoR2Application.isInSinglePlayer)
            {
                return false;
            }

            if (self != null && self.characterBody != null && self.characterBody.healthComponent != null && self.characterBody.healthComponent.alive && !TIMESTOP_ACTIVE)
            {
                // The flag and the user are set before OnTimeStop_Start, which reads
                // characterBodyUsed for the effect position and the freeze centre.
                TIMESTOP_ACTIVE = true;
                characterBodyUsed = self.characterBody;
                OnTimeStop_Start();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs every frame from the shared update action. It first handles a pending post-process
        /// re-enable. Then, during a time stop inside a run, it counts the freeze timer down and
        /// runs a freeze pass when the timer reaches zero.
        /// </summary>
        public static void IntervalFreeze_Update_Hook()
        {
            if (recachePostProcessNextUpdate)
            {
                recachePostProcessNextUpdate = false;
                EnableDeferredScenePostProcessLayers();
            }

            if (Run.instance != null && TIMESTOP_ACTIVE)
            {
                FREEZE_TIMER -= Time.deltaTime;

                if (FREEZE_TIMER <= 0)
                {
                    //Lets just update this 1 time per second, combining this with our other thing per frame IS TOO MUCH
                    TimeStopFreezeAllEnemies();
                    // OnTimeStop_Start sets the timer to 0, so the first pass after activation
                    // runs on the next frame and later passes run once per second.
                    FREEZE_TIMER = FREEZE_TIMER_INTERVAL;
                }
                
                //Safety
                if(characterBodyUsed == null && timeStopFX == null)
                {
                    // Unity's == null also matches destroyed objects, so once both the user and
                    // the effect are gone the time stop is ended rather than left running.
                    DebugLog("WTF? Time Stop Got Stuck, lets abort it just incase?!?");
                    ForceEndTimeStop();
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no user. Otherwise it gathers every entityPrecise collider in
        /// an unbounded sphere around the user and freezes the enemies among them.
        /// </summary>
        public static void TimeStopFreezeAllEnemies()
        {
            if (characterBodyUsed != null)
            {
                var startPos = characterBodyUsed.transform.position;
                var searchRadius = float.MaxValue;
                var layerMask = LayerIndex.entityPrecise;

                // The duration is the time left until 12 seconds after activation. Example:
                // started at 100 s and now 103 s gives 100 + (2 + 9 + 2 - 1) - 103 = 9, so every
                // pass aims its freeze to end at 112 s.
                TimeStopEnemies(Physics.OverlapSphere(startPos, searchRadius, layerMask.mask), characterBodyUsed, TIMESTOP_STARTED_TIME + ((TIMESTOP_STARTUP_DURATION + TIMESTOP_DURATION + TIMESTOP_STARTUP_DURATION) - 1.0f) - Time.time);
            }
        }

        /// <summary>
        /// Update callback of the first growing tween. Using the value as a 0-to-1 ratio, hue shift
        /// goes from 0 to 180 and lens distortion from 0 to 80, and the volumes are notified after
        /// each change.
        /// </summary>
        public static void FXStart_OnUpdate(float timeRatio)
        {
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<ColorGrading>().hueShift.value = 0 + Mathf.Lerp(0, 180f, timeRatio);
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<LensDistortion>().intensity.value = 0 + Mathf.Lerp(0, 80f, timeRatio);
            NotifyTimeStopPostProcessChanged();
        }

        /// <summary>
        /// Second half of the startup: the effect shrinks from 20 to 0 over one second with
        /// ease-out, then FXStart_End_OnComplete starts the hold.
        /// </summary>
        public static void FXStart_Middle_OnComplete()
        {
            LeanTween.scale(timeStopFX, new Vector3(0f, 0f, 0f), TIMESTOP_STARTUP_DURATION / 2.0f).setOnComplete(FXStart_End_OnComplete).setOnUpdate(FXStart_End_OnUpdate).setEase(LeanTweenType.easeOutCubic);
        }

        /// <summary>
        /// Starts the hold, a LeanTween sequence that waits TIMESTOP_DURATION (9 s) and then calls
        /// FXEnd. The sequence is stored so an early end can cancel it.
        /// </summary>
        public static void FXStart_End_OnComplete()
        {
            currentSequence = LeanTween.sequence();
            currentSequence.append(TIMESTOP_DURATION);
            currentSequence.append(FXEnd);
        }

        /// <summary>
        /// Shrink callback: saturation fades from 0 to -75 and distortion falls from 80 back to 0,
        /// while the hue stays at 180 for the hold.
        /// </summary>
        public static void FXStart_End_OnUpdate(float timeRatio) //This is "Bad" because I'm calling it for NO reason besides, start / end of the sequence. 
        {
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<ColorGrading>().saturation.value = Mathf.Lerp(0, -75f, timeRatio);
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<LensDistortion>().intensity.value = 0 + Mathf.Lerp(80f, 0f, timeRatio);
            NotifyTimeStopPostProcessChanged();
        }

        /// <summary>
        /// Closing animation, reached after the hold. It plays the resume sound and grows the
        /// effect to 15 over one second, and does nothing if the effect has already been removed.
        /// </summary>
        public static void FXEnd()
        {
            if (timeStopFX != null)
            {
                PlaySoundEvent(timeStopFX, ItemsSounds.TimeResumeSFX, 100);

                LeanTween.scale(timeStopFX, new Vector3(15f, 15f, 15f), TIMESTOP_STARTUP_DURATION / 2.0f).setOnComplete(FXEnd_Middle_OnComplete).setOnUpdate(FXEnd_OnUpdate);
            }
        }

        /// <summary>
        /// Distortion rises from 0 to 80 again while the effect grows.
        /// </summary>
        public static void FXEnd_OnUpdate(float timeRatio)
        {
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<LensDistortion>().intensity.value = 0 + Mathf.Lerp(0, 80f, timeRatio);
            NotifyTimeStopPostProcessChanged();
        }

        /// <summary>
        /// Starts the final one-second shrink and, at the same moment, unfreezes projectiles,
        /// spawns and particles through OnTimeStop_PreEnd. TIMESTOP_ACTIVE stays set until the
        /// shrink completes.
        /// </summary>
        public static void FXEnd_Middle_OnComplete()
        {
            LeanTween.scale(timeStopFX, new Vector3(0f, 0f, 0f), TIMESTOP_STARTUP_DURATION / 2.0f).setOnComplete(FXEnd_End_OnComplete).setOnUpdate(FXEnd_End_OnUpdate).setEase(LeanTweenType.easeOutCubic);
            OnTimeStop_PreEnd();
        }

        /// <summary>
        /// Last link of the chain, 2 + 9 + 2 = 13 seconds after activation when nothing ends it
        /// early.
        /// </summary>
        public static void FXEnd_End_OnComplete()
        {
            OnTimeStop_End();
        }

        /// <summary>
        /// Restores the normal look: saturation goes from -75 to 0, hue from 180 to 0 and
        /// distortion from 80 to 0.
        /// </summary>
        public static void FXEnd_End_OnUpdate(float timeRatio)
        {
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<ColorGrading>().saturation.value = Mathf.Lerp(-75f, 0f, timeRatio);
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<ColorGrading>().hueShift.value = 0 + Mathf.Lerp(180f, 0f, timeRatio);
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<LensDistortion>().intensity.value = 0 + Mathf.Lerp(80f, 0f, timeRatio);
            NotifyTimeStopPostProcessChanged();
        }

        /// <summary>
        /// Puts each enemy behind the given colliders into a TimeStopFreezeState lasting
        /// ts_duration seconds. It skips colliders without a HurtBox, the user's own health
        /// component, groups already seen, and same-team targets while friendly fire is off.
        /// Returns whether any group passed these checks.
        /// </summary>
        private static bool TimeStopEnemies(Collider[] array, CharacterBody self, float ts_duration)
        {

            var hits = array.Where(x => x.GetComponent<HurtBox>() != null);
            List<HurtBoxGroup> processedGroups = new List<HurtBoxGroup>();
            foreach (Collider hit in hits)
            {

                HurtBox hurtBox = hit.GetComponentInChildren<HurtBox>();

                //No Tobit :(
                if (hurtBox != null && hurtBox.healthComponent != self.healthComponent)
                {
                    //Make sure we don't process the same hurtboxgroup twice
                    if (processedGroups.Where(x => x == hurtBox.hurtBoxGroup).Count() <= 0)
                    {
                        //Ally handling.
                        if (hurtBox.teamIndex != self.teamComponent.teamIndex || FriendlyFireManager.friendlyFireMode != FriendlyFireManager.FriendlyFireMode.Off)
                        {
                            // The group is recorded as soon as it passes the team check, even if
                            // no health component, body or state machine is found later. Such a
                            // group is therefore not retried in this pass but still counts toward
                            // a true result.
                            processedGroups.Add(hurtBox.hurtBoxGroup);
                            var healthComponent = hurtBox.healthComponent.gameObject.GetComponentInChildren<HealthComponent>();

                            if (healthComponent != null)
                            {
                                var enemyCharacterBody = healthComponent.body;

                                if (enemyCharacterBody != null)
                                {
                                    // GetComponent returns the first EntityStateMachine on the
                                    // body, so only that machine is switched to the freeze state.
                                    var entityStateMachine = enemyCharacterBody.GetComponent<EntityStateMachine>();

                                    if (entityStateMachine != null)
                                    {
                                        // Each pass creates a new state, which replaces the freeze
                                        // set by the previous pass with one carrying the updated
                                        // remaining duration.
                                        var freezeState = new TimeStopFreezeState { duration = ts_duration };
                                        entityStateMachine.SetState(freezeState);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if(processedGroups == null)
            {
                return false;
            }

            return processedGroups.Count() > 0;
        }

            /// <summary>
            /// No director simulation step runs while spawns are frozen.
            /// </summary>
            private static void CombatDirector_Simulate_Hook(On.RoR2.CombatDirector.orig_Simulate orig, CombatDirector self, float deltaTime)
        {
            if (!TIMESTOP_FREEZE_SPAWNS)
            {
                orig.Invoke(self, deltaTime);
            }
        }

        /// <summary>
        /// Frozen projectiles have their velocity overwritten and their spin cleared every fixed
        /// step, and the game's own update is skipped.
        /// </summary>
        private static void ProjectileSimple_FixedUpdate_Hook(On.RoR2.Projectile.ProjectileSimple.orig_FixedUpdate orig, RoR2.Projectile.ProjectileSimple self)
        {
            if (TIMESTOP_FREEZE_PROJECTILES)
            {
                var projectileRigidbody = self.GetComponent<Rigidbody>();

                if (projectileRigidbody != null)
                {
                    projectileRigidbody.velocity = GenerateTimeStopFrozenVelocity(projectileRigidbody);
                    projectileRigidbody.angularVelocity = Vector3.zero;
                }
                return;
            }

            orig.Invoke(self);
        }

        /// <summary>
        /// Orbs neither advance in the manager nor update their effects while projectiles are
        /// frozen.
        /// </summary>
        private static void OrbManager_FixedUpdate_Hook(On.RoR2.Orbs.OrbManager.orig_FixedUpdate orig, RoR2.Orbs.OrbManager self)
        {
            if (!TIMESTOP_FREEZE_PROJECTILES)
            {
                orig.Invoke(self);
            }
        }

        private static void OrbEffect_UpdateOrb_Hook(On.RoR2.Orbs.OrbEffect.orig_UpdateOrb orig, RoR2.Orbs.OrbEffect self, float deltaTime)
        {
            if (!TIMESTOP_FREEZE_PROJECTILES)
            {
                orig.Invoke(self, deltaTime);
            }
        }

        /// <summary>
        /// The run timer pauses for the whole time stop, including the closing second.
        /// </summary>
        private static bool Run_ShouldUpdateRunStopwatch_Hook(On.RoR2.Run.orig_ShouldUpdateRunStopwatch orig, Run self)
        {
            return orig.Invoke(self) && !TIMESTOP_ACTIVE;
        }
        
        /// <summary>
        /// Pain, stun and freeze reactions are dropped while time is stopped, not queued, so hits
        /// taken during the stop trigger none of them afterwards.
        /// </summary>
        private static void SetStateOnHurt_SetPain_Hook(On.RoR2.SetStateOnHurt.orig_SetPain orig, RoR2.SetStateOnHurt self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }

        private static void SetStateOnHurt_SetStun_Hook(On.RoR2.SetStateOnHurt.orig_SetStun orig, RoR2.SetStateOnHurt self, float duration)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self, duration);
            }
        }

        private static void SetStateOnHurt_SetFrozen_Hook(On.RoR2.SetStateOnHurt.orig_SetFrozen orig, RoR2.SetStateOnHurt self, float duration)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self, duration);
            }
        }

        /// <summary>
        /// Impact explosions skip their fixed update while projectiles are frozen.
        /// </summary>
        private static void ProjectileImpactExplosion_FixedUpdate_Hook(On.RoR2.Projectile.ProjectileImpactExplosion.orig_FixedUpdate orig, RoR2.Projectile.ProjectileImpactExplosion self)
        {
            if (!TIMESTOP_FREEZE_PROJECTILES)
            {
                orig.Invoke(self);
            }
        }

        #region GolemHandling
        /// <summary>
        /// Both the per-frame and the fixed-step logic of the Golem laser charge are skipped, so
        /// the charge cannot progress while time is stopped.
        /// </summary>
        private static void ChargeLaser_FixedUpdate(On.EntityStates.GolemMonster.ChargeLaser.orig_FixedUpdate orig, EntityStates.GolemMonster.ChargeLaser self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }

        private static void ChargeLaser_Update(On.EntityStates.GolemMonster.ChargeLaser.orig_Update orig, EntityStates.GolemMonster.ChargeLaser self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }
        #endregion

        #region TitanHandling
        /// <summary>
        /// The Titan charge and fire states, including the gold variants, skip their fixed updates,
        /// and the plain charge also skips Update.
        /// </summary>
        private static void ChargeMegaLaser_FixedUpdate_Hook(On.EntityStates.TitanMonster.ChargeMegaLaser.orig_FixedUpdate orig, EntityStates.TitanMonster.ChargeMegaLaser self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }

        private static void ChargeMegaLaser_Update_Hook(On.EntityStates.TitanMonster.ChargeMegaLaser.orig_Update orig, EntityStates.TitanMonster.ChargeMegaLaser self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }

        private static void FireMegaLaser_FixedUpdate_Hook(On.EntityStates.TitanMonster.FireMegaLaser.orig_FixedUpdate orig, EntityStates.TitanMonster.FireMegaLaser self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }

        private static void ChargeGoldMegaLaser_FixedUpdate_Hook(On.EntityStates.TitanMonster.ChargeGoldMegaLaser.orig_FixedUpdate orig, EntityStates.TitanMonster.ChargeGoldMegaLaser self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }
        private static void FireGoldMegaLaser_FixedUpdate_Hook(On.EntityStates.TitanMonster.FireGoldMegaLaser.orig_FixedUpdate orig, EntityStates.TitanMonster.FireGoldMegaLaser self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }
        #endregion

        /// <summary>
        /// The worm death start is skipped while time is stopped, not deferred, so this hook never
        /// runs it later.
        /// </summary>
        private static void WormBodyPositions2_OnDeathStart_Hook(On.RoR2.WormBodyPositions2.orig_OnDeathStart orig, WormBodyPositions2 self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }

        /// <summary>
        /// Server-side worm movement is replaced by zeroing the chaser velocity every fixed step.
        /// </summary>
        private static void WormBodyPositionsDriver_FixedUpdateServer_Hook(On.RoR2.WormBodyPositionsDriver.orig_FixedUpdateServer orig, WormBodyPositionsDriver self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            } else
            {
                self.chaserVelocity = Vector3.zero;
            }
        }

        /// <summary>
        /// Delayed blasts and timed destruction skip their fixed step while time is stopped.
        /// </summary>
        private static void DelayBlast_FixedUpdate_Hook(On.RoR2.DelayBlast.orig_FixedUpdate orig, DelayBlast self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }

        private static void DestroyOnTimer_FixedUpdate_Hook(On.RoR2.DestroyOnTimer.orig_FixedUpdate orig, DestroyOnTimer self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }
        #region ClayBruiserHandling
        /// <summary>
        /// Clay Bruiser minigun fire skips its fixed step while time is stopped.
        /// </summary>
        private static void MinigunFire_FixedUpdate_Hook(On.EntityStates.ClayBruiser.Weapon.MinigunFire.orig_FixedUpdate orig, EntityStates.ClayBruiser.Weapon.MinigunFire self)
        {
            if (!TIMESTOP_ACTIVE)
            {
                orig.Invoke(self);
            }
        }
        #endregion
        /// <summary>
        /// If the dying body is the one that started the time stop, ForceEndTimeStop runs before
        /// the original death logic.
        /// </summary>
        private static void GenericCharacterDeath_OnEnter_Hook(On.EntityStates.GenericCharacterDeath.orig_OnEnter orig, GenericCharacterDeath self)
        {
            DebugLog("GenericCharacterDeath_OnEnter_Hook();");
            if (TIMESTOP_ACTIVE)
            {
                var body = self.outer.commonComponents.characterBody;
                if(body!=null && body == characterBodyUsed)
                {
                    DebugLog("GenericCharacterDeath_OnEnter_Hook() : Time User Died, end timestop!!!");
                    ForceEndTimeStop();
                }
            }
            orig.Invoke(self);
        }


        /// <summary>
        /// Records the start time, starts the camera shake, spawns the effect on the user and sets
        /// up post-processing. It then starts the first tween and freezes enemies, projectiles,
        /// spawns and particles.
        /// </summary>
        private static void OnTimeStop_Start()
        {
            TIMESTOP_STARTED_TIME = Time.time;

            var shakeViewpoint = characterBodyUsed.transform.position;
            var shakeFrequency = 100f;
            var shakeAmplitude = 1f;
            var shakeDuration = 180f; //hard coded duration for big screen shake, End it manually.
            var shakeRadius = 0f;
            var shakePersist = true;

            CreateCameraShake(shakeViewpoint, TIMESTOP_STARTUP_DURATION, shakeFrequency, shakeAmplitude, shakeDuration, shakeRadius, shakePersist);

            timeStopFX = UnityEngine.Object.Instantiate(WelsaTecAssets.ZaWarudoEffect, characterBodyUsed.transform.position, Quaternion.identity);
            // Scene camera layers are switched off before the effect is moved to the post-process
            // layer and the volumes are notified. Setting recachePostProcessNextUpdate then
            // switches the layers back on during the next update.
            DisableSceneCamPostProcessLayers();
            timeStopFX.transform.SetParent(characterBodyUsed.transform, true);
            ApplyTimeStopPostProcessLayer(timeStopFX);
            NotifyTimeStopPostProcessChanged();
            recachePostProcessNextUpdate = true;

            LeanTween.scale(timeStopFX, new Vector3(20f, 20f, 20f), TIMESTOP_STARTUP_DURATION / 2.0f).setOnComplete(FXStart_Middle_OnComplete).setOnUpdate(FXStart_OnUpdate);

            PlaySoundEvent(timeStopFX, ItemsSounds.TimeStopSFX, 100);

            // The music override lasts 2 + 9 + 2 = 13 seconds, the full length of the effect.
            SetOverrideMusic(true, TIMESTOP_STARTUP_DURATION + TIMESTOP_DURATION + TIMESTOP_STARTUP_DURATION);
            
            // The three animated settings start at zero, and the tween callbacks drive them from
            // here on.
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<ColorGrading>().hueShift.value = 0;
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<ColorGrading>().saturation.value = 0;
            timeStopFX.GetComponent<PostProcessVolume>().profile.GetSetting<LensDistortion>().intensity.value = 0;

            // Enemies are frozen right away, and with FREEZE_TIMER at 0 the next update runs
            // another pass.
            TimeStopFreezeAllEnemies();

            TIMESTOP_FREEZE_PROJECTILES = true;
            TIMESTOP_FREEZE_SPAWNS = true;
            FREEZE_TIMER = 0f;

            //Pause Particle Effects created
            ParticleSystem[] allParticles = UnityEngine.Object.FindObjectsOfType<ParticleSystem>();
            // Only particle systems that exist at this moment are paused; systems created during
            // the stop are not.
            foreach (ParticleSystem ps in allParticles)
            {
                ps.Pause();
            }
        }

        /// <summary>
        /// Runs one second before the end. It lets projectiles, orbs and spawns resume, restores
        /// projectile speed and resumes paused particles.
        /// </summary>
        private static void OnTimeStop_PreEnd()
        {
            //Start Letting AI Do their things
            TIMESTOP_FREEZE_PROJECTILES = false;
            TIMESTOP_FREEZE_SPAWNS = false;

            //Fix Bug that no one even has (Projectile Controllers that are already made before timestop will continue to fly @ 0 speed)
            foreach (RoR2.Projectile.ProjectileSimple p in UnityEngine.Object.FindObjectsOfType<RoR2.Projectile.ProjectileSimple>())
            {
                // SetForwardSpeed is called by reflection with each projectile's
                // desiredForwardSpeed, because the freeze overwrote their velocity.
                R2API.Utils.Reflection.InvokeMethod(p, "SetForwardSpeed", p.desiredForwardSpeed);
            }

            //Play Continue for particle effects
            ParticleSystem[] allParticles = UnityEngine.Object.FindObjectsOfType<ParticleSystem>();
            foreach (ParticleSystem ps in allParticles)
            {
                // Every paused system is played, including any that something other than this
                // effect had paused.
                if (ps.isPaused) ps.Play();
            }
        }

        /// <summary>
        /// Destroys the effect, cancels the hold sequence if one exists, and clears the flags.
        /// </summary>
        private static void OnTimeStop_End()
        {
            if (timeStopFX != null)
            {
                UnityEngine.Object.Destroy(timeStopFX);
            }

            if (currentSequence != null)
            {
                LeanTween.cancel(currentSequence.id);
            }

            ResetTimeStopValues();
        }

        /// <summary>
        /// Also runs at stage start. It re-enables any deferred scene camera layers and clears the
        /// flags, timer and sequence, but it does not destroy timeStopFX or clear
        /// characterBodyUsed.
        /// </summary>
        public static void ResetTimeStopValues()
        {
            EnableDeferredScenePostProcessLayers();

            timeStopFX = null;
            TIMESTOP_ACTIVE = false;
            TIMESTOP_FREEZE_PROJECTILES = false;
            TIMESTOP_FREEZE_SPAWNS = false;
            FREEZE_TIMER = 0f;
            currentSequence = null;
        }

        /// <summary>
        /// Ends the time stop at once from any point in the chain. It cancels the effect's tweens
        /// and re-applies the freeze state to every enemy, then runs PreEnd and End in that order.
        /// </summary>
        public static void ForceEndTimeStop()
        {
            if(timeStopFX!=null) LeanTween.cancel(timeStopFX);

            if (characterBodyUsed != null)
            {
                var startPos = characterBodyUsed.transform.position;
                var searchRadius = float.MaxValue;
                var layerMask = LayerIndex.entityPrecise;

                // Zero replaces the remaining time, so each freeze state set here has no duration
                // left.
                TimeStopEnemies(Physics.OverlapSphere(startPos, searchRadius, layerMask.mask), characterBodyUsed, 0);
            }

            OnTimeStop_PreEnd();
            OnTimeStop_End();
        }

        /// <summary>
        /// Moves the effect and all its children, inactive ones included, onto the post-process
        /// layer.
        /// </summary>
        private static void ApplyTimeStopPostProcessLayer(GameObject fx)
        {
            int postProcessLayer = LayerIndex.postProcess.intVal;
            fx.layer = postProcessLayer;

            foreach (Transform t in fx.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = postProcessLayer;
            }
        }

        /// <summary>
        /// Tells post-processing that volume settings changed; it is called after every tweened
        /// change.
        /// </summary>
        private static void NotifyTimeStopPostProcessChanged()
        {
            PostProcessVolume.DispatchVolumeSettingsChangedEvent();
        }

        /// <summary>
        /// Clears the list, then switches off each enabled PostProcessLayer on the scene camera of
        /// every live camera rig and remembers it. Rigs without a scene camera and layers already
        /// off are skipped, so only layers switched off here are turned back on later.
        /// </summary>
        private static void DisableSceneCamPostProcessLayers()
        {
            deferredScenePostProcessLayers.Clear();
            recachePostProcessNextUpdate = false;

            var readOnlyCameraRigs = CameraRigController.readOnlyInstancesList;
            for (int i = 0; i < readOnlyCameraRigs.Count; i++)
            {
                CameraRigController controller = readOnlyCameraRigs[i];

                if (!controller || !controller.sceneCam)
                {
                    continue;
                }

                PostProcessLayer sceneCamPostProcess = controller.sceneCam.GetComponent<PostProcessLayer>();
                if (sceneCamPostProcess && sceneCamPostProcess.enabled)
                {
                    sceneCamPostProcess.enabled = false;
                    deferredScenePostProcessLayers.Add(sceneCamPostProcess);
                }
            }
        }

        /// <summary>
        /// Switches the remembered layers back on and asks each to refresh its volume data,
        /// skipping destroyed entries. With an empty list it only clears the flag.
        /// </summary>
        private static void EnableDeferredScenePostProcessLayers()
        {
            recachePostProcessNextUpdate = false;

            for (int i = 0; i < deferredScenePostProcessLayers.Count; i++)
            {
                PostProcessLayer sceneCamPostProcess = deferredScenePostProcessLayers[i];
                if (!sceneCamPostProcess)
                {
                    continue;
                }

                sceneCamPostProcess.enabled = true;
                sceneCamPostProcess.OnGlobalVolumesDirty();
                sceneCamPostProcess.OnVolumeSettingsChanged();
            }

            deferredScenePostProcessLayers.Clear();
        }
    }

}
