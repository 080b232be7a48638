// The boot scene, the game's first, as the start loads it. Unity instantiates a scene's objects when it loads it; the
// scene is not in this repository, so its objects are built in code. The start plays it, and the tests take it from
// here.
using System;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Configs;
using TelraTia.UnityIAP;
using UnityEngine;

namespace BBDrift.Scenes
{
    public static class BootScene
    {
        /// <summary>
        /// The boot scene's objects: the flow first, then the services the menus find in the scene, and the two cameras
        /// (the main one with the effect that freezes the frame); and the screens' prefabs, which the flow loads.
        /// </summary>
        public static FlowManager Build()
        {
            Prefabs.RegisterScreens();
            FlowManager flow = new GameObject("FlowManager").AddComponent<FlowManager>();
            UnityEngine.Object.DontDestroyOnLoad(flow.gameObject);
            foreach (Type service in new[] { typeof(AudioManager), typeof(TouchManager), typeof(Store), typeof(TelraTia.BBDrift.FTUX.FTUXManager), typeof(MissionDataManager), typeof(TelraTia.BBDrift.Common.ReferenceCounter),
                typeof(BudgeInternetReachability), typeof(TelraTia.MoreApps.MoreAppsManager), typeof(StoreConfigDataManager), typeof(SwrveComponent) })
            {
                // A test may have woken one already.
                if (UnityEngine.Object.FindObjectOfType(service) == null)
                {
                    UnityEngine.Object.DontDestroyOnLoad(new GameObject(service.Name).AddComponent(service).gameObject);
                }
            }
            var cameras = new GameObject("CameraManager");
            UnityEngine.Object.DontDestroyOnLoad(cameras);
            cameras.SetActive(false);
            Camera main = Prefabs.Child<Camera>(cameras, "MainCamera");
            main.tag = "MainCamera";
            PlayerScene.SetField(main.gameObject.AddComponent<PostProcessEffect>(), "m_Camera", main);
            Prefabs.Fill(main.GetComponent<PostProcessEffect>());
            Camera gui = new GameObject("GUICamera").AddComponent<Camera>();
            gui.transform.SetParent(cameras.transform);
            gui.gameObject.layer = LayerMask.NameToLayer("GUI");
            gui.orthographic = true;
            gui.orthographicSize = 960f;
            // Far enough back to frame what the menus bring closer to it (the nav bar comes 50 units closer).
            gui.transform.position = new Vector3(0f, 0f, -1000f);
            CameraManager manager = cameras.AddComponent<CameraManager>();
            PlayerScene.SetField(manager, "m_MainCamera", main);
            PlayerScene.SetField(manager, "m_GUICamera", gui);
            cameras.SetActive(true);
            return flow;
        }
    }
}
