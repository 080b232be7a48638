/*
 * Draws a lightning beam between two tesla coils and records which coils it joins.
 * AddReferenceToCoil stores each coil once, then places, orients and stretches the beam between
 * them. LightningDestroyBy tells every other linked coil to drop the beam from its list, then
 * clears the references.
 */
using System.Collections.Generic;
using UnityEngine;
using Common = TelraTia.BBDrift.Common;

public class TeslaCoilLightning : Common.GameEntityCollidable
{
    private const float TEXTURE_SCALE_FACTOR_X = 10f;
    private const float TEXTURE_SCALE_FACTOR_Y = 1f;
    private const float DEPTH = -0.25f;

    private Material m_Material;
    private Vector2 m_Offset;
    private List<TeslaCoilDestructible> m_CoilRef = new List<TeslaCoilDestructible>();

    public List<TeslaCoilDestructible> CoilReferences { get { return m_CoilRef; } }

    public void AddReferenceToCoil(TeslaCoilDestructible coil, TeslaCoilDestructible coil2)
    {
        if (!m_CoilRef.Contains(coil))
        {
            m_CoilRef.Add(coil);
        }
        if (!m_CoilRef.Contains(coil2))
        {
            m_CoilRef.Add(coil2);
        }

        SetLightning(coil.transform.position, coil2.transform.position);
    }

    public void LightningDestroyBy(TeslaCoilDestructible coil)
    {
        for (int i = 0; i < m_CoilRef.Count; i++)
        {
            if (m_CoilRef[i] != coil)
            {
                m_CoilRef[i].DestroyReferenceToLightning(this);
            }
        }
        m_CoilRef.Clear();
    }

    private void SetLightning(Vector3 coil1, Vector3 coil2)
    {
        Vector3 max = coil1;
        if (max.x < coil2.x)
        {
            max = coil2;
        }
        // The beam is centered between the coils and offset by DEPTH along z, with its right axis
        // pointing toward the coil with the larger x.
        Vector3 pos = (coil1 + coil2) / 2f;
        transform.right = (max - pos).normalized;
        transform.position = new Vector3(pos.x, pos.y, pos.z + DEPTH);
        // Dividing by the current x scale and then multiplying by it makes the new x scale equal
        // the coil distance. Coils 4 apart give an x scale of 4, whatever the scale was before.
        float distance = Vector3.Distance(coil1, coil2) / transform.localScale.x;

        transform.localScale = new Vector3(transform.localScale.x * distance, transform.localScale.y, transform.localScale.z);
        m_Material = GetComponentInChildren<MeshRenderer>().material;

        if (m_Material != null)
        {
            float yScale = transform.localScale.y / TEXTURE_SCALE_FACTOR_Y;
            float xScale = transform.localScale.x / TEXTURE_SCALE_FACTOR_X;
            // The value from the y scale goes into the texture's x scale, and the value from the x
            // scale goes into its y scale. A length of 4 with a y scale of 1 gives (1, 0.4).
            m_Material.mainTextureScale = new Vector2(yScale, xScale);
        }
    }
}
