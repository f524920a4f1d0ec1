/*
 * Lays out slots for a group of units around a position and facing, and matches each unit to one
 * slot. Init stores the position and facing and builds local offsets in mOffsets, setting mRadius
 * for the chosen layout. ComputeFormationPositions turns the offsets into world positions. The
 * assignment step pairs units with slots greedily by horizontal distance, keeping entity 0 on slot
 * 0 except for Line. Results are appended to lists the caller passes in. Entry i of the
 * assignments list is the slot index for entity i, so the list indices assume the lists start
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FFormation
{
  public Types Type { get; set; }

  /// <summary>
  /// Half the widest row for row layouts, or the ring radius for circles.
  /// </summary>
  public float Radius
  {
    get { return mRadius; }
  }
  /// <summary>
  /// The slot count is taken from startPositions.Count. Entity 0 keeps the first slot unless the
  /// type is Line.
  /// </summary>
  public void Create(Vector3 pos, Vector3 facing, Types type, float size, float spacing, List<Vector3> startPositions, List<Vector3> formationPositions, List<int> assignments)
  {
    Init(pos, facing, startPositions.Count, type, size, spacing);
    CalculatePositionsAndAssignments(startPositions, formationPositions, assignments, true);
  }
  public void Create(FSquad squad, List<Vector3> formationPositions, List<int> assignments)
  {
    // With one unit, the offset calculation is skipped and the unit is placed at the squad
    // position as slot 0.
    if (squad.Units.Count == 1)
    {
      if (mOffsets == null)
        mOffsets = new List<Vector3>();
      mOffsets.Add(Vector3.zero);
      formationPositions.Add(squad.Position);
      assignments.Add(0);
	    return;
    }

    List<Vector3> entityPositions = new List<Vector3>();
    squad.GetUnitPositions(entityPositions);

    // The widest PlacementSize.x among the units becomes the slot size, with zero spacing.
    float entityMaxXSize = 0.0f;
    for (int i = 0; i < squad.Units.Count; i++)
    {
      entityMaxXSize = Mathf.Max(entityMaxXSize, squad.Units[i].Unit.Type.PlacementSize.x);
    }

    if (squad.Type.FormationType == Types.MeleeCircle)
    {
      List<int> ranged = new List<int>();
      List<int> melee = new List<int>();
      // Starts at 1 because unit 0 takes the centre slot and is neither melee nor ranged here.
      for (int i = 1; i < squad.Units.Count; ++i)
      {
        FUnit unit = squad.Units[i].Unit;

        if (unit.Type.Melee == true)
          melee.Add(i);
        else
          ranged.Add(i);
      }

      int numRanged = ranged.Count;

      Init(squad.Position, squad.Facing, entityPositions.Count, squad.Type.FormationType, entityMaxXSize, 0.0f);
      // The first count includes the leader. Example: 6 units with 2 ranged passes 4, which gives
      // a ring of 5 slots around the centre.
      CalculateOffsetsSimpleMeleeCircle(entityPositions.Count - numRanged, numRanged, entityMaxXSize, 0.0f);
      ComputeFormationPositions(formationPositions);

      // Identity assignment first, so the leader keeps slot 0. The AssignSection calls then
      // overwrite the other entries.
      for (int i = 0; i < entityPositions.Count; ++i)
        assignments.Add(i);
      
      // Melee units get ring slots 1 to lastMelee, which come first after the front-first sort.
      // Ranged units get the slots after those. Example: 6 units with 2 ranged gives melee slots 1
      // to 3 and ranged slots 4 and 5.
      int lastMelee = entityPositions.Count - numRanged - 1;
      List<int> entityIndicesToPairMelee = new List<int>();
      for(int i = 0; i < lastMelee; ++i)
        entityIndicesToPairMelee.Add(i + 1);
      AssignSection(melee, entityIndicesToPairMelee, entityPositions, formationPositions, assignments);

      List<int> formationPositionIndicesToPairRanged = new List<int>();
      for (int i = 0; i < numRanged; ++i)
        formationPositionIndicesToPairRanged.Add(lastMelee + 1 + i);
      AssignSection(ranged, formationPositionIndicesToPairRanged, entityPositions, formationPositions, assignments);
    }
	else
	{
	  Init(squad.Position, squad.Facing, entityPositions.Count, squad.Type.FormationType, entityMaxXSize, 0.0f);
	  CalculatePositionsAndAssignments(entityPositions, formationPositions, assignments, true);
	}
  }

  /// <summary>
  /// mRadius is reset here. There is no case for MeleeCircle, so for that type the caller builds
  /// the offsets itself.
  /// </summary>
  protected void Init(Vector3 pos, Vector3 facing, int numPositions, Types type, float entitySize, float spacing)
  {
    mPosition = pos;
    mFacing = facing;
    mRadius = 0.0f;
    Type = type;
    
    // Line puts every position in one row. Pyramid starts with a row of one and each row after it
    // holds one more.
    if (Type == Types.Line)
      CalculateOffsetsRows(numPositions, entitySize, spacing, numPositions);
    else if (Type == Types.Pyramid)
      CalculateOffsetsRows(numPositions, entitySize, spacing, 1);
    else if (Type == Types.Circle)
      CalculateOffsetsCircle(numPositions, entitySize, spacing);
  }
  /// <summary>
  /// Builds rows from front to back. Each row is centred on x = 0 and filled alternately to the
  /// right and the left.
  /// </summary>
  protected void CalculateOffsetsRows(int numPositions, float size, float spacing, int rowCapacity)
  {
    if (mOffsets == null)
    {
      mOffsets = new List<Vector3>();
    }
    mOffsets.Clear();

    // evenly distribute entities across rows 
    int numRemaining = numPositions;
    int numRowPositions = Math.Min(rowCapacity, numRemaining);
    int maxRowCount = numRowPositions;

    float xOffset = 0.0f;
    // Even rows start half a slot off centre, so their slots straddle x = 0. Example with size 1
    // and spacing 0: a row of 4 gives 0.5, -0.5, 1.5, -1.5, and a row of 3 gives 0, 1, -1.
    if (numRowPositions % 2 == 0)
      xOffset = (spacing + size) * 0.5f;
    else
      xOffset = 0.0f;

    float zOffset = 0.0f;
    while (numRemaining > 0)
    {
      // add next row position
      Vector3 offset;
      offset.x = xOffset;
      offset.y = 0.0f;
      offset.z = zOffset;
      mOffsets.Add(offset);

      // next position is right or left of this position depending on xOffset
      if (xOffset <= 0.0f)
      {
        xOffset = -xOffset + spacing + size;
      }
      else
      {
        xOffset = -xOffset;
      }

      numRemaining--;
      numRowPositions--;
      if (numRowPositions <= 0)
      {
        // The last row is cut to the units left. Example: a pyramid of 4 gives rows of 1, 2 and 1,
        // and each row sits size + spacing further back in z.
        rowCapacity++;
        numRowPositions = Math.Min(rowCapacity, numRemaining);
        maxRowCount = Math.Max(maxRowCount, numRowPositions);

        if (numRowPositions % 2 == 0)
          xOffset = (spacing + size) * 0.5f;
        else
          xOffset = 0.0f;
        zOffset -= spacing + size;
      }
    }

    // Example: a widest row of 2 with size 1 and spacing 0 gives a radius of 1.
    mRadius = maxRowCount * (size + spacing) * 0.5f;
  }
  /// <summary>
  /// Puts the leader at the centre and spaces the rest evenly on one ring. With one position only
  /// the centre offset is added.
  /// </summary>
  protected void CalculateOffsetsCircle(int numPositions, float size, float spacing)
  {
    if (mOffsets == null)
    {
      mOffsets = new List<Vector3>();
    }
    mOffsets.Clear();

    if (numPositions <= 0)
      return;

    // leader is in the middle
    mOffsets.Add(Vector3.zero);
    int numOuter = numPositions - 1;

    // The ring is sized so the outer units fit side by side along its circumference, with a floor
    // of size + spacing. Example: 5 positions with size 1 give 4 outer units, a circumference of 4
    // and a radius of about 0.64, raised to 1.
    float outerCircumference = numOuter * size + (numOuter - 1) * spacing;
    float radius = outerCircumference / (2 * Mathf.PI);
    radius = Mathf.Max(radius, size + spacing);
    float angleBetween = (2 * Mathf.PI) / numOuter;
    float offsetAngle = 0.0f;
    // With more than two outer units the first slot sits at +z, straight ahead. Two outer units
    // sit at +x and -x.
    if (numOuter > 2)
    {
      offsetAngle = Mathf.PI * 0.5f;
    }

    // players are positioned evenly around the circle
    for (int i = 0; i < numOuter; i++)
    {
      float angle = offsetAngle + angleBetween * i;

      Vector3 origin = Vector3.zero;
      origin.x = Mathf.Cos(angle);
      origin.z = Mathf.Sin(angle);
      origin *= radius;

      mOffsets.Add(origin);
    }

    mRadius = radius;
  }
  /// <summary>
  /// Puts every unit except the leader on one ring, sized the same way as CalculateOffsetsCircle.
  /// </summary>
  protected void CalculateOffsetsSimpleMeleeCircle(int numHeroAndMeleePositions, int numRanged, float size, float spacing)
  {
    if (mOffsets == null)
      mOffsets = new List<Vector3>();
    mOffsets.Clear();

    if (numHeroAndMeleePositions <= 0)
      return;

    // leader is in the middle
    mOffsets.Add(Vector3.zero);

    int numEntities = numHeroAndMeleePositions + numRanged - 1;
    float outerCircumference = numEntities * size + (numEntities - 1) * spacing;
    float radius = outerCircumference / (2 * Mathf.PI);
    radius = Mathf.Max(radius, size + spacing);
    float angleBetween = (2 * Mathf.PI) / numEntities;
    float offsetAngle = 0.0f;

	// Three or four ring slots start straight ahead. Five start one step clockwise of ahead.
	if (numEntities == 3 || numEntities == 4) {
	  offsetAngle = Mathf.PI * 0.5f;
	} else if (numEntities == 5) {
	  offsetAngle = Mathf.PI * 0.5f - angleBetween;
	}

    for (int i = 0; i < numEntities; i++)
    {
      float angle = offsetAngle + angleBetween * i;

      Vector3 origin = Vector3.zero;
      origin.x = Mathf.Cos(angle);
      origin.z = Mathf.Sin(angle);
      origin *= radius;

      mOffsets.Add(origin);
    }
    // Sorts only the ring slots, starting at index 1, by z from front to back, so the leader stays
    // at 0. The squad Create hands out melee and ranged slots by this order.
    mOffsets.Sort(1, numEntities, mForwardComparer);
    mRadius = radius;
  }
  /// <summary>
  /// Places melee units on an arc and then adds ranged units in a fan behind them on the same
  /// radius.
  /// </summary>
  protected void CalculateOffsetsMeleeCircle(int numHeroAndMeleePositions, int numRanged, float size, float spacing)
  {
    if (mOffsets == null)
    {
      mOffsets = new List<Vector3>();
    }
    mOffsets.Clear();

    if (numHeroAndMeleePositions <= 0)
      return;

    // leader is in the middle
    mOffsets.Add(Vector3.zero);
    int numMelee = numHeroAndMeleePositions - 1;

    // The radius is never smaller than a ring for 8 units would need.
    int numToCalculate = Mathf.Max(numMelee, 8);
    float docWidth = numToCalculate * size + (numToCalculate - 1) * spacing;
    float docRadius = docWidth / (2 * Mathf.PI);
    float radius = size + spacing;
    radius = Mathf.Max(radius, docRadius);
    float startAngle = 0.0f;
    float remainingAngle = Mathf.PI;
    // Up to three melee units stay inside a 3π/4 arc starting at π/8. Example: 3 units sit at π/8,
    // π/2 and 7π/8, symmetric around the front.
    if (numMelee <= 3)
    {
      startAngle = Mathf.PI * (1.0f / 8.0f);
      remainingAngle = Mathf.PI * (3.0f / 4.0f);
    }

    float angleBetween = (2 * Mathf.PI) / numMelee;
    if (numMelee == 2)
    {
      angleBetween = remainingAngle;
    }
    else if (numMelee == 3)
    {
      angleBetween = remainingAngle * (1.0f / 2.0f);
    }
    else if (numMelee == 4 || numMelee == 5)
    {
      // Four or five units spread over the half circle from 0 to π. Example: 4 units step by π/3.
      angleBetween = remainingAngle / (numMelee - 1);
    }

    for (int i = 0; i < numMelee; i++)
    {
      float angle = startAngle + angleBetween * i;

      Vector3 origin = Vector3.zero;
      origin.x = Mathf.Cos(angle);
      origin.z = Mathf.Sin(angle);
      origin *= radius;

      mOffsets.Add(origin);
    }

    mRadius = radius;

    AddRangedOffsets(numRanged);
  }
  /// <summary>
  /// Centres a fan on -π/2, directly behind, at the current mRadius, so the radius must be set
  /// before this call.
  /// </summary>
  protected void AddRangedOffsets(int numPositions)
  {
    float halfFanAngle = Mathf.PI * (3.0f / 4.0f) * 0.5f;
    float rangedFanAngle = halfFanAngle * 2.0f;
    if (numPositions <= 5)
    {
      // Up to five positions narrow the 3π/4 fan. Example: 3 positions give a fan of 3π/4 × 2/5 =
      // 3π/10, stepping 3π/20 from -π/2 - 3π/20.
      rangedFanAngle *= (numPositions - 1) / 5.0f;
    }
    float startRangedAngle = -Mathf.PI * 0.5f;
    startRangedAngle -= rangedFanAngle * 0.5f;
    float rangedAngleBetween = 0.0f;
    if (numPositions > 1)
    {
      rangedAngleBetween = rangedFanAngle / (numPositions - 1);
    }

    for (int i = 0; i < numPositions; i++)
    {
      float angle = startRangedAngle + rangedAngleBetween * i;

      Vector3 origin = Vector3.zero;
      origin.x = Mathf.Cos(angle);
      origin.z = Mathf.Sin(angle);
      origin *= mRadius;

      mOffsets.Add(origin);
    }
  }

  public void CalculatePositionsAndAssignments(List<Vector3> startPositions, List<Vector3> formationPositions, List<int> assignments, bool reserveFirstSpot)
  {
    if (Type == Types.Line) {
      reserveFirstSpot = false;
    }

    ComputeFormationPositions(formationPositions);

    if (reserveFirstSpot)
    {
      for (int i = 0; i < startPositions.Count; ++i)
        assignments.Add(i);

      List<int> indices = new List<int>();
      for (int i = 1; i < startPositions.Count; ++i)
        indices.Add(i);
      // The same index list serves for entities and slots, so this depends on there being as many
      // slots as start positions.
      AssignSection(indices, indices, startPositions, formationPositions, assignments);
    }
    else
    {
      AssignPositions(startPositions, formationPositions, assignments);
    }
  }

  protected void ComputeFormationPositions(List<Vector3> formationPositions)
  {
    for (int i = 0, count = mOffsets.Count; i < count; i++)
    {
      // LookRotation maps local +z onto mFacing, so offsets with larger z end up further ahead.
      Quaternion rot = Quaternion.LookRotation(mFacing);
      Vector3 pos = rot * mOffsets[i] + mPosition;
      formationPositions.Add(pos);
    }
  }
  /// <summary>
  /// Matches a subset of entities to a subset of slots and maps the local result back to the full
  /// indices. If there are more entities than slots, it returns and leaves the assignments as they
  /// were.
  /// </summary>
  protected void AssignSection(List<int> entityIndicesToPair, List<int> formationPositionIndicesToPair, List<Vector3> startPositions, List<Vector3> formationPositions, List<int> assignments)
  {
    if (entityIndicesToPair.Count > formationPositionIndicesToPair.Count) {
      return;
    }

    // build list of positions and formations
    List<Vector3> entityPositions = new List<Vector3>();
    List<Vector3> formationSectionPositions = new List<Vector3>();
    for (int i = 0; i < entityIndicesToPair.Count; ++i)
    {
      entityPositions.Add(startPositions[entityIndicesToPair[i]]);
      // Only the first slot indices, as many as there are entities, take part.
      formationSectionPositions.Add(formationPositions[formationPositionIndicesToPair[i]]);
    }

    // determine assignments
    List<int> subAssignments = new List<int>();
    AssignPositions(entityPositions, formationSectionPositions, subAssignments);

    // actual assignments
    for (int i = 0; i < subAssignments.Count; ++i)
      assignments[entityIndicesToPair[i]] = formationPositionIndicesToPair[subAssignments[i]];
  }
  /// <summary>
  /// Greedy matching: slots are taken from the farthest to the nearest from the units' centroid.
  /// Each slot claims the nearest unclaimed unit, and ties go to the lower index. If the two counts
  /// differ, it returns without adding anything.
  /// </summary>
  protected void AssignPositions(List<Vector3> entityPositions, List<Vector3> formationPositions, List<int> assignments)
  {
    if (entityPositions.Count != formationPositions.Count)
    {
      return;
    }

    if (entityPositions.Count == 1)
    {
      assignments.Add(0);
      return;
    }

    int count = formationPositions.Count;

    // get distances between all positions and all formation positions
    // distances are stored in didstance matrix where first index is the entity and second index is the formation position
    var distanceMatrix = new float[count, count];
    for (int i = 0; i < count; ++i)
    {
      for (int j = 0; j < count; ++j)
      {
        var positionDif = entityPositions[i] - formationPositions[j];
        // Height is ignored, so only horizontal distance counts.
        positionDif.y = 0.0f;
        distanceMatrix[i, j] = positionDif.magnitude;
      }
    }

    // find the center of the entities
    Vector3 entityCenter = Vector3.zero;
    for (int i = 0; i < count; i++)
    {
      entityCenter += entityPositions[i];
    }
    entityCenter *= 1.0f / count;

    // sort the formation positions by distance from the entity center (outermost to innermost)
    List<int> order = new List<int>();
    for (int i = 0; i < count; i++)
      order.Add(i);
    // Sorts in descending order of squared distance, so the outermost slot comes first.
    order.Sort((a, b) =>
    {
      var distA = (entityCenter - formationPositions[a]).sqrMagnitude;
      var distB = (entityCenter - formationPositions[b]).sqrMagnitude;
      if (distA > distB)
      {
        return -1;
      }
      else if (distA < distB)
      {
        return 1;
      }
      return 0;
    });

    // Marks units that already have a slot.
    BitArray choices = new BitArray(count, false);

    // assign the furthest formation position to the entity that is closest to it in ascending order
    int[] finalAssignment = new int[count];
    for (int placed = 0; placed < count; placed++)
    {
      // find closest unassigned entity to the formation position
      int closestForOrderedIndex = -1;
      int orderedIndex = order[placed];
      for (int i = 0; i < count; ++i)
      {
        if (choices[i])
          continue;

        if (closestForOrderedIndex < 0 || distanceMatrix[i, orderedIndex] < distanceMatrix[closestForOrderedIndex, orderedIndex])
        {
          closestForOrderedIndex = i;
        }
      }

      // mark the outer entity
      finalAssignment[placed] = closestForOrderedIndex;
      choices.Set(closestForOrderedIndex, true);
    }

    // build final assignments out
    for (int placed = 0; placed < count; placed++)
      assignments.Add(0);
    for (int placed = 0; placed < count; placed++)
    {
      // Entity finalAssignment[placed] gets slot order[placed].
      assignments[finalAssignment[placed]] = order[placed];
    }
  }

  private const float cDefaultSpacing = 0.0f;
  /// <summary>
  /// Shared comparer that orders ring offsets with the front slots first.
  /// </summary>
  protected static FFormation.ForwardComparer mForwardComparer = new FFormation.ForwardComparer();

  protected Vector3 mPosition;
  protected Vector3 mFacing;
  protected float mRadius = 0.0f;
  /// <summary>
  /// Local offsets before rotation, created on first use and cleared by each layout method.
  /// </summary>
  protected List<Vector3> mOffsets = null;





  /// <summary>
  /// Orders vectors by z in descending order.
  /// </summary>
  public class ForwardComparer : IComparer<Vector3>
  {
    public int Compare(Vector3 a, Vector3 b)
    {
      if (a.z > b.z)
      {
        return -1;
      }
      else if (a.z < b.z)
      {
        return 1;
      }
      return 0;
    }
  }



  /// <summary>
  /// Init has no case for MeleeCircle. The squad Create builds that layout with
  /// CalculateOffsetsSimpleMeleeCircle.
  /// </summary>
  public enum Types
  {
    Line = 0,
    Pyramid = 1,
    Circle = 2,
    MeleeCircle = 3,
  }
}
