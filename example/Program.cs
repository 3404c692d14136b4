/*
 * Host.StartRun loads the plug-ins once and sets up a run, a stage and a camera, so the catalog
 * listing that follows sees whatever the plug-ins registered. Each section then works on the same
 * player and monster, and reads the player's NetworkHandler, BonusStatHandler and
 * TransformationHandler, so each later section starts from the state the earlier ones left, such
 * as the health and Ki after the Senzu Bean. Time passes only in Host.Step, in frames of 0.02 s,
 * so every timed check depends on the steps before it.
 */
using System;
using NS_KingModUtilities;
using NS_WelsaTec;
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Object = UnityEngine.Object;

// Starts the plug-in in the host, then uses each of its items once and prints what came of it.
public static class Program
{
    public static void Main()
    {
        Host.StartRun();
        Console.WriteLine("\n== Registered");
        // The walk stops at the first index without a def, so it lists defs only while their
        // indices run unbroken from 0.
        for (EquipmentIndex i = 0; EquipmentCatalog.GetEquipmentDef(i) != null; i++)
        {
            EquipmentDef def = EquipmentCatalog.GetEquipmentDef(i);
            Console.WriteLine("Equipment " + def.nameToken + ": icon " + def.pickupIconSprite.name + ", model " + def.pickupModelPrefab.name + ", cooldown " + def.cooldown + " s");
        }
        DynamicArray<RegisteredItem> items = MainPlugin.s_customItemManager.AccessRegisteredItems();
        for (int i = 0; i < items.GetCount(); i++)
        {
            ItemDef def = items.AccessElement(i).itemDef;
            Console.WriteLine("Item " + def.nameToken + ": icon " + def.pickupIconSprite.name + ", model " + def.pickupModelPrefab.name + ", tier " + def.itemTierDef.name);
        }

        CharacterBody player = Host.SpawnPlayer();
        CharacterBody enemy = Host.SpawnBody("Lemurian", TeamIndex.Monster, new Vector3(10f, 0f, 0f));
        NetworkHandler network = player.GetComponent<NetworkHandler>();

        Console.WriteLine("\n== Senzu Bean");
        // A body's health starts at 100 of 100, so 70 damage leaves 30. The hit also puts the
        // player in combat.
        player.healthComponent.TakeDamage(new DamageInfo { damage = 70f });
        network.ki = 20f;
        Console.WriteLine("Before: health " + player.healthComponent.health + "/" + player.healthComponent.fullHealth + ", Ki " + network.ki + "/" + network.maxKi);
        // This is true only if a hook on PerformEquipmentAction handled the equipment, since the
        // game's own action gives false.
        Console.WriteLine("Used: " + Host.UseEquipment(player, "SenzuBean"));
        Console.WriteLine("After:  health " + player.healthComponent.health + "/" + player.healthComponent.fullHealth + ", Ki " + network.ki + "/" + network.maxKi);

        Console.WriteLine("\n== Kaio Essence");
        BonusStatHandler stats = player.GetComponent<BonusStatHandler>();
        Console.WriteLine(EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex("KaioEssence")).descriptionToken);
        Console.WriteLine("Used: " + Host.UseEquipment(player, "KaioEssence"));
        foreach (BonusStat stat in stats.GetBonusStatBundle(KaioEssence.s_buffName).GetAllBonusStats())
        {
            Console.WriteLine("  " + stat.StatName + " +" + KingUtil.MultToPercent(stat.MultValue).ToString("n1") + "%");
        }
        // 10.1 / 0.02 rounds to 505 frames, a little over 10 s.
        Host.Step(10.1f);
        Console.WriteLine("After 10.1 s: bundle there: " + stats.HasBonusStatBundle(KaioEssence.s_buffName));

        Console.WriteLine("\n== Training Weight");
        ItemIndex weight = ItemCatalog.FindItemIndex("TrainingWeight");
        player.inventory.GiveItem(weight, 2);
        TooltipController tooltip = Host.HoverItemIcon(weight);
        // Damage resets each body's out-of-combat clock. A body counts as out of combat only 5 s
        // after that, so after the 4 s step below the player is still in combat.
        enemy.healthComponent.TakeDamage(new DamageInfo { damage = 1f });
        player.healthComponent.TakeDamage(new DamageInfo { damage = 1f });
        Host.Step(4f);
        Console.WriteLine("In combat for 4 s, out of combat: " + player.outOfCombat);
        // Each bundle is indexed without a check, so by now each must exist and hold at least one
        // stat.
        foreach (string bundle in new[] { "TrainingWeightBonusDebuff0", "TrainingWeightBonusDebuff1", "TrainingWeightBonus0", "TrainingWeightBonus1" })
        {
            Console.WriteLine("  " + bundle + ": damage " + KingUtil.MultToPercent(stats.GetBonusStatBundle(bundle).GetAllBonusStats()[0].MultValue).ToString("n2") + "%");
        }
        Console.WriteLine("Tooltip:\n" + tooltip.bodyLabel.text);
        TransformationHandler transformation = player.GetComponent<TransformationHandler>();
        transformation.GainFormMasteryExp(100f);
        Console.WriteLine("Form Mastery exp gained from 100 with 2 weights: " + transformation.formMasteryExp);

        Console.WriteLine("\n== Dio's Head");
        GameObject projectile = new GameObject("Projectile");
        projectile.AddComponent<Rigidbody>().useGravity = false;
        projectile.AddComponent<ProjectileSimple>().desiredForwardSpeed = 30f;
        Host.Step(0.1f);
        // This is a lambda, so each call reads the enemy, the run clock and the projectile as they
        // are at that moment.
        Func<string> report = () => "enemy state " + enemy.GetComponent<EntityStateMachine>().state.GetType().Name +
            ", stopwatch " + Run.instance.GetRunStopwatch().ToString("n2") + " s, projectile velocity " + projectile.GetComponent<Rigidbody>().velocity;
        Console.WriteLine("Before: " + report());
        // The two uses run back to back with no step between them, so the second result shows
        // whether the equipment can be used again at once.
        Console.WriteLine("Used: " + Host.UseEquipment(player, "DiosHead") + "; used again: " + Host.UseEquipment(player, "DiosHead"));
        Host.Step(5f);
        Console.WriteLine("After 5 s: " + report());
        Host.Step(8.1f);
        Console.WriteLine("After 13.1 s: " + report() + ", effect gone: " + (Object.FindObjectsOfType<PostProcessVolume>().Length == 0));
    }
}
