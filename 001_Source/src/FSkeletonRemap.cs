using System.Linq;
using UnityEngine;

/// <summary>
/// Holds a cloned mesh plus the root and bone list taken from the dest skeleton.
/// </summary>
public class FSkeletonRemapInfo
{
	public Mesh RemapMesh;
	public Transform RootBone;
	public Transform[] BoneList;
}

public class FSkeletonRemapPair
{
}

public class FSkeletonRemap
{
	public static FSkeletonRemapInfo GetSkeletonRemap(SkinnedMeshRenderer source, SkinnedMeshRenderer dest)
	{
		return null;
	}
	
	public static FSkeletonRemapInfo CreateSkeletonRemap(SkinnedMeshRenderer source, SkinnedMeshRenderer dest)
	{
		FSkeletonRemapInfo info = new FSkeletonRemapInfo();
		
		// we'll clone the mesh, since C# assigns bone weights directly in vertex structures
		info.RemapMesh = (Mesh)Object.Instantiate(source.sharedMesh);
		
		// Bones are matched by name only.
		info.RootBone = FUtil.FindBone(source.rootBone.name, dest.bones);
		
		// This array has the same length and order as source.bones, so bone weight indices in the
		// cloned mesh still refer to the matching dest bones.
		Transform[] bones = new Transform[source.bones.Length];
		for ( int i = 0; i < source.bones.Length; i++ ) {
			Transform bone = source.bones[i];
			
			// search for bone in dest list
			Transform found = FUtil.FindBone(bone.name, dest.bones);
			bones[i] = found;
			
			// move children that are not bones over to the matching dest bone
			for ( int j = 0; j < bone.childCount; ++j ) {
				GameObject child = bone.transform.GetChild(j).gameObject;
				if ( child == null ) continue;
				// Only children that are not bones move; source bones stay in their own hierarchy.
				if ( source.bones.Contains(child.transform) ) continue;
				child.transform.parent = found;
			}
		}
		info.BoneList = bones;
		return info;
	}
}
