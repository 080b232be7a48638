// Stand-in for RoboRyanTron.SearchableEnum (Searchable Enum editor add-on): the namespace the game names, with its inspector attribute.
using UnityEngine;

namespace RoboRyanTron.SearchableEnum
{
    public class SearchableEnumAttribute : PropertyAttribute
    {
    }
}
