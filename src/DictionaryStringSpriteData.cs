/*
 * Closes the generic dictionary over string and SpriteData as a concrete type Unity can serialize.
 */
using System;

[Serializable]
public class DictionaryStringSpriteData : AlriLixDictionary<string, SpriteData>{}
