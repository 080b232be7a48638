/*
 * Builds and drives a barrier wall drawn with a LineRenderer. On init, line points are loaded from
 * entity data, subdivided into evenly spaced points, shifted into world space and pushed to the
 * renderer, and the wall is switched on with its collider enabled and the on profile and line
 * colour applied. Activate switches it off again, fires every linked Triggerable and disables the
 * collider. In between, the float overload of UpdateLineColor lets a caller paint a partial on/off
 * split along the line. OnRemoved empties the line so the next init rebuilds it from data.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Common;

public class BarrierWall : GameEntityExpandable
{
    #region constants

    /// <summary>
    /// Format for per-point data keys, filled with a zero-based index (LINE_POSITION0,
    /// LINE_POSITION1 and so on); CheckForLocalData reads them in that order.
    /// </summary>
    public const string LINE_RENDERER_POSITION_KEY = "LINE_POSITION{0}";

    private const string BARRIER_ON_PROFILEID = "Barrier_On";
    private const string BARRIER_OFF_PROFILEID = "Barrier_Off";

    private const float COLOR_GRADIENT_DIFFERENCE = 0.001f;
    /// <summary>
    /// Number of spacing steps across the whole line; SubdividePoints divides the total line length
    /// by it to get the spacing between new points.
    /// </summary>
    private const int TOTAL_DIVIDED_POINTS = 20;

    #endregion

    #region variables

    [Space]
    [SerializeField]
    private FadeOnTrigger m_FadeTrigger;

    [Header("Line Renderer")]
    [SerializeField]
    private LineRenderer m_LineRenderer;
    [SerializeField]
    private List<Vector3> m_LinePositions = new List<Vector3>();

    [Header("Triggers")]
    [SerializeField]
    private List<Triggerable> m_Triggerables = new List<Triggerable>();

    /// <summary>
    /// One Gradient instance reused by both UpdateLineColor overloads; its keys are replaced on
    /// each call before it is assigned to the renderer.
    /// </summary>
    private Gradient gradient = new Gradient();
    private Color32 m_BarrierOnColor = new Color32(246, 124, 129, 255);
    private Color32 m_BarrierOffColor = new Color32(104, 242, 253, 255);

    #endregion

    #region getters/setters

    public GameEntity WallEntity
    {
        get { return this; }
    }

    #endregion

    #region special methods

    /// <summary>
    /// Switches the wall to its off state, undoing what InternalInit turned on; each Triggerable
    /// receives this wall as the source.
    /// </summary>
    public void Activate()
    {
        m_ColorRampInitializer.SetProfile(BARRIER_OFF_PROFILEID, false);

        UpdateLineColor(false);

        for (int i = 0; i < m_Triggerables.Count; i++)
        {
            m_Triggerables[i].Trigger(this);
        }

        m_Collider.enabled = false;
    }

    #endregion

    #region implemented methods

    public void CheckForLocalData()
    {
        // Reads LINE_POSITION0, LINE_POSITION1 and so on, and stops at the first index whose
        // lookup is null, so stored points must use contiguous indices from zero and anything
        // after a gap is not read.
        int i = 0;

        List<Vector3> savedLinePos = new List<Vector3>();

        while (true)
        {
            object returnVal = Data[(string.Format(LINE_RENDERER_POSITION_KEY, i))];

            if (returnVal != null)
            {
                // Unboxing cast: a stored value that is not a Vector3 throws here.
                Vector3 pos = (Vector3)returnVal;
                savedLinePos.Add(pos);
            }
            else
            {
                break;
            }

            i++;
        }

        // When no point is stored, the serialized m_LinePositions stay in use.
        if (savedLinePos.Count > 0)
        {
            m_LinePositions = savedLinePos;
        }
    }

    public void SetLinePositions()
    {
        if (m_LineRenderer == null)
        {
            return;
        }

        // Each point is shifted by the wall's world position, turning local offsets into world
        // coordinates; the list itself is overwritten, so afterwards it holds world positions.
        for (int i = 0; i < m_LinePositions.Count; i++)
        {
            // The last point also gets MIN_VELOCITY_TRANSFER added to its z.
            if (i == m_LinePositions.Count - 1)
            {
                m_LinePositions[i] = new Vector3(m_LinePositions[i].x + transform.position.x,
                                        m_LinePositions[i].y + transform.position.y,
                                        m_LinePositions[i].z + transform.position.z + MIN_VELOCITY_TRANSFER);
            }
            else
            {
                m_LinePositions[i] = m_LinePositions[i] + transform.position;
            }
        }

        m_LineRenderer.positionCount = m_LinePositions.Count;
        m_LineRenderer.SetPositions(m_LinePositions.ToArray());
    }

	public void UpdateLineColor(bool barrierOn)
	{
        GradientColorKey colorKey;

        if (barrierOn)
        {
            colorKey = new GradientColorKey(m_BarrierOnColor, 0f);
        }
        else
        {
            colorKey = new GradientColorKey(m_BarrierOffColor, 0f);
        }

        // A single colour key makes the whole line one solid colour.
        gradient.SetKeys(new GradientColorKey[] { colorKey }, new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f) });

        m_LineRenderer.colorGradient = gradient;
	}

	public void UpdateLineColor(float ratio)
	{
        GradientColorKey[] colorKey = new GradientColorKey[4];

		// Ratios close to 0 and 1 give a solid on or solid off line. Otherwise the off colour
		// starts at 1 - ratio and the on colour ends COLOR_GRADIENT_DIFFERENCE earlier, giving a
		// near-hard edge: for ratio 0.25 the line is on-coloured up to 0.749 and off-coloured from
		// 0.75 to the end.
		if (Mathf.Approximately(ratio, 0f))
		{
			colorKey[0] = new GradientColorKey(m_BarrierOnColor, 0f);
			colorKey[1] = new GradientColorKey(m_BarrierOnColor, 0.5f);
			colorKey[2] = new GradientColorKey(m_BarrierOnColor, 0.5f);
			colorKey[3] = new GradientColorKey(m_BarrierOnColor, 1f);
		}
        else if (!Mathf.Approximately(ratio, 1f))
		{
			colorKey[0] = new GradientColorKey(m_BarrierOnColor, 0f);
			colorKey[1] = new GradientColorKey(m_BarrierOnColor, 1f - (ratio + COLOR_GRADIENT_DIFFERENCE));
			colorKey[2] = new GradientColorKey(m_BarrierOffColor, 1f - ratio);
			colorKey[3] = new GradientColorKey(m_BarrierOffColor, 1f);
		}
		else
		{
			colorKey[0] = new GradientColorKey(m_BarrierOffColor, 0f);
			colorKey[1] = new GradientColorKey(m_BarrierOffColor, 0.5f);
			colorKey[2] = new GradientColorKey(m_BarrierOffColor, 0.5f);
			colorKey[3] = new GradientColorKey(m_BarrierOffColor, 1f);
		}

		gradient.SetKeys(colorKey, new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f) });

		m_LineRenderer.colorGradient = gradient;
	}

    public override void OnRemoved()
    {
        base.OnRemoved();

        if (m_LineRenderer != null)
        {
            m_LineRenderer.positionCount = 0;
        }

        // With the serialized list now empty, a later InternalInit can only get line points from
        // Data.
        m_LinePositions.Clear();
    }

    protected override void InternalInit()
    {
        // Order matters: points are loaded in local space, subdivided while still local, and only
        // then shifted to world space and sent to the renderer.
        CheckForLocalData();
        SubdividePoints();
        SetLinePositions();

        // A stored width replaces the serialized m_Width before FillCenter runs.
        if (Data[EXPANDABLE_WIDTH_KEY] != null)
        {
            m_Width = (int)Data[EXPANDABLE_WIDTH_KEY];
        }

        FillCenter();
        m_Collider.enabled = true;

        m_ColorRampInitializer.SetProfile(BARRIER_ON_PROFILEID, false);

        UpdateLineColor(true);

        if (m_FadeTrigger != null)
        {
            // The fade trigger's sprite list is rebuilt from m_CenterPieces after FillCenter, then
            // the trigger is reset.
            m_FadeTrigger.Sprites.Clear();

            for (int i = 0; i < m_CenterPieces.Count; i++)
            {
                m_FadeTrigger.Sprites.Add(m_CenterPieces[i]);
            }

            m_FadeTrigger.ResetTrigger();
        }
    }

    #endregion

    #region private methods

    /// <summary>
    /// Subdive points so that the turn at the corner is smooth
    /// </summary>
    private void SubdividePoints()
	{
		// If we do not have enough, no point in subdividing
		if (m_LinePositions.Count < 2)
		{
			return;
		}

        #region store length of each subsection and total length

        // store length of each subsection
        // store total length
        List<Vector3> subsections = new List<Vector3>();
		float totalMagnitude = 0;

		// store the magnitude of each subsection into a list
		for (int i = 1; i < m_LinePositions.Count; i++)
		{
			Vector3 dif = m_LinePositions[i] - m_LinePositions[i - 1];
			subsections.Add(dif);
			totalMagnitude += dif.magnitude;
		}

		// store the tiny length between each new point as the total length of all points / our total amount of points
		float curLength = totalMagnitude / TOTAL_DIVIDED_POINTS;

        #endregion

        // Worked example: one 10-unit segment gives totalMagnitude 10 and curLength 0.5, so
        // totalPoints is 10 / 0.5 - 2 = 18. The j loop then runs from 1 to 17 and adds points 0.5
        // through 8.5 units along, before the end point at 10. Every input point is kept; new
        // points only go between them.
        List<Vector3> newPoints = new List<Vector3>();
		newPoints.Add(m_LinePositions[0]);

		for (int i = 1; i < m_LinePositions.Count; i++)
		{
            // total number of points in this subsection should be the total length / subsection length
            // there are no points at m_LinePositions[i - 1] or m_LinePositions[i]
            // so we must take out 2 points in the total num of points calculation
            float totalPoints = subsections[i - 1].magnitude / curLength - 2;

			Vector3 nextPoint = subsections[i - 1].normalized;

			// A zero-length segment adds nothing here: its totalPoints is negative, or NaN when
			// the whole line has zero length, so the comparison fails at once.
			for (int j = 1; j < totalPoints; j++)
			{
				Vector3 newPos = m_LinePositions[i - 1] + nextPoint * curLength * j;
				newPoints.Add(newPos);
			}

			newPoints.Add(m_LinePositions[i]);
		}

		// The list now holds the subdivided points in the same local space as the input.
		m_LinePositions = newPoints;
	}

    #endregion
}
