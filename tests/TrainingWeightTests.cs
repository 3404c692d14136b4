/*
 * Checks the lunar Training Weight through Host. Each weight gets a debuff bundle and a bonus
 * bundle, named TrainingWeightBonusDebuff and TrainingWeightBonus plus the weight's index. The
 * tests cover training only in combat, three weights at a time, none in the bazaar, lost training
 * on removal except on moon2, the doppelganger exception, the icon tooltip and the Form Mastery
 * exp rate. Each test starts its own run.
 */
using NS_KingModUtilities;
using NS_WelsaTec;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

public class TrainingWeightTests
{
    private static ItemIndex WeightIndex => ItemCatalog.FindItemIndex("TrainingWeight");

    private static CharacterBody PlayerWithWeights(int count)
    {
        Host.StartRun();
        CharacterBody player = Host.SpawnPlayer();
        player.inventory.GiveItem(WeightIndex, count);
        return player;
    }

    /// <summary>
    /// Reads the MultValue of the named bundle's first stat. A missing bundle makes
    /// GetBonusStatBundle return null, so this throws rather than giving 0.
    /// </summary>
    private static float Bonus(CharacterBody body, string bundleName)
    {
        return body.GetComponent<BonusStatHandler>().GetBonusStatBundle(bundleName).GetAllBonusStats()[0].MultValue;
    }

    [Fact]
    public void WeightsTrainInCombatOnlyAndThreeAtATime()
    {
        CharacterBody player = PlayerWithWeights(4);
        // One point of damage puts the body in combat, the state in which the weights are expected
        // to train.
        player.healthComponent.TakeDamage(new DamageInfo { damage = 1f });
        Host.Step(4.1f);

        for (int i = 0; i < 4; i++)
        {
            // Every weight carries its -0.3 debuff, whether it is training or not.
            Assert.Equal(-0.3f, Bonus(player, "TrainingWeightBonusDebuff" + i), 4);
        }
        Assert.True(Bonus(player, "TrainingWeightBonus0") > 0f);
        Assert.Equal(Bonus(player, "TrainingWeightBonus0"), Bonus(player, "TrainingWeightBonus2"));
        // Weights 0 to 2 train at the same rate while weight 3 waits at 0.
        Assert.Equal(0f, Bonus(player, "TrainingWeightBonus3"));

        // The bonus is sampled at 6.1 s and again at 9.1 s, with the body out of combat; an
        // unchanged value shows training has stopped.
        Host.Step(2f);
        float outOfCombat = Bonus(player, "TrainingWeightBonus0");
        Host.Step(3f);
        Assert.True(player.outOfCombat);
        Assert.Equal(outOfCombat, Bonus(player, "TrainingWeightBonus0"));
    }

    [Fact]
    public void WeightsDoNotTrainInTheBazaar()
    {
        // StartRun names the Stage object after the scene, and Stage.instance.name is what
        // MainPlugin.IsInStage compares.
        Host.StartRun("bazaar");
        CharacterBody player = Host.SpawnPlayer();
        player.inventory.GiveItem(WeightIndex, 1);
        player.healthComponent.TakeDamage(new DamageInfo { damage = 1f });
        Host.Step(2.1f);

        Assert.Equal(0f, Bonus(player, "TrainingWeightBonus0"));
    }

    [Fact]
    public void ATrainedWeightLetsTheNextOneTrain()
    {
        CharacterBody player = PlayerWithWeights(4);
        // 482 one-second steps, each with a zero-damage hit to keep the body in combat;
        // Engine.Step(1f) covers the time in few steps.
        for (int second = 0; second < 482; second++)
        {
            player.healthComponent.TakeDamage(new DamageInfo { damage = 0f });
            Engine.Step(1f);
        }

        // Weight 2 has reached 0.45 and weight 3, idle until then, now trains; the description
        // counts three trained.
        Assert.Equal(0.45f, Bonus(player, "TrainingWeightBonus2"), 4);
        Assert.True(Bonus(player, "TrainingWeightBonus3") > 0f);
        Assert.Contains("Trained: <color=#03f4fc>3</color>", TrainingWeight.CreateItemComplexDescription());
    }

    [Fact]
    public void LosingAWeightDropsItsTrainingExceptOnTheMoon()
    {
        CharacterBody player = PlayerWithWeights(2);
        Host.Step(0.1f);
        // Giving -1 removes one weight, which drops weight 1's bundles and its "[1]" entry from
        // the description; on moon2 the same loss keeps the entry.
        player.inventory.GiveItem(WeightIndex, -1);
        Host.Step(0.1f);

        Assert.False(player.GetComponent<BonusStatHandler>().HasBonusStatBundle("TrainingWeightBonusDebuff1"));
        Assert.DoesNotContain("[1]", TrainingWeight.CreateItemComplexDescription());

        Host.StartRun("moon2");
        player = Host.SpawnPlayer();
        player.inventory.GiveItem(WeightIndex, 2);
        Host.Step(0.1f);
        player.inventory.GiveItem(WeightIndex, -1);
        Host.Step(0.1f);

        Assert.Contains("[1]", TrainingWeight.CreateItemComplexDescription());
    }

    [Fact]
    public void ADoppelgangerIsLeftAlone()
    {
        CharacterBody doppelganger = PlayerWithWeights(1);
        // A body holding InvadingDoppelganger gets no weight bundles at all.
        doppelganger.inventory.GiveItem(RoR2Content.Items.InvadingDoppelganger.itemIndex);
        Host.Step(2f);

        Assert.False(doppelganger.GetComponent<BonusStatHandler>().HasBonusStatBundle("TrainingWeightBonusDebuff0"));
    }

    [Fact]
    public void TheIconTooltipFollowsTheTraining()
    {
        CharacterBody player = PlayerWithWeights(1);
        // The tooltip is opened before training starts, so its text must refresh as the bonus
        // grows.
        TooltipController tooltip = Host.HoverItemIcon(WeightIndex);
        ItemIcon icon = tooltip.owner.currentTooltipProvider.GetComponent<ItemIcon>();
        player.healthComponent.TakeDamage(new DamageInfo { damage = 1f });
        Host.Step(4.9f);

        Assert.Contains("[0] : <color=#03f4fc>1% ", tooltip.bodyLabel.text);
        Assert.Equal(tooltip.bodyLabel.text, icon.tooltipProvider.overrideBodyText);

        // Switching the icon to another item clears the override text back to null.
        icon.SetItemIndex(new ItemIcon.SetItemIndexArgs { newItemIndex = RoR2Content.Items.InvadingDoppelganger.itemIndex });
        Assert.Null(icon.tooltipProvider.overrideBodyText);
    }

    [Fact]
    public void EachWeightAddsFifteenHundredthsToFormMasteryExpGain()
    {
        CharacterBody player = PlayerWithWeights(2);
        TransformationHandler transformation = player.GetComponent<TransformationHandler>();
        transformation.GainFormMasteryExp(100f);

        // Two weights give 100 × (1 + 2 × 0.15) = 130 exp; GainFormMasteryExp starts the
        // multiplier at 1 and lets the registered delegate raise it.
        Assert.Equal(130f, transformation.formMasteryExp, 3);
    }
}
