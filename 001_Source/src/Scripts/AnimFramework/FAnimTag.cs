using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

//! @brief A tag that signals something should happen on a given frame of an animation.
/*!
    Tags are typed, and each type has custom handling when FAnimInstance::UpdateAnimation() is called.
    Tags are loaded from XML and are stored in FAnimInfo objects which live in a shared structure for
    all instances of a given model in the scene.
 
    Tags can be one of several types:
 
	- Unknown: Default, tag won't do anything
	- Attack: Similar to unknown, but will call FAnimInstance::PerformAttack()
	- Sound: A sound needs to play
	- Data: Data, of various types, that the animation needs to react to
	- Effect: An effect tied to the animation

    Sound and Data types have subclasses which inherit from FAnimTag. Each has specific fields
    for that type of data they encode. All FAnimTags contain the \e Time field, which specifies
    the time on the animation at which the tag is triggered.
 
    The XmlNode that the FAnimTag was initialized from must contain the <tt>Type</tt> and <tt>Time</tt>
    attributes, which specify the tag type and the time on the animation to trigger the tag, respectively.
 
    Example FAnimTag XML:
 
    @verbatim
    <Tag Type="sound" Time="0.15" Name="genericAttack" />
    @endverbatim
 
*/
public class FAnimTag {

    /// <summary>
    /// Stays 0 until LoadXml reads the Time attribute.
    /// </summary>
    protected float mTime;
    /// <summary>
    /// Set only by the constructor, so each subclass fixes its own type and it never changes after
    /// creation.
    /// </summary>
    protected AnimTagTypes mTagType = AnimTagTypes.Unknown;

    public FAnimTag(AnimTagTypes tagType) {
        mTagType = tagType;
    }

	//! @brief What type of data does this tag contain?
    public AnimTagTypes TagType { get { return mTagType; } }
    //! @brief The time the tag is triggered at.
    public float Time { get { return mTime; } }

    //! @brief Loads a tag from XML object
    /*! @param[in] root XmlElement to load the tag from */
    virtual public bool LoadXml(XmlElement root)
    {
        // A tag with no readable Time is rejected. Subclasses call this first and stop when it
        // returns false.
        if (!root.GetAttrib("Time", ref mTime))
        {
            return false;
        }

        return true;
    }

    //! @brief Static method that performs FAnimTag allocation based on tag type enum value
    /*! @param[in] tagType AnimTagTypes value representing type of tag to allocate
        @return FAnimTag instance, or null if tag type is invalid */
    public static FAnimTag AllocateForType(AnimTagTypes tagType)
    {
        // Maps each tag type to the class that holds its data. Attack needs no extra fields, so it
        // uses the base class. Any type not listed, Unknown included, gives null, and
        // CreateFromXml then drops the tag.
        switch (tagType)
        {
            case AnimTagTypes.Attack:
                return new FAnimTag(tagType);

            case AnimTagTypes.Sound:
                return new FAnimTagSound();

            case AnimTagTypes.Spawn:
                return new FAnimTagSpawn();

            case AnimTagTypes.Data:
                return new FAnimTagData();

            case AnimTagTypes.CallMethod:
                return new FAnimTagCallMethod();

            case AnimTagTypes.ImpactEffect:
                return new FAnimTagImpactEffect();

            default:
                break;
        }

        return null;
    }

    //! @brief Allocates (returns NULL if invalid data) an FAnimTag and populates with XML data
    /*! @param[in] root XmlElement to build FAnimTag from
        @return FAnimTag instance, or null if data was invalid */
    public static FAnimTag CreateFromXml(XmlElement root)
    {
        AnimTagTypes tagType = AnimTagTypes.Unknown;
        // The Type attribute must parse as an AnimTagTypes value, otherwise no tag is built.
        if (!(root.GetAttrib("Type").EnumTryParse<AnimTagTypes>(ref tagType)))
        {
            return null;
        }

        FAnimTag tag = FAnimTag.AllocateForType(tagType);
        if (tag == null)
        {
            return null;
        }

        // A tag that fails its own field checks is discarded rather than returned half filled.
        bool result = tag.LoadXml(root);
        if (!result)
        {
            return null;
        }

        return tag;
    }
}

