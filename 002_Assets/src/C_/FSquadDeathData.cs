/*
 * Captures each squad's position, player and type as plain records.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FSquadDeathData
{
	public Vector3 position;
	public FPlayer player;
	public FItemType type;
	public FSquadDeathData(Vector3 pos, FPlayer p, FItemType it)
	{
		position = pos;
		player = p;
		type = it;
	}
	
	public static void ListFromSquads(List<FSquad> squads, ref List<FSquadDeathData> dataList)
	{
		// The caller's list is emptied first, then refilled with one record per squad in list
		// order.
		dataList.Clear();
		for (int i = 0; i < squads.Count; i++)
		{
			dataList.Add(new FSquadDeathData(squads[i].Position, squads[i].Player, squads[i].Type));
		}
	}
}
