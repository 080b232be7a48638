/*
 * Builds a horizontal, wall-like destructible of adjustable width from a left end cap, a run of
 * cloned filler pieces and a right end cap, and swaps their sprites as health falls. InternalInit
 * clones the fillers and sizes the box collider through FillCenter, then applies damage sprites.
 * Hits and destruction call SetSprites again, which picks a state for each piece from health; when
 * the filler state is empty, it bursts and destroys the fillers. OnRemoved destroys the clones and
 * empties m_CenterPieces, so the next InternalInit starts with no fillers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    public class GameEntityExpandable : GameEntityDestructible
    {
        public enum eOrientation
        {
            Vertical,
            Horizontal
        }

        /// <summary>
        /// Entity data key whose int value, when present, replaces the serialized width on init.
        /// </summary>
        protected const string EXPANDABLE_WIDTH_KEY = "EXPANDABLE_WIDTH_KEY";

        private const string BREAK_WALL_PARTICLE_KEY = "Particles/OnDestroyed/WallParticles";

        [SerializeField]
        protected eOrientation m_Orientation;
        [SerializeField]
        protected AlriLix m_LeftOrBotEndCap;
        [SerializeField]
        protected AlriLix m_OverlayLeftOrBotEndCap;
        [SerializeField]
        protected AlriLix m_RightOrTopEndCap;
        [SerializeField]
        protected AlriLix m_OverlayRightOrBTopEndCap;
        [SerializeField]
        protected AlriLix m_CenterFillerPiece;

        /// <summary>
        /// Each state list runs from undamaged at index 0 to most damaged at the last index;
        /// SetSprites maps the health ratio onto this range.
        /// </summary>
        [SerializeField]
        protected List<string> m_LeftOrBotEndCapStates = new List<string>();
        [SerializeField]
        protected List<string> m_RightOrTopEndCapStates = new List<string>();
        /// <summary>
        /// A null or empty name at the level SetSprites picks makes the fillers burst into
        /// particles and be destroyed instead of switching sprite.
        /// </summary>
        [SerializeField]
        protected List<string> m_CenterFillerPieceStates = new List<string>();
        [SerializeField]
        protected string m_OnDestroyedParticles = BREAK_WALL_PARTICLE_KEY;
        /// <summary>
        /// Number of filler pieces FillCenter clones between the end caps.
        /// </summary>
        [SerializeField]
        [Range(1, 10)]
        protected int m_Width = 1;
        /// <summary>
        /// When true, the collider is sized to also cover the caps' outer halves; see FillCenter.
        /// </summary>
        [SerializeField]
        protected bool m_IncludeExtentsInCollider = true;

        /// <summary>
        /// Runtime clones of m_CenterFillerPiece owned by this entity: created in FillCenter,
        /// destroyed in OnRemoved or when the filler state is empty.
        /// </summary>
        protected List<AlriLix> m_CenterPieces = new List<AlriLix>();

        protected override void InternalInit()
        {
            // Read before FillCenter so the clone count and collider size use the saved width.
            if (Data[EXPANDABLE_WIDTH_KEY] != null)
            {
                m_Width = (int)Data[EXPANDABLE_WIDTH_KEY];
            }
            m_Collider.enabled = true;
            FillCenter();
            m_ProgressionRamp.ResetProgressionRamp();
            base.InternalInit();
            SetSprites();

            // OnDestroyEntity hides the overlay caps, so a reused entity shows them again here.
            if (m_OverlayLeftOrBotEndCap != null)
            {
                m_OverlayLeftOrBotEndCap.gameObject.SetActive(true);
            }
            if (m_OverlayRightOrBTopEndCap != null)
            {
                m_OverlayRightOrBTopEndCap.gameObject.SetActive(true);
            }
        }

        public override void OnRemoved()
        {
            m_FlashInit = false;
            m_Sprites.Clear();
            // Each clone releases the texture references it loaded in FillCenter before being
            // destroyed; clearing the list keeps the next FillCenter from adding to destroyed
            // entries.
            for (int i = 0; i < m_CenterPieces.Count; ++i)
            {
                AtlasReference atlasReference = m_CenterPieces[i].GetComponent<AtlasReference>();
                if (atlasReference != null)
                {
                    atlasReference.UnloadTextureReferences();
                }
                Destroy(m_CenterPieces[i].gameObject);
            }
            m_CenterPieces.Clear();
            base.OnRemoved();
        }

        public override void OnDestroyEntity(Vector2 velocity, Vector2 contactPoint)
        {
            // Base handling runs first, then the overlays are hidden and the sprites refreshed for
            // the health left.
            base.OnDestroyEntity(velocity, contactPoint);
            if (m_OverlayLeftOrBotEndCap != null)
            {
                m_OverlayLeftOrBotEndCap.gameObject.SetActive(false);
            }
            if (m_OverlayRightOrBTopEndCap != null)
            {
                m_OverlayRightOrBTopEndCap.gameObject.SetActive(false);
            }
            SetSprites();
        }

        protected void SetSprites()
        {
            float hitRatio = m_HealthComponent.Ratio;
            // Worked: with 5 states and a Ratio of 0.5, (1 - 0.5) * 4 = 2 picks the middle state;
            // Ratio 1 picks index 0 and Ratio 0 the last; the int cast truncates, so 0.3 * 4 = 1.2
            // gives index 1.
            int target = (int)((1 - hitRatio) * (m_LeftOrBotEndCapStates.Count - 1));
            string spriteName = m_LeftOrBotEndCapStates[target];
            // SwitchSprite is called only when the name differs from the one shown.
            if (spriteName != m_LeftOrBotEndCap.CurrentSprite)
            {
                m_LeftOrBotEndCap.SwitchSprite(spriteName);
            }

            target = (int)((1 - hitRatio) * (m_RightOrTopEndCapStates.Count - 1));
            spriteName = m_RightOrTopEndCapStates[target];
            if (spriteName != m_RightOrTopEndCap.CurrentSprite)
            {
                m_RightOrTopEndCap.SwitchSprite(spriteName);
            }

            target = (int)((1 - hitRatio) * (m_CenterFillerPieceStates.Count - 1));
            spriteName = m_CenterFillerPieceStates[target];

            // Each filler spawns a pooled break particle at its position, releases its textures
            // and is destroyed; the list is then cleared so later calls find no fillers.
            if (string.IsNullOrEmpty(spriteName))
            {
                for (int i = 0; i < m_CenterPieces.Count; ++i)
                {
                    GameObject particleObject = RoadObjectPool.GetParticleSystem(m_OnDestroyedParticles);
                    if (particleObject != null)
                    {
                        SelfCleaningParticleSystem pSystem = particleObject.GetComponent<SelfCleaningParticleSystem>();
                        if (pSystem != null)
                        {
                            pSystem.Play(m_OnDestroyedParticles);
                            particleObject.transform.position = m_CenterPieces[i].transform.position;
                        }
                    }
                    AtlasReference atlasReference = m_CenterPieces[i].GetComponent<AtlasReference>();
                    if (atlasReference != null)
                    {
                        atlasReference.UnloadTextureReferences();
                    }
                    Destroy(m_CenterPieces[i].gameObject);
                }
                m_CenterPieces.Clear();
            } else
            {
                // Every filler is switched together, so checking the first one stands for the
                // whole run.
                if (m_CenterPieces[0].CurrentSprite != spriteName)
                {
                    for (int i = 0; i < m_CenterPieces.Count; ++i)
                    {
                        m_CenterPieces[i].SwitchSprite(spriteName);
                    }
                }
            }
        }

        /// <summary>
        /// Sprites are refreshed after the base hit handling, so they reflect the Ratio it leaves.
        /// </summary>
        protected override void OnHit(float amount)
        {
            base.OnHit(amount);
            SetSprites();
        }

        /// <summary>
        /// Lays the wall out in local space, starting at the left cap's right edge.
        /// </summary>
        protected void FillCenter()
        {
            float spriteWidth = 0;
            float oddOffset = 0;
            if (m_Orientation == eOrientation.Horizontal)
            {
                // oddOffset is the left cap's right edge: its local x plus half its rendered
                // width.
                oddOffset = m_LeftOrBotEndCap.transform.localPosition.x + m_LeftOrBotEndCap.MeshRenderer.bounds.extents.x;
                for (int i = 0; i < m_Width; ++i)
                {
                    AlriLix filler = Instantiate(m_CenterFillerPiece);
                    
                    // Texture references are loaded only in play mode; OnRemoved and SetSprites
                    // unload them.
                    if (Application.isPlaying)
                    {
                        AtlasReference atlasReference = filler.GetComponent<AtlasReference>();
                        if (atlasReference != null)
                        {
                            atlasReference.LoadTextureReferences();
                        }
                    }

                    // The width is measured once, from the first clone's renderer bounds, and
                    // reused for every filler.
                    if (spriteWidth == 0)
                    {
                        spriteWidth = filler.MeshRenderer.bounds.extents.x * 2;
                    }

                    m_CenterPieces.Add(filler);
                    filler.transform.parent = transform;
                    filler.transform.localScale = m_CenterFillerPiece.transform.localScale;
                    // Worked: with oddOffset 0.5, spriteWidth 1 and m_Width 3, fillers sit at x 1,
                    // 2 and 3, end to end after the left cap.
                    filler.transform.localPosition = Vector3.right * ((spriteWidth * i) + (spriteWidth / 2f) + oddOffset);
                }

                Vector3 rightCap = m_RightOrTopEndCap.transform.localPosition;
                float rightCapOffset = m_RightOrTopEndCap.MeshRenderer.bounds.extents.x;
                // The right cap keeps its y and moves so its left edge meets the last filler;
                // continuing the example with a cap half-width of 0.5, it lands at 3 + 0.5 + 0.5 =
                // 4.
                m_RightOrTopEndCap.transform.localPosition = Vector3.right * ((spriteWidth * m_Width) + oddOffset + rightCapOffset) + Vector3.up * rightCap.y;

                BoxCollider2D bc = m_Collider as BoxCollider2D;
                // Continuing the example, colliderWidth is 3 + 1 = 4 and colliderCenterDist is 3 +
                // 2 = 5; m_IncludeExtentsInCollider picks 5, otherwise 4. The right cap's
                // half-width is used for both caps.
                float colliderWidth = (spriteWidth * m_Width) + (rightCapOffset * 2);
                float colliderCenterDist = (spriteWidth * m_Width) + (rightCapOffset * 4);
                bc.size = new Vector2(m_IncludeExtentsInCollider ? colliderCenterDist : colliderWidth, bc.size.y);
                // xOffset is (5 / 2) - 0.5 = 2 in the example, whichever size was picked.
                float xOffset = (colliderCenterDist / 2) - oddOffset;
                bc.offset = new Vector2(xOffset, bc.offset.y);
           
                // The health bar anchor takes the collider's x offset and keeps its own y and z.
                if (m_HealthBarAnchor != null)
                {
                    rightCap = m_HealthBarAnchor.transform.localPosition;
                    rightCap.x = xOffset;
                    m_HealthBarAnchor.transform.localPosition = rightCap;
                }
            }
            else if (m_Orientation == eOrientation.Vertical)
            {
                Debug.LogError("Sorry you need to implement the vertical version of this yourself...");
            }
        }
    }
}