/*!
    Specializes FAnimTag, adding fields for sound name that will be played by the animation instance
 
    Additional tag XML attributes are:
    - Name - The sound name for this tag
 
    Example XML:
 
    @verbatim
    <Tag Type="sound" Time="0.15" Name="generic_attack" />
    @endverbatim
 
*/
public class FAnimTagSound : FAnimTag
{
    protected string mSoundSetName;

	//! @brief Constructor
    public FAnimTagSound() : base(AnimTagTypes.Sound) {}

	/*! @brief Getter property for sound name
		@return String containing sound name
	*/
    public string SoundSetName { get { return mSoundSetName; } }

    //! @brief Populates subclass fields and calls base class XML load.
    /*! @param[in] root XmlElement to pull data from
        @return True on success, false if any subclass data failed to load */
    override public bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if (!result)
        {
            return false;
        }

        // Name is required: a missing or empty value rejects the whole tag.
        mSoundSetName = root.GetAttrib("Name");

        if (string.IsNullOrEmpty(mSoundSetName))
        {
            return false;
        }

        return true;
    }
}

/*!
    Specializes FAnimTag, adding fields for custom data name, float and int
 
    Additional tag XML attributes are:
	- Name - The data name for handling by the animation instance
	- DataInt - Int data for handling by the animation instance
	- DataFloat - Float data for handling by the animation instance
 
    Example XML:
 
    @verbatim
    <Tag Type="data" Time="0.15" Name="DataJumpStart" DataFloat="1.5" DataInt="12" />
    @endverbatim
 
*/
public class FAnimTagData : FAnimTag
{
    protected string mDataName;
    protected float mDataFloat;
    protected int mDataInt;

    //! @brief Constructor
    public FAnimTagData() : base(AnimTagTypes.Data) {}

    //! @brief Getter property for data name
    /*! @return String containing data name */
    public string DataName { get { return mDataName; } }

    //! @brief Getter property for data float
    /*! @return Float containing data float */
    public float DataFloat { get { return mDataFloat; } }

    //! @brief Getter property for data int
    /*! @return Int containing data int */
    public int DataInt { get { return mDataInt; } }

    //! @brief Populates subclass fields and calls base class XML load.
    /*! @param[in] root XmlElement to pull data from
        @return True on success, false if any subclass data failed to load */
    override public bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if (!result)
        {
            return false;
        }

        // Name must pass Valid() or the tag is rejected.
        mDataName = root.GetAttrib("Name");

        if (!mDataName.Valid())
        {
            return false;
        }

        // DataFloat and DataInt are optional. Each is given -1 as its default.
        mDataFloat = root.GetAttrib("DataFloat", -1.0f);
        mDataInt = root.GetAttrib("DataInt", -1);

        return true;
    }
}

/*!
    Specializes FAnimTag, adding fields for spawning a prefab with configurable lifespan.
 
    Additional tag XML attributes are:
	- GOTree - Pull prefab out of the gameobjects database (mutually exclusive to Prefab attribute)
	- Prefab - Load prefab out of a resources path (mutually exclusive to GOTree attribute)
	- Lifespan - How long the spawned GO lasts before being destroyed. -1 (default) means forever.
	- SpawnAt - Location to spawn
	- ZOffset - How much Z offset should the spawned object have? Defaults to 1.0f (all objects end up 1.0f units of z towards origin)
	- Unique - Does only one instance of this object exist at a given time?
	- RemoveOnAnimChange - Should the GO be removed when the animation instance changes? Defaults to true.
 
    Example XML:
 
    @verbatim
    <Tag Type="spawn" Time="0.13" Prefab="fx/fx_effect_muzzle_light" Lifespan="0.4" ZOffset="0.25" RemoveOnAnimChange="true" SpawnAt="Ankle_L" Unique="true" />
    @endverbatim
 
*/
public class FAnimTagSpawn : FAnimTag
{
    protected GameObject mPrefab;
    protected string mGOTree;
    protected string mSpawnAt;
    protected bool mUnique;
    /// <summary>
    /// -1 means the spawned object is never destroyed on a timer.
    /// </summary>
    protected float mLifespan = -1.0f;
    protected float mZOffset = 1.0f;          // move 1 unit closer to camera
    protected bool mRemoveOnAnimChange = true;
    
