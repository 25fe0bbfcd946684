using UnityEngine;
using System.Collections.Generic;

public class ParticleScale : MonoBehaviour
{
    float _scale = 1.0f;
    Dictionary<ParticleSystem, float> _startSizes = new Dictionary<ParticleSystem, float>();
    public float scale
    {
        set
        {
            if (_scale != value)
            {
                _scale = value;
                updateScale();
            }
        }
    }

    // Use this for initialization
    void Awake()
    {
        updateScale();
    }

    /// <summary>
    /// Sets each start size to its size when first seen times the scale: setting 2 and then 3
    /// leaves sizes three times the original, and setting 1 brings them back.
    /// </summary>
    void updateScale()
    {
        var pss = transform.GetComponentsInChildren<ParticleSystem>();

        if (pss != null)
        {
            for (int i = 0, iMax = pss.Length; i < iMax; i++)
            {
                float size;
                if (!_startSizes.TryGetValue(pss[i], out size)) _startSizes[pss[i]] = size = pss[i].startSize;
                pss[i].startSize = size * _scale;
            }
        }
    }

}
