/*
 * Scores one resource site as a gather target for a cart squad, and lets a list of targets sort
 * with the highest Priority first. Priority starts at zero and changes only when CalculatePriority
 * runs with the current wave's weights, so call it before sorting.
 */
using System;

public class FGatherTarget : IComparable
{
    public FGatherTarget(FPlayerAI p, float preference, FResourceSite target, float distance)
    {
        PlayerAI = p;
        TargetSite = target;
        Preference = preference;
        Distance = distance;
        Priority = 0f;
    }

    public FPlayerAI PlayerAI { get; set; }

    public FResourceSite TargetSite { get; set; }

    public float Preference { get; set; }

    public float Distance { get; set; }

    public float Priority { get; set; }

    public void CalculatePriority(FSquad cart, float minDistance, float maxDistance)
    {
        // A missing site, example squad or wave leaves Priority at its previous value rather than
        // zeroing it.
        if (TargetSite == null || TargetSite.ExampleSquad == null)
        {
            return;
        }
        if (PlayerAI.CurrentWave == null)
        {
            return;
        }
        if (cart != null && !TargetSite.CanAssignWorker(cart))
        {
            Priority = 0f;
            return;
        }
        if (Preference <= FUtil.Epsilon)
        {
            Priority = 0f;
            return;
        }
        Priority = Preference * PlayerAI.CurrentWave.CartPreferenceWeight;
        // Equal bounds skip the distance bonus, which avoids dividing by zero. Example: preference
        // 2, weights 3 and 4, bounds 10 and 30, Distance 20 gives 6 + 10/20*4 = 8.
        if (Math.Abs(maxDistance - minDistance) > FUtil.Epsilon)
        {
            if (Distance <= minDistance)
            {
                Priority += PlayerAI.CurrentWave.CartDistanceWeight;
            }
            else if (Distance < maxDistance)
            {
                float distPref = (maxDistance - Distance) / (maxDistance - minDistance) * PlayerAI.CurrentWave.CartDistanceWeight;
                Priority += distPref;
            }
        }
        // Accepted targets never score below 1, so they stay distinct from zero-scored rejections.
        if (Priority < 1f)
        {
            Priority = 1f;
        }
    }

    public int CompareTo(object x)
    {
        if (x == null) { return 0; }
        FGatherTarget rhs = x as FGatherTarget;
        // A higher priority compares as smaller, which gives descending order.
        if (Priority < rhs.Priority)
        {
            return 1;
        }
        else if (Priority > rhs.Priority)
        {
            return -1;
        }
        return 0;
    }
}
