/*
 * Defines the Kaio Essence equipment: CreateCustomEquipmentDef builds the EquipmentDef from the
 * text and asset members below, and OnCustomEquipmentActivated grants a timed stat buff when the
 * equipment is used. The buff copies the bonus stats of the loaded "Kaioken x3" transformation,
 * scales each multiplier by s_buffScale and adds them to the body's BonusStatHandler under one
 * named bundle. Only the client with authority over the body applies the buff. Any other caller
 * sends a command through the body's NetworkHandler, which comes back into
 * ClientOnCustomEquipmentActivated and then into the authority branch.
 */
using System.Collections.Generic;

using RoR2;
using R2API;
using R2API.Networking.Interfaces;
using UnityEngine;
using NS_KingModUtilities;

namespace NS_WelsaTec
{
    public class KaioEssence
    {
        /// <summary>
        /// Buff lifetime in seconds; it is passed to the bonus bundle and shown in both
        /// descriptions, where "n0" formatting renders 10f as "10".
        /// </summary>
        private const float s_buffDuration = 10f;
        /// <summary>
        /// Share of the Kaioken x3 bonuses that the buff keeps. Each copied BonusStat's MultValue
        /// is multiplied by it, and the complex description scales its shown percentages the same
        /// way.
        /// </summary>
        public const float s_buffScale = 0.85f;
        /// <summary>
        /// Resolves to "KaioEssenceBuff". It names the bundle on the BonusStatHandler, so
        /// HasBonusStatBundle can tell whether the buff is already active.
        /// </summary>
        public static string s_buffName = CreateName() + "Buff";

        public static EquipmentDef CreateCustomEquipmentDef()
        {
            EquipmentDef myEquipmentDef = ScriptableObject.CreateInstance(typeof(EquipmentDef)) as EquipmentDef;
            myEquipmentDef.name = KaioEssence.CreateName();

            myEquipmentDef.appearsInMultiPlayer = true;
            myEquipmentDef.appearsInSinglePlayer = true;
            myEquipmentDef.isBoss = false;
            myEquipmentDef.isLunar = false;
            myEquipmentDef.canDrop = true;
            myEquipmentDef.colorIndex = ColorCatalog.ColorIndex.Equipment;
            myEquipmentDef.enigmaCompatible = true;

            myEquipmentDef.pickupIconSprite = WelsaTecAssets.Img_KaioEssence;
            myEquipmentDef.loreToken = KaioEssence.CreateItemLore();
            myEquipmentDef.descriptionToken = KaioEssence.CreateItemComplexDescription();
            myEquipmentDef.pickupToken = KaioEssence.CreateItemSimpleDescription();
            myEquipmentDef.nameToken = KaioEssence.CreateNameToken();
            myEquipmentDef.cooldown = 60f;
            myEquipmentDef.pickupModelPrefab = WelsaTecAssets.KaioEssence;

            return myEquipmentDef;
        }

        public static string CreateName()
        {
            return "KaioEssence";
        }

        public static string CreateNameToken()
        {
            return "Kaio Essence";
        }

        public static string CreateItemComplexDescription()
        {
            string buffDamage = "";
            string buffAttackSpeed = "";
            string buffMoveSpeed = "";

            // If the Kaioken x3 transformation isn't loaded, the three percentage strings stay
            // empty, and the text shows bare "%" signs.
            KaiokenTransformationState kaio = GetKaiokenReference();
            if (kaio != null)
            {
                buffDamage = KingUtil.MultToPercent(kaio.GetDamagePercentBonus() * s_buffScale).ToString("n0");
                buffAttackSpeed = KingUtil.MultToPercent(kaio.GetAttackSpeedPercentBonus() * s_buffScale).ToString("n0");
                buffMoveSpeed = KingUtil.MultToPercent(kaio.GetMoveSpeedPercentBonus() * s_buffScale).ToString("n0");
            }

            return "Grants a purified variant of the Kaioken, gaining bonus " + MainPlugin.ColorText(
                buffDamage +
                "% Damage, " +
                buffAttackSpeed +
                "% Attack Speed & " +
                buffMoveSpeed +
                "% Movement Speed",
                "#E5C962") + " for " +
                MainPlugin.ColorText(s_buffDuration.ToString("n0"), "#FFFFFF") + " Seconds.";
        }

