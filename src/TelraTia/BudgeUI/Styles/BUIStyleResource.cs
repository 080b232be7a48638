using UnityEngine;

namespace TelraTia.BudgeUI.Styles
{
    /// <summary>
    /// Base of the style assets that a stylable BudgeUI element (<see cref="IBUIStylable{T}"/>) takes.
    /// </summary>
    public class BUIStyleResource : ScriptableObject
    {
    }
}
