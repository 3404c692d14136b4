/*
 * Loads the item mod's assets. PopulateAssets first loads the embedded asset bundle into
 * LocalAssetBundle and the sound bank, then fills every public sprite, material and prefab field
 * by asset name from that bundle. The KaioEssence, SenzuBean and TrainingWeight definition methods
 * read these fields, so they get the loaded assets only after PopulateAssets has run.
 */
using RoR2;
using UnityEngine;
using NS_KingModUtilities;

namespace NS_WelsaTec
{
    public static class WelsaTecAssets
    {
        public static AssetBundle LocalAssetBundle;

        public static UnityEngine.Sprite Img_DiosHead, Img_KaioEssence, Img_SenzuBean, Img_TrainingWeight, Tex_DioHead;
        public static Material COL_KaioEssence, Mat_DiosHead;
        public static GameObject KaioEssence_Aura, DiosHead, KaioEssence, SenzuBean, TrainingWeight, ZaWarudoEffect;

        public static void PopulateAssets()
        {
            MainPlugin.DebugLog("WelsaTecAssets::PopulateAssets() Started!");

            // The bundle must be assigned here before LoadAllAssetsFromAssetBundle runs, because
            // every LoadAsset call reads it.
            AssetLoader.LoadAssetBundle("WelsaTec.items_assetbundle", ref LocalAssetBundle);
            AssetLoader.LoadSoundBank("WelsaTec.items_soundbank.bnk");

            LoadAllAssetsFromAssetBundle();

            MainPlugin.DebugLog("WelsaTecAssets::PopulateAssets() Complete!");
        }

        /// <summary>
        /// Each field is filled from the asset with the same name, so renaming an asset in the
        /// bundle requires renaming the string here too.
        /// </summary>
        private static void LoadAllAssetsFromAssetBundle()
        {
            AssetLoader.LoadAsset(ref Img_DiosHead, "Img_DiosHead", LocalAssetBundle);
            AssetLoader.LoadAsset(ref Img_KaioEssence, "Img_KaioEssence", LocalAssetBundle);
            AssetLoader.LoadAsset(ref Img_SenzuBean, "Img_SenzuBean", LocalAssetBundle);
            AssetLoader.LoadAsset(ref Img_TrainingWeight, "Img_TrainingWeight", LocalAssetBundle);
            AssetLoader.LoadAsset(ref Tex_DioHead, "Tex_DioHead", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_KaioEssence, "COL_KaioEssence", LocalAssetBundle);
            AssetLoader.LoadAsset(ref Mat_DiosHead, "Mat_DiosHead", LocalAssetBundle);
            AssetLoader.LoadAsset(ref KaioEssence_Aura, "KaioEssence_Aura", LocalAssetBundle);
            AssetLoader.LoadAsset(ref DiosHead, "DiosHead", LocalAssetBundle);
            AssetLoader.LoadAsset(ref KaioEssence, "KaioEssence", LocalAssetBundle);
            AssetLoader.LoadAsset(ref SenzuBean, "SenzuBean", LocalAssetBundle);
            AssetLoader.LoadAsset(ref TrainingWeight, "TrainingWeight", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ZaWarudoEffect, "ZaWarudoEffect", LocalAssetBundle);
        }
    }
}
