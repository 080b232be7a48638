using UnityEngine;

/// <summary>
/// Hides a serialized field from the inspector.
/// </summary>
public class BudgeHideInInspectorAttribute : PropertyAttribute
{
}
