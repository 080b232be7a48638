// Stand-in for HedgehogTeam.EasyTouch (EasyTouch touch SDK): the namespace the game names; the game calls none of its members.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class EasyTouch : MonoBehaviour
    {
    }
}
