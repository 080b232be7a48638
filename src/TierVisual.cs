/*
 * Represents one tier entry in the events scroller: EventsView reads its text fields and scroll
 * item, applies a color-ramp profile by tier number, and moves its crate renderers to the "GUI"
 * layer for the flying animation and back to "StatDisplay" with the crate at its local origin.
 */
using UnityEngine;
using TMPro;

public class TierVisual : MonoBehaviour
{
	private const string EVENT_RAMP_PROFILE_FORMAT = "Event_Tier_{0}";

	[SerializeField] private BoundedText m_RequirementDescriptionText;
	[SerializeField] private TextMeshPro m_RequirementProgressText;
	[SerializeField] private ScrollDataItem m_ScrollDataItem;
	[SerializeField] private GameObject m_Crate;

	[SerializeField] private MultiColorRampInitilizer m_RampInitializer;

	public BoundedText RequirementDescriptionText
	{
		get { return m_RequirementDescriptionText; }
	}

	public TextMeshPro RequirementProgressText
	{
		get { return m_RequirementProgressText; }
	}

	public ScrollDataItem ScrollDataItem
	{
		get { return m_ScrollDataItem; }
	}

	public void SetRamp(int tier)
	{
		// Tier 3 selects the profile "Event_Tier_3".
		string profile = string.Format(EVENT_RAMP_PROFILE_FORMAT, tier);
		m_RampInitializer.SetProfile(profile, false);
	}

	public void SetCrateLayer()
	{
		if(m_Crate != null)
		{
			int layerIndex = LayerMask.NameToLayer("GUI");
		
			// Passing true includes renderers on inactive children, so hidden parts of the crate
			// change layer as well.
			Renderer[] renderers = m_Crate.GetComponentsInChildren<Renderer>(true);
			for(int i = 0; i < renderers.Length; i++)
			{
				renderers[i].gameObject.layer = layerIndex;
			}
		}
	}

	public void ResetCratePosition()
	{
		if(m_Crate != null)
		{
			// Undoes the flying animation's displacement by returning the crate to its parent's
			// origin.
			m_Crate.transform.localPosition = Vector3.zero;
			
			int layerIndex = LayerMask.NameToLayer("StatDisplay");
			
			Renderer[] renderers = m_Crate.GetComponentsInChildren<Renderer>(true);
			for(int i = 0; i < renderers.Length; i++)
			{
				renderers[i].gameObject.layer = layerIndex;
			}
		}
	}
}