    //! @brief Constructor
    public FAnimTagSpawn() : base(AnimTagTypes.Spawn) {}

    //! @brief Getter property for prefab
    /*! @return GameObject of prefab */
    public GameObject Prefab { get { return mPrefab; } }

    //! @brief Getter property for gotree
    /*! @return String containing gotree */
    public string GOTree { get { return mGOTree; } }

    //! @brief Getter property for lifespan
    /*! @return Float containing lifespan */
    public float Lifespan { get { return mLifespan; } }

    //! @brief Getter property for spawn at
    /*! @return String containing spawn at */
    public string SpawnAt { get { return mSpawnAt; } }

    //! @brief Getter property for z offset
    /*! @return Float containing z offset */
    public float ZOffset { get { return mZOffset; } }

    //! @brief Getter property for unique
    /*! @return Boolean of unique state */
    public bool Unique { get { return mUnique; } }

    //! @brief Getter property for remove on anim change
    /*! @return Boolean of remove on anim change state */
    public bool RemoveOnAnimChange { get { return mRemoveOnAnimChange; } }
    
    //! @brief Populates subclass fields and calls base class XML load.
    /*! @param[in] root XmlElement to pull data from
        @return True on success, false if any subclass data failed to load */
    override public bool LoadXml(XmlElement root)
    {
        base.LoadXml(root);

        // The prefab is loaded once, at parse time, and the tag keeps the result for every later
        // spawn.
        string prefabPath = root.GetAttrib("Prefab");
        if (prefabPath != null)
        {
            mPrefab = FUtil.LoadPrefab(prefabPath);
        }

        mGOTree = root.GetAttrib("GOTree");

        // At least one source is required. A Prefab path that fails to load is still accepted when
        // GOTree is present.
        if (mPrefab == null && mGOTree == null)
        {
            return false;
        }

        // Each optional attribute gets the field's current value as its default, so the field
        // initializers above act as the defaults.
        mLifespan = root.GetAttrib("Lifespan", mLifespan);
        mSpawnAt = root.GetAttrib("SpawnAt", (string)null);
        mZOffset = root.GetAttrib("ZOffset", mZOffset);
        mUnique = root.GetAttrib("Unique", mUnique);
        mRemoveOnAnimChange = root.GetAttrib("RemoveOnAnimChange", mRemoveOnAnimChange);

        return true;
    }
}

/*!
    Specializes FAnimTag, providing tag to call method on a MonoBehaviour, with custom params
 
    Additional tag XML attributes are:
	- Name - Method name to call on the MonoBehaviour
	- StringParam - A string parameter, as an attribute or as a child node with a Value attribute.
	- IntParam - An int parameter, as an attribute or as a child node with a Value attribute.
	- FloatParam - A float parameter, as an attribute or as a child node with a Value attribute.
	- BoolParam - A bool parameter, as an attribute or as a child node with a Value attribute.

    Example XML:
 
    @verbatim
    <Tag Type="callmethod" Time="0.15" Name="OnFootstepLeft">
        <IntParam Value="12" />     <!-- 2 bools of data, padded to int -->
        <FloatParam Value="2.1" />  <!-- float of data -->
    </Tag>
    @endverbatim
 
*/
public class FAnimTagCallMethod : FAnimTag
{
    protected string mMethodName;
    protected object[] mParams;
    
