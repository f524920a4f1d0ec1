/*
 * Pairs a squad with a distance; the parameterless constructor starts with no squad and zero.
 */
using UnityEngine;

public class FSquadDistanceSortData
{
	public FSquadDistanceSortData()
	{
		mSquad = null;
		mDistance = 0.0f;
	}
	
	public FSquadDistanceSortData(FSquad squad, float distance)
	{
		mSquad = squad;
		mDistance = distance;
	}
	
	public FSquad mSquad;
	public float mDistance;
}
