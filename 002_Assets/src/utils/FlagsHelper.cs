/// <summary>
/// Tests and edits enum bit flags by unboxing them to int. IsSet is true if any bit of flag is set,
/// Set ORs flag in, and Unset clears it. T's underlying type must be int, or the casts throw.
/// </summary>
public static class FlagsHelper
{
    public static bool IsSet<T>(T flags, T flag) where T : struct
    {
        int flagsValue = (int) (object) flags;
        int flagValue = (int) (object) flag;
         
        return (flagsValue & flagValue) != 0;
    }
 
    public static void Set<T>(ref T flags, T flag) where T : struct
    {
        int flagsValue = (int) (object) flags;
        int flagValue = (int) (object) flag;
     
        flags = (T) (object) (flagsValue | flagValue);
    }
 
    public static void Unset<T>(ref T flags, T flag) where T : struct
    {
        int flagsValue = (int) (object) flags;
        int flagValue = (int) (object) flag;
     
        flags = (T) (object) (flagsValue & (~flagValue));
    }
}
