using UnityEngine;

public class ParticleScale : MonoBehaviour
{
    float _scale = 1.0f;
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
    /// This multiplies the current start sizes by the new value, not by its ratio to the old one.
    /// Setting 2 and then 3 leaves sizes six times the original.
    /// </summary>
    void updateScale()
    {
        var pss = transform.GetComponentsInChildren<ParticleSystem>();

        if (pss != null)
        {
            for (int i = 0, iMax = pss.Length; i < iMax; i++)
            {
                pss[i].startSize *= _scale;
            }
        }
    }

}
