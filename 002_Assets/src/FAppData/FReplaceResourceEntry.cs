/*
 * Three plain records: old and new texture names, old and new material names, and a transform
 * index with a colour and a root object. Each constructor only copies its arguments into public
 * fields.
 */
using UnityEngine;

public class FReplaceTextureEntry {
	public string OldTexture;
	public string NewTexture;

	public FReplaceTextureEntry(string oldTexture, string newTexture) {
		OldTexture = oldTexture;
		NewTexture = newTexture;
	}
}

public class FReplaceMaterialEntry {
	public string OldMaterial;
	public string NewMaterial;

	public FReplaceMaterialEntry(string oldMaterial, string newMaterial) {
		OldMaterial = oldMaterial;
		NewMaterial = newMaterial;
	}
}

public class FTransformColorEntry {
	public int TransformIndex;
	public Color TransformColor;
	public GameObject Root;

	public FTransformColorEntry(int transformIndex, Color transformColor, GameObject root) {
		TransformIndex = transformIndex;
		TransformColor = transformColor;
		Root = root;
	}
}
