using UnityEngine;

/* Useful during development to simulate a game saved in an easy-to-forget location (like the keychain on Mac).
 * This version is a dummy implementation that stores nothing.
 * For the real implementation, with the same public interface, the methods plug into the native lib, which actually gets/sets from the keychain.
 */
public class FKeychain
{
    public FKeychain()
    {
    }
    
    /// <summary>
    /// Always false here, so callers can check it before using GetString or GetBytes, which always
    /// return null.
    /// </summary>
    public static bool Available
    {
        get { return false; }
    }

    public static void SetString(string key, string val, bool compressed)
    {
    }
    
    public static string GetString(string key, bool compressed)
    {
        return null;
    }

    public static void SetBytes(string key, byte[] bytes)
    {
    }
    
    public static byte[] GetBytes(string key)
    {
        return null;
    }
}
