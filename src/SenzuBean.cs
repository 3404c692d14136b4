/*
 * Defines the Senzu Bean equipment: CreateCustomEquipmentDef builds an EquipmentDef with a
 * 150-second cooldown and text from the description methods. When the equipment is used,
 * OnCustomEquipmentActivated does the work. It plays the game's fruit heal effect on the user,
 * restores the body's full health and asks the body's NetworkHandler to refill Ki.
 */
using R2API;
using RoR2.ContentManagement;
using RoR2; 
using UnityEngine;
using NS_KingModUtilities;
using UnityEngine.Networking;


namespace NS_WelsaTec
{
    public class SenzuBean
    {
        public static EquipmentDef CreateCustomEquipmentDef()
        {
            EquipmentDef myEquipmentDef = ScriptableObject.CreateInstance(typeof(EquipmentDef)) as EquipmentDef;
            myEquipmentDef.name = SenzuBean.CreateName();

            myEquipmentDef.appearsInMultiPlayer = true;
            myEquipmentDef.appearsInSinglePlayer = true;
            myEquipmentDef.isBoss = false;
            myEquipmentDef.isLunar = false;
            myEquipmentDef.canDrop = true;
            myEquipmentDef.colorIndex = ColorCatalog.ColorIndex.Equipment;
            myEquipmentDef.enigmaCompatible = true;

            myEquipmentDef.pickupIconSprite = WelsaTecAssets.Img_SenzuBean;
            myEquipmentDef.pickupModelPrefab = WelsaTecAssets.SenzuBean;
            myEquipmentDef.loreToken = SenzuBean.CreateItemLore();
            myEquipmentDef.descriptionToken = SenzuBean.CreateItemComplexDescription();
            myEquipmentDef.pickupToken = SenzuBean.CreateItemSimpleDescription();
            myEquipmentDef.nameToken = SenzuBean.CreateNameToken();
            // Seconds before the equipment can be used again.
            myEquipmentDef.cooldown = 150f;
            return myEquipmentDef;
        }

        public static string CreateName()
        {
            return "SenzuBean";
        }

        public static string CreateNameToken()
        {
            return "Senzu Bean";
        }

        public static string CreateItemComplexDescription()
        {
            return "Instantly replenish " +
                    MainPlugin.ColorText("100% of your Maximum Health", "#00FF00") + "\n" +
                    "Additionally, replenish " + MainPlugin.ColorText("100% of your Maximum Ki", "#03bcff");
        }

        public static string CreateItemSimpleDescription()
        {
            return "Instantly replenish " +
                    MainPlugin.ColorText("All Health", "#00FF00") + " and " +
                    MainPlugin.ColorText("All Ki", "#03bcff");
        }

        public static string CreateItemLore()
        {
            return "Senzu Beans are grown by Korin in Korin Tower.\n" +
                    "When eaten, the consumer's energy and physical health are restored to their fullest;\n" +
                    "the effects are typically almost instantaneous for the recipient,\n" +
                    "making these beans a great asset both in and out of battle.";
        }

        public static bool OnCustomEquipmentActivated(EquipmentSlot self)
        {
            // The effect is placed at the equipment slot's position and tied to its game object.
            // The final true argument to SpawnEffect sends it to other clients as well.
            EffectData effectData = new EffectData();
            effectData.origin = self.transform.position;
            effectData.SetNetworkedObjectReference(self.gameObject);
            EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/FruitHealEffect"), effectData, true);

            // A fraction of 1.0 heals by the body's full maximum health, matching the "100%" in
            // the complex description.
            self.characterBody.healthComponent.HealFraction(1.0f, default(ProcChainMask));

            // Ki is refilled through a command that is passed 100. If the body has no
            // NetworkHandler, only the heal takes effect, and the method still returns true.
            NetworkHandler netHandler = self.characterBody.GetComponent<NetworkHandler>();
            if (netHandler != null)
            {
                netHandler.CmdRefillKi(100f);
            }

            return true;
        }
    }
}
