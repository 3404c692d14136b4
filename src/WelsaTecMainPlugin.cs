/*
 * Loads this mod's assets, then registers three custom equipment pieces and one custom item with
 * the shared custom item manager when BepInEx wakes the plugin.
 */
using BepInEx;
using NS_KingModUtilities;
using RegisteredEquipment = NS_KingModUtilities.RegisteredEquipment;
using RegisteredItem = NS_KingModUtilities.RegisteredItem;

namespace NS_WelsaTec
{
    /// <summary>
    /// Hard dependencies make BepInEx load these plugins first and skip this one when either is
    /// absent, so the manager used in Awake can be reached.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.Talnetix.KingModUtilities", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(MOD_UID, MOD_NAME, "1.5.1")]

    public class WelsaTecMainPlugin : BaseUnityPlugin
    {
        public const string MOD_NAME = "WelsaTec";
        public const string MOD_UID = "com.Talnetix.WelsaTec";

        private void Awake()
        {
            // Assets load before any definition factory below runs.
            WelsaTecAssets.PopulateAssets();

            // Each registration pairs a created definition with the handler the manager calls for
            // it.
            MainPlugin.s_customItemManager.RegisterCustomEquipment(
                SenzuBean.CreateCustomEquipmentDef(),
                SenzuBean.OnCustomEquipmentActivated
                );

            MainPlugin.s_customItemManager.RegisterCustomItem(
                TrainingWeight.CreateCustomItemDef(),
                TrainingWeight.OnItemUpdate
                );

            MainPlugin.s_customItemManager.RegisterCustomEquipment(
                KaioEssence.CreateCustomEquipmentDef(),
                KaioEssence.OnCustomEquipmentActivated
                );

            MainPlugin.s_customItemManager.RegisterCustomEquipment(
                DiosHead.CreateCustomEquipmentDef(),
                DiosHead.OnCustomEquipmentActivated
                );
        }
    }
}
