/*
 * Drives the DiosHead equipment through Host on a fresh single-player run and checks the time stop
 * from outside: an enemy's state machine, the run stopwatch, a projectile's velocity, the
 * post-process volume and layer, and the posted sound events. The first test follows one use from
 * start to release. The second ends the stop early by killing the user. The third turns
 * single-player off after StartRun and expects a refusal.
 */
using NS_WelsaTec;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using Object = UnityEngine.Object;

public class DiosHeadTests
{
    /// <summary>
    /// Places a monster-team body 20 units from the player's origin and returns its
    /// EntityStateMachine, whose state is what the tests inspect for TimeStopFreezeState.
    /// </summary>
    private static EntityStateMachine SpawnEnemy() => Host.SpawnBody("Lemurian", TeamIndex.Monster, new Vector3(20f, 0f, 0f)).GetComponent<EntityStateMachine>();

    [Fact]
    public void DiosHeadStopsTimeForNineSecondsThenReleasesAll()
    {
        Host.StartRun();
        CharacterBody player = Host.SpawnPlayer();
        EntityStateMachine enemy = SpawnEnemy();
        GameObject projectile = new GameObject("Projectile");
        Rigidbody projectileBody = projectile.AddComponent<Rigidbody>();
        projectile.AddComponent<ProjectileSimple>().desiredForwardSpeed = 30f;
        // Taken before the use, so the layer that the effect switches off and back on is the scene
        // camera's, added by StartRun.
        PostProcessLayer sceneLayer = Object.FindObjectsOfType<PostProcessLayer>()[0];
        // Five 0.02 s frames run first, so the stopwatch value read next is one the stop must then
        // hold fixed.
        Host.Step(0.1f);
        float stopwatch = Run.instance.GetRunStopwatch();

        Assert.True(Host.UseEquipment(player, "DiosHead"));
        PostProcessVolume effect = Object.FindObjectsOfType<PostProcessVolume>()[0];
        Assert.Same(player.transform, effect.transform.parent);
        Assert.Equal(LayerIndex.postProcess.intVal, effect.gameObject.layer);
        Assert.False(sceneLayer.enabled);
        // Reading only the last posted event ties the check to this use, as
        // AkSoundEngine.postedEvents may already hold events from earlier tests.
        Assert.Equal(ItemsSounds.TimeStopSFX, AkSoundEngine.postedEvents[AkSoundEngine.postedEvents.Count - 1]);

        // Six seconds in, the scene layer is back on but the stop still holds: a second use is
        // refused, the enemy stays frozen, the stopwatch has not moved, the projectile keeps the
        // asserted frozen velocity and the effect's saturation stays at -75.
        Host.Step(6f);
        Assert.True(sceneLayer.enabled);
        Assert.False(Host.UseEquipment(player, "DiosHead"));
        Assert.IsType<TimeStopFreezeState>(enemy.state);
        Assert.Equal(stopwatch, Run.instance.GetRunStopwatch());
        Assert.Equal(new Vector3(0f, 0.5f, 0f), projectileBody.velocity);
        Assert.Equal(-75f, effect.profile.GetSetting<ColorGrading>().saturation.value);

        // By 13.2 s after the use everything is released: the projectile has its forward speed of
        // 30 again, and the volume is destroyed, which Unity's bool conversion of a destroyed
        // object reports as false.
        Host.Step(7.2f);
        Assert.IsNotType<TimeStopFreezeState>(enemy.state);
        Assert.True(Run.instance.GetRunStopwatch() > stopwatch);
        Assert.Equal(30f, projectileBody.velocity.z);
        Assert.False(effect);
        Assert.Contains(ItemsSounds.TimeResumeSFX, AkSoundEngine.postedEvents);
    }

    [Fact]
    public void TheUsersDeathEndsTheTimeStop()
    {
        Host.StartRun();
        CharacterBody player = Host.SpawnPlayer();
        EntityStateMachine enemy = SpawnEnemy();
        Assert.True(Host.UseEquipment(player, "DiosHead"));
        Host.Step(3f);
        float stopwatch = Run.instance.GetRunStopwatch();

        // 1000 damage serves as a killing blow; 0.1 s later the stop must have ended without
        // waiting for its duration.
        player.healthComponent.TakeDamage(new DamageInfo { damage = 1000f });
        Host.Step(0.1f);

        Assert.IsNotType<TimeStopFreezeState>(enemy.state);
        Assert.True(Run.instance.GetRunStopwatch() > stopwatch);
        Assert.Empty(Object.FindObjectsOfType<PostProcessVolume>());
    }

    [Fact]
    public void DiosHeadIsRefusedInMultiplayer()
    {
        Host.StartRun();
        // Set after StartRun, because StartRun itself sets isInSinglePlayer to true.
        RoR2Application.isInSinglePlayer = false;
        CharacterBody player = Host.SpawnPlayer();
        EntityStateMachine enemy = SpawnEnemy();

        // A refused use returns false and starts nothing: no frozen enemy and no volume.
        Assert.False(Host.UseEquipment(player, "DiosHead"));
        Host.Step(0.1f);
        Assert.IsNotType<TimeStopFreezeState>(enemy.state);
        Assert.Empty(Object.FindObjectsOfType<PostProcessVolume>());
    }
}
