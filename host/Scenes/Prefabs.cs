// The prefabs of the screens, built in code as the assets hold them (the assets are not in this repository): each
// serialized part the screen's code reads gets a blank object of its own. The start and the tests build them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TelraTia.BBDrift;
using TelraTia.BBDrift.BossLeaderboard;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Crate;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Timeline;
using TelraTia.BBDrift.Utilities.Cameras;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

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
        /// part, a text for a text, a short timeline for a director); the parts of the given types are filled too.
        /// </summary>
        public static T Fill<T>(T component, params Type[] filledParts) where T : Component
        {
            for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    Type part = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    bool isPart = part == typeof(GameObject) || typeof(Component).IsAssignableFrom(part) || typeof(IList).IsAssignableFrom(field.FieldType);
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
            Component component = child.AddComponent(type);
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
                Fill(component);
            }
            return component;
        }
    }
}
