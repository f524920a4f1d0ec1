/*
 * Holds one step of a story or tutorial sequence: the speaking character, the localized title and
 * text, timing and button options, and any impact effects named in XML. LoadXml fills the fields
 * from an element and reports whether the event has text to show. At run time, effect wrappers are
 * added with AddImpactEffect and later faded together and forgotten by FadeParticleSystems.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FStoryEvent
{
    public enum CharacterSides
    {
        Left,
        Right
    };

    /// <summary>
    /// Names one effect to play and the target it applies to, read from an ImpactEffect child
    /// element; both default to empty.
    /// </summary>
    public class ImpactEffectData
    {
        private string mEffectName = string.Empty;
        private string mTargetName = string.Empty;

        public ImpactEffectData()
        {
            mEffectName = string.Empty;
            mTargetName = string.Empty;
        }

        public string EffectName
        {
            get { return mEffectName; }
        }

        public string TargetName
        {
            get { return mTargetName; }
        }

        // Loads event from the xml file

        public virtual bool LoadXml(XmlElement root)
        {
            if (root == null)
            {
                return false;
            }

            mEffectName = root.GetAttrib("EffectName", string.Empty);
            mTargetName = root.GetAttrib("TargetName", string.Empty);

            return true;
        }
    };
     /// <summary>
     /// Stays null until LoadXml finds at least one ImpactEffect child, so readers have to check
     /// for null as well as for an empty list.
     /// </summary>
     public List<ImpactEffectData> mImpactEffectDataList = null;

    /// <summary>
    /// Holds wrappers registered at run time through AddImpactEffect; the list is created lazily
    /// and emptied by FadeParticleSystems.
    /// </summary>
    protected List<FGameObjectWrapper> mImpactEffectGOWs;

    public FStoryEvent()
    {
        CharacterName = string.Empty;
        CharacterVisibleName = string.Empty;
        CharacterColor = Color.white;
        CharacterSide = CharacterSides.Left;

        Title = string.Empty;
        Text = string.Empty;
        Duration = 0f;
        HideNextButton = false;
        EventName = string.Empty;
        UseCollider = true;
        ButtonName = string.Empty;
        GOName = string.Empty;
        mImpactEffectDataList = null;

        PictureName = string.Empty;

        TutorialName = string.Empty;
        LevelName = string.Empty;
    }

    public string CharacterName { get; set; }
    public string CharacterVisibleName { get; set; }
    public Color CharacterColor { get; set; }
    public CharacterSides CharacterSide { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public float Duration { get; set; }
    public bool HideNextButton { get; set; }
    public string EventName { get; set; }
    public bool UseCollider { get; set; }
    public string ButtonName { get; set; }
    public string GOName { get; set; }

    public string PictureName { get; set; }

    // Lets tools know which tutorial and within, which level this story is attached to
    public string TutorialName { get; set; }
    public string LevelName { get; set; }

    // Loads event from the xml file

    public virtual bool LoadXml(XmlElement root)
    {
        if (root == null)
        {
            return false;
        }

        CharacterName = root.GetAttrib("Character", string.Empty);

        // An absent or empty colour attribute leaves the colour white; otherwise the string is
        // parsed as hex.
        string colorString = root.GetAttrib("CharacterColor", string.Empty);
        CharacterColor = Color.white;
        if (!string.IsNullOrEmpty(colorString))
        {
            CharacterColor = FUtil.ColorFromHex(colorString);
        }

        string charSide = root.GetAttrib("CharacterSide", string.Empty);
        CharacterSide = CharacterSides.Left;
        // IsDefined and Parse both compare case-sensitively, so only exactly "Left" or "Right" is
        // accepted; any other value, such as "right", falls back to Left.
        if (!string.IsNullOrEmpty(charSide) && System.Enum.IsDefined(typeof(CharacterSides), charSide))
        {
            CharacterSide = (CharacterSides)System.Enum.Parse(typeof(CharacterSides), charSide);
        }

        string titleString = root.GetAttrib("Title", string.Empty);
        string textString = root.GetAttrib("Text", string.Empty);
        Duration = root.GetAttrib("Duration", 0f);
        HideNextButton = root.GetAttrib("HideNextButton", false);
        EventName = root.GetAttrib("EventName", string.Empty);
        // The HighlightNode attribute feeds ButtonName.
        ButtonName = root.GetAttrib("HighlightNode", string.Empty);
        UseCollider = root.GetAttrib("UseCollider", true);
        GOName = root.GetAttrib("GOName", string.Empty);
        PictureName = root.GetAttrib("Picture", string.Empty);

        // Only ImpactEffect elements are read, and each one adds an entry even if its attributes
        // are missing, since its LoadXml only fails on a null element.
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element || !string.Equals(node.Name, "ImpactEffect"))
            {
                continue;
            }
            
            XmlElement element = node as XmlElement;
            if (element != null)
            {
                if (mImpactEffectDataList == null)
                {
                    mImpactEffectDataList = new List<ImpactEffectData>();
                }
                ImpactEffectData impactEffectData = new ImpactEffectData();
                impactEffectData.LoadXml(element);
                mImpactEffectDataList.Add(impactEffectData);
            }
        }

        // Each display string is looked up as a localization key and falls back to the raw
        // attribute text when no entry exists, so the XML can hold either keys or literal text.
        CharacterVisibleName = FLoc.GetStringOrNull(CharacterName);
        if (CharacterVisibleName == null)
        {
            CharacterVisibleName = CharacterName;
        }

        Title = FLoc.GetStringOrNull(titleString);
        if (Title == null)
        {
            Title = titleString;
        }

        Text = FLoc.GetStringOrNull(textString);
        if (Text == null)
        {
            Text = textString;
        }

        // An event with no text after localization is reported as failed, though every field read
        // above stays set.
        if (string.IsNullOrEmpty(Text))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Null wrappers are ignored, so the list only holds real entries.
    /// </summary>
    public void AddImpactEffect(FGameObjectWrapper gameObjectWrapper)
    {
        if (gameObjectWrapper == null)
        {
            return;
        }

        if (mImpactEffectGOWs == null)
        {
            mImpactEffectGOWs = new List<FGameObjectWrapper>();
        }

        mImpactEffectGOWs.Add(gameObjectWrapper);
    }
    
    /// <summary>
    /// This is the fade length passed to each wrapper's FadeParticleSystems.
    /// </summary>
    protected const float cParticleFadeDuration = 2f;
    public void FadeParticleSystems()
    {
        if (mImpactEffectGOWs == null)
        {
            return;
        }
        for (int ii = 0; ii < mImpactEffectGOWs.Count; ii++)
        {
            // Entries whose GO is already gone are skipped, but the Clear below still removes
            // them.
            if (mImpactEffectGOWs[ii].GO == null)
            {
                // The game object TriggeredEventFinished was called, so there's nothing to fade here.
                continue;
            }
            mImpactEffectGOWs[ii].FadeParticleSystems(cParticleFadeDuration);
        }
        // Clearing makes each wrapper fade at most once; a second call does nothing until new
        // effects are added.
        mImpactEffectGOWs.Clear();
    }
}
