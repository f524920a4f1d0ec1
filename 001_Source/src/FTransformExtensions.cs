/*
 * Reparents a transform while keeping its local position and scale, and its local rotation unless
 * world rotation is to be kept.
 */
using UnityEngine;

public static class FTransformExtensions
{
	public static void AddAttachment( this Transform xform, Transform attachment, bool maintainWorldSpaceRotation)
	{
		// need to save off local transforms because re-parenting will re-set them
		Vector3 saveLocalPos = attachment.localPosition;
		Vector3 saveLocalScale = attachment.localScale;
		Quaternion saveLocalRot = attachment.localRotation;

		// Assigning parent preserves world pose by rewriting the local values, so they are saved
		// before it and restored after it.
		attachment.parent = xform;

		// restore those values
		attachment.localPosition = saveLocalPos;
		attachment.localScale = saveLocalScale;
		// Skipping this leaves the rotation Unity recomputed, which keeps the world orientation.
		if (maintainWorldSpaceRotation == false) {
			attachment.localRotation = saveLocalRot;
		}
	}

	public static void AddAttachment( this Transform xform, Transform attachment)
	{
		AddAttachment(xform, attachment, false);
	}

	public static void AddAttachment( this Transform xform, GameObject attachment)
	{
		AddAttachment( xform, attachment.transform);
	}
}
