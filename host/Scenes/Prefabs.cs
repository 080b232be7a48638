// The prefabs of the screens, built in code as the assets hold them (the assets are not in this repository): each
// serialized part the screen's code reads gets a blank object of its own. The start and the tests build them.
using System;
using System.Collections;
using System.Reflection;
using TelraTia.BBDrift;
using TelraTia.BBDrift.GameOver;
using TelraTia.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace BBDrift.Scenes
{
    /// <summary>The parts of prefabs: children with a component, timelines, and blank parts for what is left unset.</summary>
    public static class Prefabs
    {
        public static void SetField(object target, string name, object value)
        {
            PlayerScene.SetField(target, name, value);
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            return PlayerScene.Add<T>(parent, name);
        }

        /// <summary>
        /// A prefab as an asset holds it: active, under an inactive holder, so that its copies wake; like an asset it
        /// outlives the scenes.
        /// </summary>
        public static T Prefab<T>(string name) where T : Component
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            return Child<T>(holder, name);
        }

        public static PlayableDirector Director(GameObject parent, string name, float length, DirectorWrapMode mode = DirectorWrapMode.Hold)
        {
            PlayableDirector director = Child<PlayableDirector>(parent, name);
            director.playOnAwake = false;
            director.extrapolationMode = mode;
            director.playableAsset = PlayerScene.Timeline(length);
            return director;
        }

        /// <summary>
        /// Gives each serialized part of the component that is still empty an object of its own (a child with the
        /// part, a text for a text, a short timeline for a director, a blank material, a sprite of a blank atlas); the parts of the given types are filled too.
        /// </summary>
        public static T Fill<T>(T component, params Type[] filledParts) where T : Component
        {
            for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    Type part = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    bool isPart = part == typeof(GameObject) || part == typeof(Material) || typeof(Component).IsAssignableFrom(part) || typeof(IList).IsAssignableFrom(field.FieldType);
                    if (isPart && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.GetValue(component) is null or Array { Length: 0 })
                    {
                        field.SetValue(component, Part(field.FieldType, component.gameObject, field.Name, filledParts));
                    }
                }
            }
            return component;
        }

        private static object Part(Type type, GameObject parent, string name, Type[] filledParts)
        {
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(Material))
            {
                return new Material(Shader.Find(name));
            }
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            if (type == typeof(GameObject))
            {
                return child;
            }
            if (type == typeof(Transform))
            {
                return child.transform;
            }
            if (type == typeof(TMP_Text))
            {
                type = typeof(TextMeshPro);
            }
            if (type == typeof(Renderer))
            {
                type = typeof(MeshRenderer);
            }
            if (typeof(BoundedText).IsAssignableFrom(type))
            {
                TextMeshPro text = child.AddComponent<TextMeshPro>();
                if (type == typeof(BoundedText))
                {
                    TextMeshProBoundedText bounded = child.AddComponent<TextMeshProBoundedText>();
                    SetField(bounded, "m_TextMeshPro", text);
                    return bounded;
                }
            }
            if (type == typeof(AlriLix) || typeof(MultiColorRamp).IsAssignableFrom(type) || type == typeof(MultiColorRampInitilizer))
            {
                child.AddComponent<MeshFilter>();
                child.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(name));
            }
            Component component = child.AddComponent(type);
            if (component is AlriLix sprite)
            {
                SetField(sprite, "m_AtlasData", Atlas(name, "Sprite", "FlatLV1_Grayscale", "FlatLV2_Grayscale", "LevelHighlight_Easy", "LevelHighlight_Medium", "LevelHighlight_Hard"));
            }
            if (component is MultiColorRamp || component is MultiColorRampInitilizer)
            {
                SetField(component, "m_RampData", ScriptableObject.CreateInstance<MultiColorRampData>());
            }
            if (component is Renderer renderer)
            {
                renderer.sharedMaterial = new Material(Shader.Find(name));
            }
            if (component is PlayableDirector director)
            {
                director.playOnAwake = false;
                director.playableAsset = PlayerScene.Timeline(0.5f);
            }
            if (Array.IndexOf(filledParts, type) >= 0)
            {
                Fill(component, filledParts);
            }
            return component;
        }

        /// <summary>A sprite atlas holding the named sprites, each a blank quad.</summary>
        public static AlriLixAtlasData Atlas(string name, params string[] sprites)
        {
            var holder = new GameObject("Atlases");
            holder.SetActive(false);
            AlriLixAtlasData atlas = Child<AlriLixAtlasData>(holder, name);
            var resolution = new AtlasDataResolution(1f);
            foreach (string sprite in sprites)
            {
                atlas.Sprites.Add(sprite);
                resolution.SpriteDataList.Add(sprite, new SpriteData { name = sprite, vertices = new Vector3[4], uvs = new Vector2[4], indices = new[] { 0, 1, 2 } });
            }
            atlas.Resolutions.Add(resolution);
            return atlas;
        }

        /// <summary>
        /// The continue popup's prefab, with its backup panels, and the portraits of the characters in the resources
        /// bundle.
        /// </summary>
        public static void RegisterContinuePopup()
        {
            foreach (CarUtilities.eCars car in Enum.GetValues(typeof(CarUtilities.eCars)))
            {
                string asset = car.ToString().EnumToAssetName();
                StandIn.RegisterBundleAsset("bumblebee_resources.unity3d", "CharacterSelect_" + asset + "Data", Atlas(asset, "CharacterSelect_0", "CharacterSelect_1").gameObject);
            }

            GameOverContinuePopupView popup = Prefab<GameOverContinuePopupView>("GameOverContinue");
            var panels = new BackupCharacterPanel[3];
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i] = Child<BackupCharacterPanel>(popup.gameObject, "Backup" + i);
                SetField(panels[i], "m_SelectButton", Fill(Child<TelraTia.BBDrift.FTUXUIButton>(panels[i].gameObject, "Select")));
                Fill(panels[i]);
                panels[i].transform.Find("m_CharacterPortrait").gameObject.AddComponent<TelraTia.BBDrift.Common.WorldSpaceMask>();
            }
            SetField(popup, "m_CharacterPanels", panels);
            Fill(popup, typeof(TelraTia.BBDrift.ContinueFTUXHandler), typeof(TelraTia.BBDrift.CircleTransitionManager), typeof(ScaleToAspectRatio));
            StandIn.RegisterResource("Prefabs/Views/GAME_OVER_CONTINUE", popup.gameObject);
        }
    }
}
