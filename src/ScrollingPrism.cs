/*
 * Sprite item that a scroll controller moves and recycles. Initialize places and styles it, and
 * UpdateScrolling translates it by the units it is given. When its renderer is no longer seen by
 * any camera, it passes itself to BecameInvisible so the owner can respawn it.
 */
using System;
using UnityEngine;
using TelraTia.BBDrift.Scrolling;

[RequireComponent(typeof(AlriLix))]
public class ScrollingPrism : ScrollingItem
{
    #region Fields

    [SerializeField]
    private AlriLix m_Sprite = null;

    private Vector2 m_SpawnWidth;
    private Vector3 m_SpawnPosition;

    #endregion Fields

    #region Properties

    public Action<ScrollingPrism> BecameInvisible { get; set; }

    #endregion

    #region Unity Callbacks

    void OnBecameInvisible()
    {
        if (BecameInvisible != null)
        {
            BecameInvisible(this);
        }
    }

    #endregion Unity Callbacks

    #region Public Methods

    public void Initialize(Vector3 position, float scale, float alpha, Vector2 speedModifier)
    {
        transform.position = position;

        // random
        var direction = UnityEngine.Random.value > 0.5f ? scale : -scale;
        // Mirrors the sprite horizontally at random. Only x can turn negative, so the visible size
        // is unchanged.
        transform.localScale = new Vector3(direction, scale, 1f);

        if (m_Sprite == null)
        {
            m_Sprite = GetComponent<AlriLix>();
        }

        // The colour is a struct copy, so the new alpha only takes effect once it is written back
        // below.
        var color = m_Sprite.color;
        color.a = alpha;

        m_Sprite.color = color;

        ScrollSpeedModifier = speedModifier;
    }

    public override void UpdateScrolling(Vector2 units)
    {
        transform.Translate(units);
    }

    #endregion Public Methods
}
