/*
 * Abstract dashboard panel. Subclasses must set up and clear their UI, and toggling is optional.
 */
using UnityEngine;

namespace TelraTia.BBDrift.DebugDashboard
{
public abstract class SubDashboard : MonoBehaviour 
{
	public abstract void SetupUI();
    public abstract void ClearUI();
    public virtual void OnToggle( bool isOn ){}
}
}
