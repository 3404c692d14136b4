/*
 * Checks that loading the plug-ins through Host registers the three equipment and the Training
 * Weight item, with their name tokens, icon sprites and model prefabs. Test parallelism is off for
 * the assembly, since each test replaces the single Run.instance and relies on the static state
 * Host keeps.
 */
using RoR2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    /// <summary>
    /// Each row gives the catalog name, the expected name token and the icon sprite name; the model
    /// prefab must carry the catalog name itself.
    /// </summary>
    [Theory]
    [InlineData("SenzuBean", "Senzu Bean", "Img_SenzuBean")]
    [InlineData("KaioEssence", "Kaio Essence", "Img_KaioEssence")]
    [InlineData("DiosHead", "Dio's Head", "Img_DiosHead")]
    public void LoadingThePluginRegistersItsEquipment(string name, string nameToken, string icon)
    {
        Host.StartRun();
        EquipmentDef def = EquipmentCatalog.GetEquipmentDef(EquipmentCatalog.FindEquipmentIndex(name));

        Assert.Equal(nameToken, def.nameToken);
        Assert.Equal(icon, def.pickupIconSprite.name);
        Assert.Equal(name, def.pickupModelPrefab.name);
    }

    [Fact]
    public void LoadingThePluginRegistersTheLunarTrainingWeight()
    {
        Host.StartRun();
        ItemDef def = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("TrainingWeight"));

        Assert.Equal("Training Weight", def.nameToken);
        Assert.Equal("Img_TrainingWeight", def.pickupIconSprite.name);
        Assert.Equal("TrainingWeight", def.pickupModelPrefab.name);
        // The item must sit in the lunar tier, checked by the name of its tier definition.
        Assert.Equal("LunarTierDef", def.itemTierDef.name);
    }
}
