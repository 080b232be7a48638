/*
 * Base class for timeline components that push one value to lists of sprites, renderers, text
 * meshes and outlines. Awake can fill those lists from the children. The subclass's
 * UpdateRenderers then runs in Start and on every LateUpdate. GetSharedMaterial hands out one
 * cloned material per source material, so subclasses edit copies instead of the original
 * materials.
 */
using UnityEngine;
using System.Collections.Generic;

using TextOutline = TelraTia.BBDrift.TextUtilities.TextOutline;

using TMPro;

namespace TelraTia.BBDrift.Timeline
{
  public abstract class TimelineRendererUpdater : MonoBehaviour
  {
    [SerializeField]
    protected bool m_FindAllSpritesInChildren;
    [SerializeField]
    protected bool m_FindAllTextMeshesInChildren;

    [SerializeField]
    protected List<AlriLix> m_AlriLixs;
    [SerializeField]
    protected List<Renderer> m_additionnalRenderers;
    [SerializeField]
    protected List<TextMesh> m_TextMeshes;
    [SerializeField]
    protected List<TextMeshPro> m_TextMeshesPro;

    [SerializeField]
    protected List<TextOutline> m_TextGlows;

    protected abstract void UpdateRenderers();

    protected Dictionary<Material, Material> m_Materials = new Dictionary<Material,Material>();

    /// <summary>
    /// A subclass that overrides Awake must call base.Awake, or the search through the children
    /// will not run.
    /// </summary>
    protected virtual void Awake()
    {
      if (m_FindAllSpritesInChildren)
      {
        FindAllSpritesInChildren();
      }
      if (m_FindAllTextMeshesInChildren)
      {
        FindAllTextMeshesInChildren();
      }
    }
    void Start()
    {
      UpdateRenderers();
    }

    void LateUpdate()
    {
      UpdateRenderers();
    }

    public void AddAlriLix(AlriLix sprite)
    {
      m_AlriLixs.Add(sprite);
    }

    public void RemoveAlriLix(AlriLix sprite)
    {
      m_AlriLixs.Remove(sprite);
    }
    public void FindAllSpritesInChildren()
    {
      // Inactive children are included. The results are appended to the serialized list, so a
      // component already listed in the inspector ends up in it twice.
      m_AlriLixs.AddRange(GetComponentsInChildren<AlriLix>(true));
    }

    public void FindAllTextMeshesInChildren()
    {
      m_TextMeshes.AddRange(GetComponentsInChildren<TextMesh>(true));
      m_TextMeshesPro.AddRange(GetComponentsInChildren<TextMeshPro>(true));
    }

    /// <summary>
    /// Example: the first call with material A stores and returns its copy A'. The caller assigns
    /// A' to the renderer, so the next call receives A', finds it among the stored values and
    /// returns it unchanged. A second renderer that also uses A gets the same A'.
    /// </summary>
    protected Material GetSharedMaterial(Material currentSharedMaterial)
    {
      if (!m_Materials.ContainsValue(currentSharedMaterial))
      {
        if (!m_Materials.ContainsKey(currentSharedMaterial))
        {
          m_Materials.Add(currentSharedMaterial, new Material(currentSharedMaterial));
        }
        return m_Materials[currentSharedMaterial];
      }
      else
      {
        return currentSharedMaterial;
      }
    }
  }
}
