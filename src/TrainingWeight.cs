/*
 * Implements the Training Weight lunar item. Each held copy first applies a fixed stat penalty,
 * and then, while the holder is in combat, builds up a training value that grows a stat bonus
 * until it is complete. OnItemUpdate is driven with the current item count and Time.deltaTime. It
 * resizes two parallel static lists to that count, advances training for at most three unfinished
 * copies, and keeps per-copy debuff and buff bundles on the BonusStatHandler in step. Further
 * hooks add Form Mastery experience per item and keep the item's tooltip body text in step with
 * the live training progress. A reset delegate clears all of this shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RoR2;
using R2API;
using R2API.Utils;
using NS_KingModUtilities;
using On.RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace NS_WelsaTec
{
    public class TrainingWeight
    {
        // Runtime based Values
        static List<float> s_currentTrainingValues = new List<float>();
        /// <summary>
        /// Parallel to s_currentTrainingValues: index i marks whether copy i has reached
        /// s_maxTrainingValue. Both lists always grow and shrink together, at the end.
        /// </summary>
        static List<bool> s_currentValuesTrained = new List<bool>();
        /// <summary>
        /// Ticks in OnItemUpdate and triggers a full rebuild of the buff bundles once per second
        /// instead of every frame.
        /// </summary>
        static readonly Timer s_updateTrainingBuffTimer = new Timer(1.0f);

        // Static Values

        public static void ResetCurrentTrainingValues()
        {
            s_currentValuesTrained.Clear();
            s_currentTrainingValues.Clear();
        }

        const string s_bsbName = "TrainingWeightBonus";
        /// <summary>
        /// Index 2 gives "TrainingWeightBonus2". Each copy owns its own bundle, so copies can be
        /// added or removed one by one.
        /// </summary>
        static string GetBSBName(int idx) { return s_bsbName + idx; }

        const string s_bsbNameDebuff = "TrainingWeightBonusDebuff";
        static string GetBSBNameDebuff(int idx) { return s_bsbNameDebuff + idx; }


        /// <summary>
        /// A 30% penalty per copy. The full bonus is 30 × s_gainBonusMult = 45%.
        /// </summary>
        const float s_statPercentModifier = 30.0f; // %0-100+ (Post mult) | (Loss Debuff, Constant)
        /// <summary>
        /// Seconds of in-combat time a copy needs to finish training (eight minutes), because
        /// training advances by Time.deltaTime.
        /// </summary>
        const float s_maxTrainingValue = 480.0f;

        const float s_gainBonusMult = 1.5f; // x1+ (Buff Gain Mult, bonus influenced by mult)

        private const int s_trainingLimit = 3; // 0-int.max (Max items trainable at once)
        #region ValueCalculations

        /// <summary>
        /// Exact equality is reliable here because OnItemUpdate clamps the value to
        /// s_maxTrainingValue, which lands it exactly on the maximum once it would overshoot.
        /// </summary>
        private static bool IsTrainingComplete(int idx)
        {
            return s_currentTrainingValues[idx] == s_maxTrainingValue;
        }

        /// <summary>
        /// Returns 0 for an index outside the list, so callers can pass stale indexes without
        /// throwing. For example, 120 of 480 gives 0.25.
        /// </summary>
        private static float GetTrainingCompleteRatio(int idx)
        {
            if(idx >= 0 && idx < s_currentTrainingValues.Count)
            {
                return s_currentTrainingValues[idx] / s_maxTrainingValue;
            }

            return 0.0f;
        }
        #endregion

        #region ItemDef
        /// <summary>
        /// Besides building the ItemDef, this subscribes the reset, experience and tooltip hooks,
        /// so none of them run until this method has been called. The stored description token is
        /// the simple text; the live complex text reaches players only through the tooltip
        /// overrides.
        /// </summary>
        public static ItemDef CreateCustomItemDef()
        {
            ItemDef myItemDef = ScriptableObject.CreateInstance(typeof(ItemDef)) as ItemDef;
            myItemDef.name = TrainingWeight.CreateName();

            myItemDef.pickupIconSprite = WelsaTecAssets.Img_TrainingWeight;
            myItemDef.pickupModelPrefab = WelsaTecAssets.TrainingWeight;
            myItemDef.loreToken = TrainingWeight.CreateItemLore();
            myItemDef.descriptionToken = TrainingWeight.CreateItemSimpleDescription();
            myItemDef.pickupToken = TrainingWeight.CreateItemSimpleDescription();
            myItemDef.nameToken = TrainingWeight.CreateNameToken();

            ItemTierDef myItemTierDef = Addressables.LoadAssetAsync<ItemTierDef>("RoR2/Base/Common/LunarTierDef.asset").WaitForCompletion();
            // The tier is set through its private backing field, using the lunar tier def loaded
            // synchronously from Addressables.
            Reflection.SetFieldValue(myItemDef, "_itemTierDef", myItemTierDef);

            MainPlugin.s_delegate_ResetStaticCharacterValues += ResetCurrentTrainingValues;

            TransformationHandler.s_onTransformationExpGain_Delegate += OnTransformationExpGain_Hook;

            ItemIcon.SetItemIndex_SetItemIndexArgs += ItemIcon_SetItemIndex_SetItemIndexArgs_Hook;
            TooltipController.SetTooltipProvider += TooltipController_SetTooltipProvider_Hook;
            TooltipController.LateUpdate += TooltipController_LateUpdate_Hook;
            RefreshItemComplexDescription();

            return myItemDef;
        }

        /// <summary>
        /// Matches by internal name rather than by item index.
        /// </summary>
        private static bool IsTrainingWeightItem(ItemIndex itemIndex)
        {
            ItemDef itemDef = ItemCatalog.GetItemDef(itemIndex);
            return itemDef != null && itemDef.name == TrainingWeight.CreateName();
        }

        /// <summary>
        /// Prefers the icon's own tooltipProvider reference and falls back to a component on the
        /// same object; returns null for a null icon.
        /// </summary>
        private static RoR2.UI.TooltipProvider GetItemTooltipProvider(RoR2.UI.ItemIcon icon)
        {
            if (icon == null)
            {
                return null;
            }

            if (icon.tooltipProvider != null)
            {
                return icon.tooltipProvider;
            }

            return icon.GetComponent<RoR2.UI.TooltipProvider>();
        }

        // ItemIcon.SetItemIndex already starts fetching tooltip text during inventory/layout updates.
        // Hooking immediately afterward keeps the specialized Training Weight body text in sync
        // before the tooltip system builds the tooltip.
        private static void ItemIcon_SetItemIndex_SetItemIndexArgs_Hook(On.RoR2.UI.ItemIcon.orig_SetItemIndex_SetItemIndexArgs orig, RoR2.UI.ItemIcon self, RoR2.UI.ItemIcon.SetItemIndexArgs args)
        {
            orig(self, args);

            var tooltipProvider = GetItemTooltipProvider(self);
            if (tooltipProvider == null)
            {
                return;
            }

            // Icons that now show a Training Weight are cached so later refreshes can reach them.
            // An icon that switched to another item has its override cleared and is dropped from
            // the cache, so it stops showing Training Weight text.
            if (IsTrainingWeightItem(args.newItemIndex))
            {
                s_inventoryIcons.AddElementUnique(self);
                ApplyTrainingWeightTooltip(self, CreateItemComplexDescription());
            }
            else
            {
                int itemIdx = s_inventoryIcons.FindFirstElementIndex((RoR2.UI.ItemIcon x) => x == self);
                if (itemIdx != -1)
                {
                    tooltipProvider.overrideBodyText = null;
                    s_inventoryIcons.RemoveElement(itemIdx);
                }
            }
        }

        private static void TooltipController_SetTooltipProvider_Hook(On.RoR2.UI.TooltipController.orig_SetTooltipProvider orig, RoR2.UI.TooltipController self, RoR2.UI.TooltipProvider provider)
        {
            // Newly activated tooltips must receive the fresh body text before the original
            // tooltip layout code runs so sizing and display are based on the correct string.
            if (provider != null)
            {
                var itemIcon = provider.GetComponent<RoR2.UI.ItemIcon>();
                if (itemIcon != null && IsTrainingWeightItem(itemIcon.itemIndex))
                {
                    provider.overrideBodyText = CreateItemComplexDescription();
                }
            }

            orig(self, provider);
        }

        private static void TooltipController_LateUpdate_Hook(On.RoR2.UI.TooltipController.orig_LateUpdate orig, RoR2.UI.TooltipController self)
        {
            orig(self);

            // The tooltip owner can repopulate the Training Weight name/body through its own
            // update path. Reapplying the generated description here keeps the visible tooltip
            // in sync with the current internal training state.
            if (self.owner == null || self.owner.currentTooltipProvider == null || self.bodyLabel == null)
            {
                return;
            }

            // Only tooltips whose provider sits on an icon holding a Training Weight are touched.
            // Both the provider override and the already laid-out label are rewritten every frame
            // after the original update.
            var itemIcon = self.owner.currentTooltipProvider.GetComponent<RoR2.UI.ItemIcon>();
            if (itemIcon == null || !IsTrainingWeightItem(itemIcon.itemIndex))
            {
                return;
            }
            
            self.owner.currentTooltipProvider.overrideBodyText = CreateItemComplexDescription();
            self.bodyLabel.text = CreateItemComplexDescription();
        }

        /// <summary>
        /// Sets the provider's override and then rewrites the body label of every open tooltip,
        /// across all MPEventSystem instances, whose current provider is this one.
        /// </summary>
        private static void ApplyTrainingWeightTooltip(RoR2.UI.ItemIcon icon, string bodyText)
        {
            var tooltipProvider = GetItemTooltipProvider(icon);
            if (tooltipProvider == null)
            {
                return;
            }

            tooltipProvider.overrideBodyText = bodyText;

            // Update any already-created tooltip showing this exact provider so the
            // user doesn't need to leave and re-enter hover to see the latest body text.
            if (RoR2.UI.MPEventSystem.readOnlyInstancesList == null)
            {
                return;
            }

            foreach (var eventSystem in RoR2.UI.MPEventSystem.readOnlyInstancesList)
            {
                if (eventSystem == null || eventSystem.currentTooltipProvider != tooltipProvider || eventSystem.currentTooltip == null || eventSystem.currentTooltip.bodyLabel == null)
                {
                    continue;
                }

                eventSystem.currentTooltip.bodyLabel.text = bodyText;
            }
        }
        #endregion
        public static string CreateName()
        {
            return "TrainingWeight";
        }

        public static string CreateNameToken()
        {
            return "Training Weight";
        }

        /// <summary>
        /// With the constants shown, the text reads "Lose 30% ... gain an additional 45%". It is
        /// followed by one progress line for each copy still in training, then the trained count
        /// and the training limit.
        /// </summary>
        public static string CreateItemComplexDescription()
        {
            string retStr =
                "Lose " + s_statPercentModifier.ToString("n0") + "% of your total " +
                MainPlugin.ColorText("Damage, Attack Speed & Movement Speed", "#C7B96A") +
                " but gain an additional " + (s_statPercentModifier * s_gainBonusMult).ToString("n0") + "%" +
                " over time whilst in combat. \n" +
                "Increases " + MainPlugin.ColorText("Form Mastery Exp", "#FF5400") + " gain by "
                + KingUtil.MultToPercent(s_expGainMultPerItem).ToString("n0") + "%. \n";

            // buffInfoStr starts as null; C# string concatenation treats null as empty, so the
            // first += works. A null or blank result means no copy is in training, and the
            // "Current:" block is left out.
            string buffInfoStr = null;
            for(int i = 0; i < s_currentTrainingValues.Count; i++)
            {
                if(!s_currentValuesTrained[i])
                {
                    // For example, copy 1 at 240 of 480 gives a ratio of 0.5, shown as that ratio
                    // passed through MultToPercent.
                    buffInfoStr += "[" + i + "] : " + MainPlugin.ColorText(KingUtil.MultToPercent(GetTrainingCompleteRatio(i)).ToString("n0") + "% \n", "#03f4fc");
                }
            }

            if(!string.IsNullOrWhiteSpace(buffInfoStr))
            {
                retStr += "Current: \n" + buffInfoStr;
            }

            retStr += 
                "Trained: " + MainPlugin.ColorText(GetCompletedTrainedItems().ToString(), "#03f4fc") + "\n" +
                MainPlugin.ColorText("Only " + s_trainingLimit + " " + CreateNameToken() + "s can be trained at a time.", "#999999");

            return retStr;
        }

        /// <summary>
        /// Scan inventory for stale Training Weight tooltips, clear their body text, and remove them
        /// from the cached list. This keeps visible tooltips in sync when the Training Weight leaves
        /// the inventory without requiring a manual hover refresh.
        /// </summary>
        public static void RefreshItemComplexDescription()
        {
            // Each pass removes at most one null or non-Training-Weight icon and then rescans from
            // the start, since removing an entry shifts the indexes after it. The loop ends on the
            // first pass that finds nothing to remove.
            bool completed = false;
            while(!completed)
            {
                int itemToRemove = -1;
                for(int i = 0; i < s_inventoryIcons.GetCount(); i++)
                {
                    if(s_inventoryIcons.AccessElement(i) == null)
                    {
                        itemToRemove = i;
                        break;
                    }
                    else
                    {
                        if(!IsTrainingWeightItem(s_inventoryIcons.AccessElement(i).itemIndex))
                        {
                            var provider = GetItemTooltipProvider(s_inventoryIcons.AccessElement(i));
                            if (provider != null)
                            {
                                // Clear the stale override so the next tooltip open cannot
                                // resurrect the removed Training Weight description.
                                provider.overrideBodyText = null;
                            }

                            itemToRemove = i;
                            break;
                        }
                    }
                }

                if(itemToRemove != -1)
                {
                    s_inventoryIcons.RemoveElement(itemToRemove);
                }
                else
                {
                    completed = true;
                }
            }

            // The description is built once and then applied to every remaining cached icon.
            string bodyText = CreateItemComplexDescription();
            // Apply after the stale-item sweep so every still-valid Training Weight icon
            // uses the same final body text for this refresh pass.
            for(int i = 0; i < s_inventoryIcons.GetCount(); i++)
            {
                ApplyTrainingWeightTooltip(s_inventoryIcons.AccessElement(i), bodyText);
            }
        }

        public static string CreateItemSimpleDescription()
        {
            return
                "Lose a portion of your total " +
                MainPlugin.ColorText("Stats", "#C7B96A") +
                " but gain additional bonus " + MainPlugin.ColorText("Stats", "#C7B96A") + " over time whilst in combat. \n" +
                "Increases " + MainPlugin.ColorText("Form Mastery Exp", "#FF5400") + " gain. \n" +
                MainPlugin.ColorText("Only " + s_trainingLimit + " " + CreateNameToken() + "s can be trained at a time.", "#999999");
        }

        public static string CreateItemLore()
        {
            return "\"Yup! Kami told me to. It was part of my training. It's not much different than Master Roshi's style. You wear a big turtle shell to gain strength. It's pretty much the same principle here.\" - Goku";
        }

        /// <summary>
        /// Counts the copies whose training has finished; the count can only fall when list entries
        /// are removed.
        /// </summary>
        public static int GetCompletedTrainedItems()
        {
            int retInt = 0;
            foreach(bool isTrained in s_currentValuesTrained)
            {
                if(isTrained)
                {
                    retInt += 1;
                }
            }

            return retInt;
        }

        /// <summary>
        /// Training counts only in combat and never in the stage named "bazaar".
        /// </summary>
        public static bool CanTrain(CharacterBody characterBody)
        {
            return
                !characterBody.outOfCombat &&
                !MainPlugin.IsInStage("bazaar");
        }

        /// <summary>
        /// New copies start untrained at zero progress, appended at the end.
        /// </summary>
        private static void AddTrainableValues()
        {
            s_currentTrainingValues.Add(0f);
            s_currentValuesTrained.Add(false);
        }

        /// <summary>
        /// Removes from the end of both lists, so the most recently added copies lose their
        /// progress first.
        /// </summary>
        private static void RemoveTrainableValues()
        {
            s_currentTrainingValues.RemoveAt(s_currentTrainingValues.Count - 1);
            s_currentValuesTrained.RemoveAt(s_currentValuesTrained.Count - 1);
        }

        // Handles logic for overflowing item counts, as well as handling lunar item logic.
        public static void OnItemUpdate(CharacterBody characterBody, int itemCount)
        {
            if(characterBody != null)
            {
                // Returns at once when the inventory holds an InvadingDoppelganger item, so no
                // training, penalty or bonus is updated.
                if(characterBody.inventory != null && characterBody.inventory.GetItemCount(RoR2Content.Items.InvadingDoppelganger) > 0)
                {
                    return;
                }

                // Inform training state if itemCount is not 0
                // Do logic surrounding itemCount mismatch
                // Do logic surrounding buff setting by training state
                BonusStatHandler statHandler = characterBody.GetComponent<BonusStatHandler>();
                if(statHandler != null)
                {
                    // On a count change, the bundles are reconciled against the old list length.
                    // Indexes below itemCount keep or gain bundles, and those at or above it lose
                    // theirs. The lists are resized only afterwards, so new copies get their
                    // bundles on a later call.
                    if(itemCount != s_currentTrainingValues.Count)
                    {
                        CheckTrainingDebuffs(statHandler, itemCount);
                        CheckTrainingBuffs(statHandler, itemCount);

                        int itemCountMismatch = itemCount - s_currentTrainingValues.Count;
                        
                        if(itemCountMismatch > 0)
                        {
                            for(int i = 0; i < itemCountMismatch; i++)
                            {
                                AddTrainableValues();
                            }
                        }
                        else if(itemCountMismatch < 0)
                        {
                            // On the stage named "moon2", a lower count doesn't shrink the lists,
                            // so the stored progress survives until the count changes again
                            // elsewhere.
                            if(MainPlugin.IsInStage("moon2") == false)
                            {
                                for (int i = 0; i < Mathf.Abs(itemCountMismatch); i++)
                                {
                                    RemoveTrainableValues();
                                }
                            }
                        }

                        // This call stops here, so the buff timer doesn't tick during a count
                        // change.
                        return;
                    }
                    else
                    {
                        if (itemCount > 0 && CanTrain(characterBody))
                        {
                            int trainCount = 0;
                            // Finished copies are skipped without using up a slot. For example,
                            // with 5 copies and copy 0 finished, copies 1, 2 and 3 advance, and
                            // copy 4 waits.
                            for (int i = 0; i < itemCount; i++)
                            {
                                if (trainCount < s_trainingLimit)
                                {
                                    if (!s_currentValuesTrained[i])
                                    {
                                        s_currentTrainingValues[i] += Time.deltaTime;
                                        if(MainPlugin.FASTER_TRAINING)
                                        {
                                            // A debug switch. The extra 100 × deltaTime makes a
                                            // copy finish in about 4.75 seconds instead of 480.
                                            s_currentTrainingValues[i] += Time.deltaTime * 100f;
                                        }
                                        s_currentTrainingValues[i] = Mathf.Clamp(s_currentTrainingValues[i], 0, s_maxTrainingValue);

                                        if (IsTrainingComplete(i))
                                        {
                                            s_currentValuesTrained[i] = true;
                                        }

                                        trainCount++;
                                    }
                                }
                            }
                        }

                        // Runs every frame, even out of combat: it makes sure each copy has its
                        // penalty bundle and pushes the updated text to open tooltips.
                        CheckTrainingDebuffs(statHandler, itemCount);
                        RefreshItemComplexDescription();
                    }
                    
                    if(!s_updateTrainingBuffTimer.IsRunning())
                    {
                        s_updateTrainingBuffTimer.Restart();
                    }

                    s_updateTrainingBuffTimer.Update(Time.deltaTime);
                    if(s_updateTrainingBuffTimer.HasElapsed())
                    {
                        CheckTrainingBuffs(statHandler, itemCount);

                        s_updateTrainingBuffTimer.Restart();
                    }
                }
            }
        }

        /// <summary>
        /// A penalty bundle is added once and never rebuilt, because its value doesn't depend on
        /// progress.
        /// </summary>
        private static void CheckTrainingDebuffs(BonusStatHandler bsh, int itemCount)
        {
            for(int i = 0; i < s_currentTrainingValues.Count; i++)
            {
                string bsbName = GetBSBNameDebuff(i);
                if (i < itemCount)
                {
                    if(!bsh.HasBonusStatBundle(bsbName))
                    {
                        ApplyDebuffBonusStats(bsh, bsbName);
                    }
                }
                else
                {
                    if (bsh.HasBonusStatBundle(bsbName))
                    {
                        bsh.RemoveBonusStatBundle(ref bsbName);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the penalty, each bonus bundle in range is rebuilt on every call, so it reflects
        /// the current progress.
        /// </summary>
        private static void CheckTrainingBuffs(BonusStatHandler bsh, int itemCount)
        {
            for (int i = 0; i < s_currentTrainingValues.Count; i++)
            {
                if (i < itemCount)
                {
                    ApplyBonusStats(bsh, i);
                }
                else
                {
                    if (bsh.HasBonusStatBundle(GetBSBName(i)))
                    {
                        string bsbName = GetBSBName(i);
                        bsh.RemoveBonusStatBundle(ref bsbName);
                    }
                }
            }
        }

        private static void ApplyBonusStats(BonusStatHandler bsh, int trainingIndex)
        {
            string bsName = GetBSBName(trainingIndex);
            // The old bundle is removed before a rebuilt one is added under the same name.
            bsh.RemoveBonusStatBundle(ref bsName);

            BonusStatBundle tempBSBundle = new BonusStatBundle(bsName);
            // The bonus rises linearly from 0 to PercentToMult(45) as progress goes from 0 to 480.
            // For example, 120 seconds gives a quarter of that maximum. Finished copies stay at
            // the full amount.
            float bonusAmt = Mathf.Lerp(0f, KingUtil.PercentToMult(s_statPercentModifier * s_gainBonusMult), s_currentTrainingValues[trainingIndex] / s_maxTrainingValue);
            BonusStat tempBonusStat = new BonusStat("damage", 0f, bonusAmt);
            
            tempBSBundle.AddBonusStat(ref tempBonusStat);

            tempBonusStat = new BonusStat("moveSpeed", 0f, bonusAmt);
            tempBSBundle.AddBonusStat(ref tempBonusStat);

            tempBonusStat = new BonusStat("attackSpeed", 0f, bonusAmt);
            tempBSBundle.AddBonusStat(ref tempBonusStat);

            bsh.AddBonusStatBundle(tempBSBundle);
        }

        private static void ApplyDebuffBonusStats(BonusStatHandler bsh, string bsbName)
        {
            BonusStatBundle tempBSBundle = new BonusStatBundle(bsbName);
            // A constant negative multiplier of PercentToMult(30), applied once per copy to
            // damage, move speed and attack speed.
            float debuffAmt = -KingUtil.PercentToMult(s_statPercentModifier);
            BonusStat tempBonusStat = new BonusStat("damage", 0f, debuffAmt);

            tempBSBundle.AddBonusStat(ref tempBonusStat);

            tempBonusStat = new BonusStat("moveSpeed", 0f, debuffAmt);
            tempBSBundle.AddBonusStat(ref tempBonusStat);

            tempBonusStat = new BonusStat("attackSpeed", 0f, debuffAmt);
            tempBSBundle.AddBonusStat(ref tempBonusStat);

            bsh.AddBonusStatBundle(tempBSBundle);
        }

        private const float s_expGainMultPerItem = 0.15f; // x0+ (x1 = 200%ExpGain TransformationState) (Exp gain multiplier, TransformationState)

        /// <summary>
        /// Cache of UI icons currently showing a Training Weight. RefreshItemComplexDescription and
        /// the SetItemIndex hook keep it pruned.
        /// </summary>
        private static DynamicArray<RoR2.UI.ItemIcon> s_inventoryIcons = new DynamicArray<RoR2.UI.ItemIcon>();

        private static void OnTransformationExpGain_Hook(Inventory inventory, ref float expGainMult)
        {
            // The registered item is found by matching its display name token.
            int itemIdx = MainPlugin.s_customItemManager.AccessRegisteredItems().FindFirstElementIndex((RegisteredItem x) => x.itemDef.nameToken == TrainingWeight.CreateNameToken());
            RegisteredItem regItem = MainPlugin.s_customItemManager.AccessRegisteredItems().AccessElement(itemIdx);

            if (regItem != null)
            {
                ItemIndex itemIndex = regItem.itemDef.itemIndex;

                if (inventory != null)
                {
                    int count = inventory.GetItemCountEffective(itemIndex);
                    // Adds 0.15 for each effective copy; for example, two copies raise expGainMult
                    // by 0.30.
                    expGainMult += count * s_expGainMultPerItem;
                }
            }
        }
    }
}
