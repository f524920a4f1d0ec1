using UnityEngine;

//! @brief Component that animates the UV offset of all textures in a specific material on the attached renderer
/*!
    Example usage:
 
    @code
     [Some GameObject with a Renderer where the material has multiple layers, or has shaders that use
     either/both Main texture and Bump texture, can then run this:]
     
     gameObject.AddComponent(typeof(FAnimateUVOffset));
     
     FAnimateUVOffset anim = gameObject.GetComponent<FAnimateUVOffset>();
     
     anim.MaterialIndex = 0; // using the material at materials[0]
     anim.UVAnimationRate = new Vector2(0.0f, 0.5f); // half a unit per second
     anim.Textures = new string[] { karrayOfProperties }; // only need these if the shader offset properties are NOT "_MainTex" and "_BumpMap"
     anim.Animate = true;
     anim.AnimSpeed = 1.0f;
    @endcode
 
*/
public class FAnimateUVOffset : MonoBehaviour
{
    public int MaterialIndex;

    public Vector2 UVAnimationRate = new Vector2(0.0f, 1.0f);
    public string[] Textures = new string[] { "_MainTex", "_BumpMap" };

    public bool Animate = true;
    public float AnimSpeed = 1.0f;

    protected Vector2 mUVOffset = Vector2.zero;

    public FAnimateUVOffset()
    {
    }

    //! @brief Late update that performs moving the UV offset on all textures listed in Textures
    private void LateUpdate()
    {
        if (!Animate)
        {
            return;
        }

        // Example: a rate of (0, 0.5) at speed 1 and 60 fps adds about 0.0083 to y each frame.
        // This runs before the renderer check, so the offset keeps advancing while the renderer is
        // hidden.
        mUVOffset += AnimSpeed * UVAnimationRate * Time.deltaTime;

        // Wrapping by a whole 10 units keeps the float small and precise. A repeating texture
        // samples the same way after a whole-unit shift.
        if (mUVOffset.x > 10.0f)
            mUVOffset.x -= 10.0f;
        if (mUVOffset.y > 10.0f)
            mUVOffset.y -= 10.0f;
        if (mUVOffset.x < -10.0f)
            mUVOffset.x += 10.0f;
        if (mUVOffset.y < -10.0f)
            mUVOffset.y += 10.0f;

        if (!GetComponent<Renderer>().enabled)
        {
            return;
        }

        // An index outside the renderer's material array is skipped silently.
        if (MaterialIndex < 0 ||
            MaterialIndex >= GetComponent<Renderer>().materials.Length)
        {
            return;
        }

        if (Textures == null)
        {
            return;
        }

        for (int i = 0; i < Textures.Length; i++)
        {
            // Renderer.materials gives this renderer its own material instances, so the shared
            // material is left unchanged.
            GetComponent<Renderer>().materials[MaterialIndex].SetTextureOffset(Textures[i], mUVOffset);
        }
    }
}