    //! @brief Constructor
    public FAnimTagCallMethod() : base(AnimTagTypes.CallMethod) {}

    //! @brief Getter property for method name
    /*! @return String containing method name */
    public string MethodName { get { return mMethodName; } }

    //! @brief Getter property for params
    /*! @return Array of objects containing params */
    public object[] Params { get { return mParams; } }

    //! @brief Populates subclass fields and calls base class XML load.
    /*! @param[in] root XmlElement to pull data from
        @return True on success, false if any subclass data failed to load */
    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if (!result)
        {
            return false;
        }

        mMethodName = root.GetAttrib("Name");

        if (String.IsNullOrEmpty(mMethodName))
        {
            return false;
        }

        // we support two types of parameters. First, there are the attributes on the node itself
        List<object> localParams = new List<object>();

        // Attribute params always go into the list in a fixed order: string, float, int, bool.
        // Their order in the XML has no effect.
        string localStringParam = root.GetAttrib("StringParam");
        if (localStringParam != null)
        {
            localParams.Add(localStringParam);
        }

        float localFloatParam = 0.0f;
        if (root.GetAttrib("FloatParam", ref localFloatParam))
        {
            localParams.Add(localFloatParam);
        }

        int localIntParam = 0;
        if (root.GetAttrib("IntParam", ref localIntParam))
        {
            localParams.Add(localIntParam);
        }

        bool localBoolParam = false;
        if (root.GetAttrib("BoolParam", ref localBoolParam))
        {
            localParams.Add(localBoolParam);
        }
        
        // then there are child nodes. The child nodes maintain position in the parameter
        // list (ie, where they exist in the scripts we actually call)
        foreach (XmlNode node in root.ChildNodes)
        {
            if (node.NodeType != XmlNodeType.Element)
            {
                continue;
            }

            XmlElement element = node as XmlElement;

            if (element.Name == "StringParam")
            {
                localParams.Add(element.GetAttrib("Value"));
            }
            else if (element.Name == "FloatParam")
            {
                localParams.Add(element.GetAttrib("Value", 0.0f));
            }
            else if (element.Name == "IntParam")
            {
                localParams.Add(element.GetAttrib("Value", 0));
            }
            else if (element.Name == "BoolParam")
            {
                localParams.Add(element.GetAttrib("Value", false));
            }
        }

        // With no params this stays null rather than an empty array.
        if (localParams.Count > 0)
        {
            mParams = localParams.ToArray();
        }
        else
        {
            mParams = null;
        }

        return true;
    }
}

/*!
    Specializes FAnimTag, providing tag to invoke a named impact effect.

    Additional tag XML attributes are:
	- ImpactEffectName - Impact effect to invoke

    Example XML:

    @verbatim
    <Tag Type="impactEffect" Time="0.15" ImpactEffectName="OnFootstepLeft" />
    @endverbatim

*/
public class FAnimTagImpactEffect : FAnimTag
{
    protected string mImpactEffectName;
    
    //! @brief Constructor
    public FAnimTagImpactEffect() : base(AnimTagTypes.ImpactEffect) { }

    //! @brief Getter property for impact effect name
    /*! @return String containing impact effect name */
    public string ImpactEffectName { get { return mImpactEffectName; } }

    //! @brief Populates subclass fields and calls base class XML load.
    /*! @param[in] root XmlElement to pull data from
        @return True on success, false if any subclass data failed to load */
    public override bool LoadXml(XmlElement root)
    {
        bool result = base.LoadXml(root);
        if (!result)
        {
            return false;
        }
        
        mImpactEffectName = root.GetAttrib("ImpactEffectName");
        
        // ImpactEffectName is required; a missing or empty value rejects the tag.
        if (String.IsNullOrEmpty(mImpactEffectName))
        {
            return false;
        }
        
        return true;
    }
}
