/*
 * Scene component that applies its AmbientLight colour to RenderSettings on Start and, when
 * destroyed, restores the default captured by the static Init, which is black if Init never ran.
 */
using UnityEngine;

public class FAmbientLight : MonoBehaviour
{
    public Color AmbientLight;

    public static Color DefaultAmbientLight = Color.black;

    public static void Init()
    {
        DefaultAmbientLight = RenderSettings.ambientLight;
    }

	void Start () 
    {
        SetAmbient();
	}

    public void SetAmbient()
    {
        RenderSettings.ambientLight = AmbientLight;
    }

    public void OnDestroy()
    {
        RenderSettings.ambientLight = DefaultAmbientLight;
    }

    public void DimByFactor( float t )
    {
        // Scales the component's own colour, not the current setting, so repeated calls don't
        // compound; t = 0.5 halves every channel.
        RenderSettings.ambientLight = AmbientLight * t;
    }
}
