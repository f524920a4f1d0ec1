/*
 * Two GameObject extensions that pass a per-object action to ApplyFunctionRecursive: one moves
 * every material of an object's Renderer to the transparent diffuse shader, and the other sets the
 * wrap mode of a named clip and plays it on objects whose Animation has that clip.
 */
using UnityEngine;

public static class FGameObjectRecursiveExtensions
{
    public const string cAlphaShaderName = "Transparent/Diffuse";

    public static void SetAlphaShaderRecursive(this GameObject obj)
    {
        // The shader is looked up once per call and shared by every material changed.
        Shader alphaShader = Shader.Find(cAlphaShaderName);
        obj.ApplyFunctionRecursive(child =>
        {
            Renderer renderer = child.GetComponent<Renderer>();
            if (renderer == null)
            {
                return;
            }
            // Renderer.materials gives this renderer its own material instances, so shared
            // materials used elsewhere keep their shader.
            foreach (Material material in renderer.materials)
            {
                material.shader = alphaShader;
            }
        });
    }

    public static void PlayAnimationRecursive(this GameObject obj, string animName, WrapMode wrapMode)
    {
        obj.ApplyFunctionRecursive(child =>
        {
            Animation anim = child.GetComponent<Animation>();
            if (anim == null || anim[animName] == null)
            {
                return;
            }
            anim[animName].wrapMode = wrapMode;
            anim.Play(animName);
        });
    }
}
