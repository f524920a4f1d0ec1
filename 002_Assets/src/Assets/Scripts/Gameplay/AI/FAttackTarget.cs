/*
 * Scores one candidate squad for one AI army. CalculatePriority adds three weighted terms:
 * preference, nearness and time to kill. The distance and time-to-kill terms are scaled between
 * the min and max values the caller passes in for the whole candidate set. CompareTo then orders
 * candidates by Priority, highest first, so sorting a list puts the best target at index 0.
 */
using System;

// A squad an AI army may attack, ranked by the army's weights: preference, nearness, quickness of the kill,
// and a penalty when another army of the player already attacks it.
public class FAttackTarget : IComparable
{
    public FAttackTarget(FPlayerAI p, float preference, FSquad target, float ttk, float distance)
    {
        PlayerAI = p;
        Preference = preference;
        TargetSquad = target;
        TTK = ttk;
        Distance = distance;
        // Priority stays 0 until CalculatePriority runs, so candidates sorted before that all
        // compare as equal.
        Priority = 0f;
    }

    public FPlayerAI PlayerAI { get; set; }

    public FSquad TargetSquad { get; set; }

    public float Preference { get; set; }

    public float TTK { get; set; }

    public float Distance { get; set; }

    public float Priority { get; set; }

    public void CalculatePriority(FAIArmy army, float minTTK, float maxTTK, float minDistance, float maxDistance)
    {
        if (TargetSquad == null || army == null)
        {
            Priority = 0f;
            return;
        }

        Priority = Preference * army.PreferenceWeight;
        Priority += Nearness(Distance, minDistance, maxDistance) * army.DistanceWeight;
        Priority += Nearness(TTK, minTTK, maxTTK) * army.TTKWeight;

        if (PlayerAI != null)
        {
            // MultipleAttackWeight is added only when a different army of the same player already
            // targets this squad; this army's own claim does not count.
            FAIArmy other = PlayerAI.GetArmyWithTargetSquad(TargetSquad);
            if (other != null && other != army)
            {
                Priority += army.MultipleAttackWeight;
            }
        }
    }

    // 1 at the smallest value, 0 at the largest
    protected static float Nearness(float value, float min, float max)
    {
        // When every candidate has the same value, the range collapses and each one scores 1,
        // which avoids a division by zero.
        if (Math.Abs(max - min) <= FUtil.Epsilon)
        {
            return 1f;
        }
        // Worked example: value 4 with min 2 and max 10 gives (10 - 4) / 8 = 0.75. Values outside
        // the range are clamped to 0..1.
        return Math.Max(0f, Math.Min(1f, (max - value) / (max - min)));
    }

    public int CompareTo(object x)
    {
        FAttackTarget rhs = x as FAttackTarget;
        if (rhs == null)
        {
            return 0;
        }
        // The order is reversed: the higher Priority returns -1, so Sort places it first.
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
