/*
 * Checks that using SenzuBean restores full health and full Ki and spawns its heal effect at the
 * user, and that a body without NetworkHandler is still healed.
 */
using System.Linq;
using NS_KingModUtilities;
using RoR2;
using UnityEngine;
using Xunit;

public class SenzuBeanTests
{
    [Fact]
    public void SenzuBeanRestoresFullHealthAndKi()
    {
        Host.StartRun();
        CharacterBody player = Host.SpawnPlayer();
        // Moved off the origin so that an effect x of 3 can only come from the user's position.
        player.transform.position = new Vector3(3f, 0f, 0f);
        player.healthComponent.TakeDamage(new DamageInfo { damage = 60f });
        NetworkHandler network = player.GetComponent<NetworkHandler>();
        // Ki of 10 against NetworkHandler's maxKi of 100, so a full refill is visible.
        network.ki = 10f;

        Assert.True(Host.UseEquipment(player, "SenzuBean"));

        Assert.Equal(player.healthComponent.fullHealth, player.healthComponent.health);
        Assert.Equal(network.maxKi, network.ki);
        // Single requires exactly one object with this name; "(Clone)" is the suffix Unity gives
        // instantiated copies.
        Transform effect = UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.gameObject.name == "FruitHealEffect(Clone)");
        Assert.Equal(3f, effect.position.x);
    }

    [Fact]
    public void SenzuBeanHealsABodyWithoutNetworkHandler()
    {
        Host.StartRun();
        CharacterBody player = Host.SpawnPlayer();
        // With NetworkHandler gone there is nothing to hold Ki, so the heal must not depend on it.
        UnityEngine.Object.Destroy(player.GetComponent<NetworkHandler>());
        player.healthComponent.TakeDamage(new DamageInfo { damage = 60f });

        Assert.True(Host.UseEquipment(player, "SenzuBean"));
        Assert.Equal(player.healthComponent.fullHealth, player.healthComponent.health);
    }
}
