using System;
using BepInEx;
using NS_KingModUtilities;
using NS_WelsaTec;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

// Plays the plug-in's host, BepInEx and the game, as far as the plug-in needs them.
public static class Host
{
    private static bool s_pluginsLoaded;

    // As BepInEx would: KingModUtilities, then WelsaTec, once the other mods have loaded their transformations.
    public static void LoadPlugins()
    {
        if (s_pluginsLoaded)
        {
            return;
        }

        s_pluginsLoaded = true;
        GameObject manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        LoadPlugin<MainPlugin>(manager);
        TransformationBank.LoadTransformation(new KaiokenTransformationState("Kaioken x3", 1.0f, 0.6f, 0.4f));
        LoadPlugin<WelsaTecMainPlugin>(manager);
    }

    private static void LoadPlugin<T>(GameObject manager) where T : BaseUnityPlugin, new()
    {
        BepInPlugin plugin = (BepInPlugin)Attribute.GetCustomAttribute(typeof(T), typeof(BepInPlugin));
        Console.WriteLine("[BepInEx] Loading [" + plugin.Name + " " + plugin.Version + "]");
        manager.AddComponent<T>();
    }

    // As the game would: a new single-player run on a new stage, with its camera.
    public static void StartRun(string sceneName = "golemplains")
    {
        LoadPlugins();
        Object.Destroy(Run.instance ? Run.instance.gameObject : null);
        RoR2Application.isInSinglePlayer = true;
        new GameObject("Run").AddComponent<Run>();
        SceneManager.LoadScene(sceneName);
        new GameObject(sceneName).AddComponent<Stage>();
        GameObject camera = new GameObject("SceneCamera");
        camera.AddComponent<PostProcessLayer>();
        camera.AddComponent<CameraRigController>().sceneCam = camera.AddComponent<Camera>();
    }

    public static CharacterBody SpawnBody(string name, TeamIndex team, Vector3 position)
    {
        GameObject bodyObject = new GameObject(name) { layer = LayerIndex.entityPrecise.intVal };
        bodyObject.transform.position = position;
        bodyObject.AddComponent<TeamComponent>().teamIndex = team;
        bodyObject.AddComponent<Rigidbody>();
        bodyObject.AddComponent<RigidbodyMotor>();
        bodyObject.AddComponent<EntityStateMachine>();
        bodyObject.AddComponent<Collider>();
        HurtBox hurtBox = bodyObject.AddComponent<HurtBox>();
        hurtBox.healthComponent = bodyObject.AddComponent<HealthComponent>();
        hurtBox.hurtBoxGroup = bodyObject.AddComponent<HurtBoxGroup>();
        return bodyObject.AddComponent<CharacterBody>();
    }

    // The player's body also has an inventory, an equipment slot and KingModUtilities' handlers.
    public static CharacterBody SpawnPlayer()
    {
        CharacterBody body = SpawnBody("Player", TeamIndex.Player, Vector3.zero);
        body.gameObject.AddComponent<Inventory>();
        body.gameObject.AddComponent<EquipmentSlot>();
        body.gameObject.AddComponent<BonusStatHandler>();
        body.gameObject.AddComponent<NetworkHandler>();
        body.gameObject.AddComponent<TransformationHandler>();
        return body;
    }

    // The body takes up the equipment and uses it through its slot.
    public static bool UseEquipment(CharacterBody body, string equipmentName)
    {
        body.equipmentSlot.equipmentIndex = EquipmentCatalog.FindEquipmentIndex(equipmentName);
        return body.equipmentSlot.ExecuteIfReady();
    }

    // As the game's inventory would: an icon of the item, hovered so that its tooltip is open.
    public static TooltipController HoverItemIcon(ItemIndex itemIndex)
    {
        GameObject iconObject = new GameObject("ItemIcon");
        ItemIcon icon = iconObject.AddComponent<ItemIcon>();
        icon.tooltipProvider = iconObject.AddComponent<TooltipProvider>();
        icon.SetItemIndex(new ItemIcon.SetItemIndexArgs { newItemIndex = itemIndex });
        return TooltipController.SetTooltip(new GameObject("EventSystem").AddComponent<MPEventSystem>(), icon.tooltipProvider);
    }

    public static void Step(float seconds)
    {
        for (int frame = 0; frame < Math.Round(seconds / 0.02f); frame++)
        {
            Engine.Step(0.02f);
        }
    }
}
