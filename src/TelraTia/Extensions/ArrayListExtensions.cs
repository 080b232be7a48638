/*
 * Converts a non-generic ArrayList to a typed List, or to a comma-separated string built from each
 * element's ToString.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace TelraTia.Extensions
{
    public static class ArrayListExtensions
    {
        private static int CSV_STRING_BUILDER_CAPACITY = 1024;

        public static List<T> ToList<T>(this ArrayList arrayList)
        { 
            List<T> list = new List<T>(arrayList.Count);
            
            // The foreach casts each element to T, so an element of another type throws
            // InvalidCastException partway through, after earlier items were already added.
            foreach(T item in arrayList)
            {
                list.Add(item);
            }

            return list;
        }

        public static string ToCSV(this ArrayList list)
        {
            // By default, List and Array don't override the ToString method(through JSONUtility), so I decided to create a simple one.

            StringBuilder element = new StringBuilder(CSV_STRING_BUILDER_CAPACITY);

            // Zero elements give an empty string and one gives its text. Three give "a,b,c": the
            // loop appends the first Count-1 items, each followed by a comma, and the last is
            // added without one. A null element throws on ToString.
            if(list.Count == 1)
            {
                element.Append(list[0].ToString());
            }
            else
            {
                for(int i = 0; i < list.Count - 1; i++)
                {
                    element.Append(list[i].ToString());
                    element.Append(',');
                }

                if(list.Count > 1)
                {
                    element.Append(list[(list.Count - 1)].ToString());
                }
            }

            return element.ToString();
        }
    }
}
