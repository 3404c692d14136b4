/*
 * Checks the KaioEssence equipment through Host: the bonus stat bundle it gives the player, how a
 * second use renews it, its description text, and the bodies it must skip. The expected 85, 51 and
 * 34 percent equal 0.85 times the 1.0, 0.6 and 0.4 of the "Kaioken x3" transformation that Host
 * loads between the two plug-ins.
 */
using System.Linq;
using NS_KingModUtilities;
using NS_WelsaTec;
using RoR2;
using Xunit;

public class KaioEssenceTests
{
    [Fact]
    public void KaioEssenceGivesAScaledKaiokenBundleForTenSeconds()
    {
        Host.StartRun();
        CharacterBody player = Host.SpawnPlayer();
        BonusStatHandler stats = player.GetComponent<BonusStatHandler>();
        // Counting the aura sound before the uses keeps the later check independent of events
        // posted by earlier tests.
        int sounds = AkSoundEngine.postedEvents.Count(e => e == BaseSounds.aura_kaioken_start);

        Assert.True(Host.UseEquipment(player, "KaioEssence"));
        Host.Step(9f);
        // This second use comes 9 s after the first. The bundle is still there at 18.9 s and gone
        // 0.2 s later, which shows the second use restarted a ten-second duration.
        Assert.True(Host.UseEquipment(player, "KaioEssence"));
        Host.Step(9.9f);

        BonusStatBundle bundle = stats.GetBonusStatBundle("KaioEssenceBuff");
        Assert.Equal(new[] { "damage", "attackSpeed", "moveSpeed" }, bundle.GetAllBonusStats().Select(s => s.StatName));
        Assert.Equal(new[] { 85.0, 51.0, 34.0 }, bundle.GetAllBonusStats().Select(s => System.Math.Round(s.MultValue * 100f, 3)));
        Assert.Same(WelsaTecAssets.KaioEssence_Aura, bundle.aura);
        // There is only one aura sound for two uses, so renewing the buff does not post it again.
        Assert.Equal(sounds + 1, AkSoundEngine.postedEvents.Count(e => e == BaseSounds.aura_kaioken_start));

        Host.Step(0.2f);
        Assert.False(stats.HasBonusStatBundle("KaioEssenceBuff"));
    }

    [Fact]
    public void KaioEssenceDescriptionShowsTheScaledPercents()
    {
        Host.StartRun();
        EquipmentDef def = EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex("KaioEssence"));

        Assert.Contains("85% Damage, 51% Attack Speed & 34% Movement Speed", def.descriptionToken);
    }

    [Fact]
    public void KaioEssenceAddsNothingWithoutAuthorityOrStatHandler()
    {
        Host.StartRun();
        CharacterBody remote = Host.SpawnPlayer();
        remote.hasAuthority = false;
        CharacterBody bare = Host.SpawnBody("Bare", TeamIndex.Player, UnityEngine.Vector3.zero);
        bare.gameObject.AddComponent<EquipmentSlot>();

        // Both uses still return true, so the equipment counts as used, but neither body gets the
        // bundle. The remote body lacks authority, and bare has no BonusStatHandler at all, so
        // only the remote body's handler can be checked.
        Assert.True(Host.UseEquipment(remote, "KaioEssence"));
        Assert.True(Host.UseEquipment(bare, "KaioEssence"));
        Assert.False(remote.GetComponent<BonusStatHandler>().HasBonusStatBundle("KaioEssenceBuff"));
    }
}
