/*
 * Implements string-named enumerations as classes whose members are public static instances. Each
 * constructed instance registers itself in a static list keyed by its runtime type. An instance's
 * name is found lazily by reflection as the name of the static field holding it, and string
 * conversion in both directions goes through that name. Values gives a per-type list with
 * duplicate names removed, built once on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Attaches a Type to a field; the attribute only stores the type it is given.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class TypeSafeEnumAttribute : PropertyAttribute
{
    public readonly Type Type;

    public TypeSafeEnumAttribute(Type type)
    {
        Type = type;
    }
}

public class TypeSafeEnum
{
    private string m_Value;
    private static Dictionary<Type, List<TypeSafeEnum>> m_Values = new Dictionary<Type, List<TypeSafeEnum>>();
    private static Dictionary<Type, List<TypeSafeEnum>> m_DistinctValues = new Dictionary<Type, List<TypeSafeEnum>>();

    protected TypeSafeEnum()
    {
        // Registration is keyed by GetType(), so a subclass instance is listed under its own type,
        // not under TypeSafeEnum.
        if (!m_Values.ContainsKey(GetType()))
        {
            m_Values.Add(GetType(), new List<TypeSafeEnum>());
        }

        m_Values[GetType()].Add(this);
    }

    public List<TypeSafeEnum> Values
    {
        get
        {
            InitializeDistinctValues();
            return m_DistinctValues[GetType()];
        }
    }

    public string Value
    {
        get
        {
            // An empty result is not cached, so a name looked up while its static field is still
            // null is retried on the next access.
            if (string.IsNullOrEmpty(m_Value))
            {
                m_Value = GetValue();
            }

            return m_Value;
        }
    }

    public override string ToString()
    {
        return Value;
    }

    public static implicit operator string(TypeSafeEnum typeSafeEnum)
    {
        return typeSafeEnum.Value;
    }

    public static implicit operator TypeSafeEnum(string value)
    {
        return ImplicitOperator(value);
    }

    public static TypeSafeEnum ImplicitOperator(string value)
    {
        TypeSafeEnum typeSafeEnum;
        // Searches every registered type, so a name shared by two types resolves to the last match
        // met in the scan; no match throws InvalidCastException.
        if (TryGetValue(value, out typeSafeEnum))
        {
            return typeSafeEnum;
        }

        throw new InvalidCastException();
    }

    public static T CastedImplicitOperator<T>(string value) where T : TypeSafeEnum
    {
        T typeSafeEnum;
        if (TryGetCastedValue(value, out typeSafeEnum))
        {
            return typeSafeEnum;
        }

        throw new InvalidCastException();
    }

    protected string GetValue()
    {
        var value = string.Empty;
        // Only public static fields, inherited ones included, whose type is TypeSafeEnum or a
        // subclass are checked; the first whose value equals this instance supplies the name,
        // otherwise an empty string is returned.
        var fields = GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        for (var i = 0; i < fields.Length; i++)
        {
            if (fields[i].FieldType.IsSubclassOf(typeof(TypeSafeEnum)) || fields[i].FieldType == typeof(TypeSafeEnum))
            {
                if (fields[i].GetValue(null) != null && fields[i].GetValue(null).Equals(this))
                {
                    value = fields[i].Name;
                    break;
                }
            }
        }

        return value;
    }

    protected static bool TryGetValue(string value, out TypeSafeEnum typeSafeEnum)
    {
        var result = false;
        typeSafeEnum = null;
        for (int i = 0; i < m_Values.Values.Count; i++)
        {
            List<TypeSafeEnum> values = m_Values.Values.ElementAt(i);
            for (int j = 0; j < values.Count; j++)
            {
                if (values[j].Value == value)
                {
                    typeSafeEnum = values[j];
                    result = true;
                }
            }
        }

        return result;
    }

    protected static bool TryGetCastedValue<T>(string value, out T typeSafeEnum) where T : TypeSafeEnum
    {
        typeSafeEnum = null;
        var weits = typeof(T);
        // Only instances whose exact runtime type is T are searched, and the first name match is
        // returned.
        if (m_Values.ContainsKey(weits))
        {
            List<TypeSafeEnum> values = m_Values[weits];
            for (var i = 0; i < values.Count; i++)
            {
                if (values[i].Value == value)
                {
                    typeSafeEnum = (T)values[i];
                    return true;
                }
            }
        }

        return false;
    }

    private void InitializeDistinctValues()
    {
        if (!m_DistinctValues.ContainsKey(GetType()))
        {
            // For each pair with the same name the earlier instance is removed from the copy, so
            // the last one is kept: instances named X, Y, X give Y, X.
            var distinctTypeSafeEnumValues = new List<TypeSafeEnum>(m_Values[GetType()]);
            for (var i = 0; i < m_Values[GetType()].Count - 1; i++)
            {
                for (var j = i + 1; j < m_Values[GetType()].Count; j++)
                {
                    if (m_Values[GetType()][i].ToString() == m_Values[GetType()][j].ToString())
                    {
                        distinctTypeSafeEnumValues.Remove(m_Values[GetType()][i]);
                    }
                }
            }

            // Cached per type after the first call, so instances created later do not appear in
            // Values.
            m_DistinctValues.Add(GetType(), distinctTypeSafeEnumValues);
        }
    }
}