        public static string CreateItemSimpleDescription()
        {
            return "Grants a purified variant of the Kaioken, gaining bonus " +
                MainPlugin.ColorText(
                "Damage, Attack Speed & Movement Speed",
                "#E5C962") + " for " +
                MainPlugin.ColorText(s_buffDuration.ToString("n0"), "#FFFFFF") + " Seconds.";
        }

        public static string CreateItemLore()
        {
            return "Forged by the great Kai himself, a fragment of the Kaioken was formed, granting its user the benefits without repercussion...";
        }

        /// <summary>
        /// Returns true on every path, including when the body, its stat handler or the
        /// transformation is missing and no buff is applied.
        /// </summary>
        public static bool OnCustomEquipmentActivated(EquipmentSlot self)
        {
            if (self.characterBody != null)
            {
                BonusStatHandler statHandler = self.characterBody.GetComponent<BonusStatHandler>();
                if (statHandler != null)
                {
                    if (self.characterBody.hasAuthority)
                    {
                        KaiokenTransformationState kaio = GetKaiokenReference();
                        if (kaio != null)
                        {
                            // The start sound plays only when no buff bundle exists yet, so using
                            // the equipment again while the buff is active doesn't replay it.
                            if (!statHandler.HasBonusStatBundle(KaioEssence.s_buffName))
                            {
                                MainPlugin.PlaySoundEvent(self.gameObject, BaseSounds.aura_kaioken_start);
                            }

                            BonusStatBundle buffBundle = new BonusStatBundle(KaioEssence.s_buffName, WelsaTecAssets.KaioEssence_Aura, s_buffDuration);
                            // Each stat of a freshly generated Kaioken bundle is copied and its
                            // multiplier is scaled. For example, a MultValue of 0.4 becomes 0.4 ×
                            // 0.85 = 0.34.
                            List<BonusStat> bonusList = kaio.GenerateBonusStateBundle().GetAllBonusStats();
                            for(int i = 0; i < bonusList.Count; i++)
                            {
                                BonusStat bonusStat = bonusList[i];
                                bonusStat.MultValue *= s_buffScale;
                                buffBundle.AddBonusStat(ref bonusStat);
                            }

                            statHandler.AddBonusStatBundle(buffBundle);
                        }
                    }
                    else
                    {
                        NetworkHandler netHandler = self.characterBody.GetComponent<NetworkHandler>();
                        if (netHandler != null)
                        {
                            // The command names this class and method by string, so renaming
                            // either of them breaks the round trip back into
                            // ClientOnCustomEquipmentActivated.
                            netHandler.CmdCallFunction(MainPlugin.GetAssemblyNameFromNamespace("NS_WelsaTec"), "KaioEssence", "ClientOnCustomEquipmentActivated", self.characterBody.gameObject);
                        }
                    }
                }
            }

            return true;
        }

        public static KaiokenTransformationState GetKaiokenReference()
        {
            return TransformationBank.FindLoadedTransformation("Kaioken x3") as KaiokenTransformationState;
        }

        /// <summary>
        /// Target of the forwarded command. It calls OnCustomEquipmentActivated again only where
        /// this body has authority, so that call takes the branch that builds the buff.
        /// </summary>
        public static void ClientOnCustomEquipmentActivated(GameObject characterBodyGO)
        {
            CharacterBody characterBody = characterBodyGO.GetComponent<CharacterBody>();
            if (characterBody != null)
            {
                if (characterBody.hasAuthority)
                {
                    OnCustomEquipmentActivated(characterBody.equipmentSlot);

                }
            }
        }
    }
}
