/*
 * Base contract for a named statistic that reacts to level and session starts, saves and loads
 * per-player XML, and logs.
 */
using UnityEngine;
using System.Xml;

public abstract class FStatItem {
    public string Name { get; set; }
    public abstract void LevelStart();
    public abstract void SessionStart();
    public abstract void SavePlayerData(System.Xml.XmlElement root);
    public abstract void LoadPlayerData(System.Xml.XmlElement root);
    public abstract void Log();
}
