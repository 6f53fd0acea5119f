/*
 * Turns a numeric AI code into a new personality object. The code is looked up in a map of
 * template names that is built on first use. The named asset is loaded from Resources under
 * personalityTemplatesPath and then instantiated, so changes to the result leave the loaded
 * template alone.
 */
using System;
using System.Collections.Generic;
using PotionExplosionRulez;
using UnityEngine;

public class AIPersonalityFactory
{
    public const string personalityTemplatesPath = "ScriptableObjects/AIPersonalities/";

    private static Dictionary<int, string> _aiPersonalityCodeMap;
    public static Dictionary<int, string> AIPersonalityCodeMap
    {
        get
        {
            // Built once on first read. Codes can share a template name: THEDIRTYPLACE and
            // TheNightmareRoom01 both name the same asset.
            if (_aiPersonalityCodeMap == null)
            {
                _aiPersonalityCodeMap = new Dictionary<int, string>();
                _aiPersonalityCodeMap.Add((int)InternalAI.THEDIRTYPLACE, "Tobias");
                _aiPersonalityCodeMap.Add((int)InternalAI.THEUNDERBELLY, "Renata");
                _aiPersonalityCodeMap.Add((int)InternalAI.TheNightmareRoom01, "Tobias");
            }
            return _aiPersonalityCodeMap;
        }
    }

    public static AIPersonalityInstance PersonalityForAICode(int aiCode)
    {
        if (AIPersonalityCodeMap.ContainsKey(aiCode))
        {
            // Carga el template y lo copia.
            AIPersonalityInstance template = UnityEngine.Resources.Load<AIPersonalityInstance>(personalityTemplatesPath + _aiPersonalityCodeMap[aiCode]);
            AIPersonalityInstance instance = UnityEngine.Object.Instantiate< AIPersonalityInstance >(template);
            return instance;
        }

        // Codes absent from the map yield null, so callers must check the result.
        return null;
    }
}
