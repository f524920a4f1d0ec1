/*
 * Draws a translucent sphere for each squad that has more than one unit, sized and placed like
 * that squad's selection volume. Create builds a hidden container object that owns the spheres.
 * Each Update, while enabled, creates or moves one sphere per squad, keyed by squad ID, and marks
 * it as updated. It then destroys every sphere whose squad was not visited that frame. Destroy
 * tears down all the spheres and the container.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Bookkeeping for one squad's sphere; Update sets mUpdated when it sees the squad and clears it
/// again in the sweep.
/// </summary>
public class FDebugCollisionVolumeItem
{
	public int mSquadID = -1;
	public GameObject mSquadVolumeGO;
	public bool mUpdated;
}

public class FDebugCollisionVolumeRenderer : MonoBehaviour
{
	protected Dictionary<int, FDebugCollisionVolumeItem> mItems;
	protected GameObject mGO;
	private const float cSphereAlpha = 0.5f;

	public static FDebugCollisionVolumeRenderer Create(GameObject parent, string name)
	{
		GameObject go = new GameObject(name, typeof(FDebugCollisionVolumeRenderer));
		go.transform.parent = parent.transform;
		FDebugCollisionVolumeRenderer renderer = go.GetComponent<FDebugCollisionVolumeRenderer>();
		if (renderer != null)
		{
			renderer.mGO = go;
			renderer.mItems = new Dictionary<int, FDebugCollisionVolumeItem>();
		}

		// Starts hidden, and Update draws nothing until Enable(true) is called.
		renderer.Enable(false);

		return renderer;
	}

	public void Destroy()
	{
		foreach (var pair in mItems)
		{
			if (pair.Value.mSquadVolumeGO != null)
			{
				Object.DestroyObject(pair.Value.mSquadVolumeGO);
				pair.Value.mSquadVolumeGO = null;
			}
		}

		mItems.Clear();
		mItems = null;

		if (mGO != null)
			Object.DestroyObject(mGO);
		mGO = null;
	}

	public bool IsEnabled()
	{
		if (mGO != null)
			return mGO.activeSelf;
		return false;
	}

	public void Enable(bool enable)
	{
		if (mGO != null)
			mGO.SetActive(enable);
	}

	public void Update()
	{
		if (FApp.World == null || FApp.World.Squads == null) return;
		if (mItems == null) return;
		if (mGO == null) return;
		if (!IsEnabled()) return;

		FTerrain terr = FApp.World.Terrain;
		if (terr == null) return;

		// move or add each squad
		for (int i = 0; i < FApp.World.Squads.Count; ++i)
		{
			FSquad squad = FApp.World.Squads[i];
			if (squad == null) continue;
			// Squads with one unit or none get no sphere, so any sphere they already had is swept
			// away below.
			if (squad.Units.Count <= 1) continue;

			FDebugCollisionVolumeItem cvItem = null;
			mItems.TryGetValue(squad.ID, out cvItem);
			if (cvItem == null)
			{
				Color color = GetSquadColor(squad);
				cvItem = new FDebugCollisionVolumeItem();
				cvItem.mSquadID = squad.ID;
				cvItem.mSquadVolumeGO = MakeSphereGameObject(color);
				if (cvItem.mSquadVolumeGO != null)
					cvItem.mSquadVolumeGO.transform.parent = mGO.transform;

				mItems.Add(squad.ID, cvItem);
			}

			// update pos, scale
			Vector3 squadVolumeSize = squad.SelectionSize;
			// Example: a SelectionSize of (4, 1, 6) gives scale 6, and the sphere's center is
			// raised 3 × cSquadSelectRadiusHeightFactor above the terrain under the squad.
			float scale = Mathf.Max(squadVolumeSize.x, squadVolumeSize.z);

			Vector3 pos = squad.Position;
			pos.y = terr.GetHeight(pos.x, pos.z) + (scale * 0.5f * FWorld.cSquadSelectRadiusHeightFactor);

			// account for explicitly selected squads significantly reducing the size of their collision volumes
			if (FApp.World.SelectedSquads != null)
			{
				for (int iSel = 0; iSel < FApp.World.SelectedSquads.Count; iSel++)
				{
					if (FApp.World.SelectedSquads[iSel] == squad)
					{
						// The reduction is applied once for every entry in the selection list that
						// refers to this squad.
						scale *= FWorld.cSelectedSquadSelectRadiusReductionFactor;
					}
				}
			}

			cvItem.mSquadVolumeGO.transform.localPosition = pos;
			cvItem.mSquadVolumeGO.transform.localScale = new Vector3(scale, scale, scale);
			cvItem.mUpdated = true;
		}

		// remove any old squads
		List<FDebugCollisionVolumeItem> removeList = new List<FDebugCollisionVolumeItem>();
		foreach (var pair in mItems)
		{
			// Items not touched this frame belong to squads that are gone or are down to one unit.
			// Every flag is then reset so the next frame starts unmarked.
			if (!pair.Value.mUpdated)
				removeList.Add(pair.Value);

			pair.Value.mUpdated = false;
		}

		for (int i = 0; i < removeList.Count; ++i)
		{
			// Removal happens after the loop because a Dictionary cannot be modified while it is
			// being enumerated.
			mItems.Remove(removeList[i].mSquadID);
			if (removeList[i].mSquadVolumeGO != null)
			{
				Object.DestroyObject(removeList[i].mSquadVolumeGO);
				removeList[i].mSquadVolumeGO = null;
			}
		}

		removeList.Clear();
	}

	protected GameObject MakeSphereGameObject(Color color)
	{
		var go = FApp.PrefabPool.GetObject("DebugCollisionVolumeSphere");

		MeshRenderer r = go.GetComponent<MeshRenderer>();
		if (r != null && r.material != null)
		{
			r.material.color = color;
		}

		return go;
	}

	protected Color GetSquadColor(FSquad squad)
	{
		Color c = squad.Player.Color;
		// Keeps the owning player's RGB and sets alpha to cSphereAlpha (0.5).
		c.a = cSphereAlpha;

		return c;
	}
}
