/*
 * Models a group of units that moves, fights and builds as one, keeping its members, a shared
 * center and facing, and a footprint registered on terrain tiles. Adding or removing members and
 * moving only set dirty flags. Update consumes those flags each frame to recompute speeds,
 * formation offsets, desired unit positions and powers, and it kills a squad emptied while the
 * world is active. Orders pass from the squad AI to members through DoWorkUnits,
 * DoMoveUnitsToSquadPositions and InheritCommand. UI nodes, minimap icons and projector effects
 * are created on demand and released by Select, Highlight and QueueForDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSquad
{
    #region members
    #region protected
    /// <summary>
    /// Stays -1 until Initialize assigns the id passed in; LogName appends it to the type name.
    /// </summary>
    protected int mID = -1;
    /// <summary>
    /// Owning player, which may be null. In that case PlayerID reports -1, and the minimap icons,
    /// spawn tools and colours that need a player are skipped. SetPlayer only assigns when one side
    /// of the change is null.
    /// </summary>
    protected FPlayer mPlayer;
    /// <summary>
    /// Current item type; TransformType replaces it when the owning player has its own version of
    /// the type.
    /// </summary>
    protected FItemType mType;
    /// <summary>
    /// First Badged unit added through AddUnit. It is cleared when that unit is removed and is not
    /// reassigned until another Badged unit joins. Speeds, powers, tools and ranges prefer it over
    /// the other members.
    /// </summary>
    protected FUnit mHero = null;
    /// <summary>
    /// Squad-level action queue and state. Initialize binds it to this squad, and Update ticks it
    /// after new units have inherited commands.
    /// </summary>
    protected FSquadAI mAI = new FSquadAI();
    /// <summary>
    /// Members paired with their formation offset, desired position and New/Rework flags. Index
    /// order matters: GetDesiredTarget scans from the end, and several queries read index 0 as the
    /// representative unit.
    /// </summary>
    protected List<FSquadUnit> mUnits = new List<FSquadUnit>();
    /// <summary>
    /// Squad center. It is written only through SetPosition and ClampToGround, so effects, tiles
    /// and the UI node follow it.
    /// </summary>
    protected Vector3 mPosition = Vector3.zero;
    protected Vector3 mFacing = new Vector3(0, 0, 1); // local forward +90 in x +270 in y
    /// <summary>
    /// Width on x and z of the selection reticle, recomputed by UpdateFormation; y stays 0.
    /// </summary>
    protected Vector3 mSelectionSize = Vector3.one;
    /// <summary>
    /// Footprint in tiles (x by z), taken from the type in Initialize and changed through
    /// SetObstruction. It drives tile registration and every box distance check.
    /// </summary>
    protected Vector3 mObstructionSize = Vector3.zero;
    /// <summary>
    /// Tiles covered by the footprint, rebuilt by AddToTiles; null until Initialize creates the
    /// list.
    /// </summary>
    protected List<FTerrainTile> mTiles;
    protected FTerrainTile mCenterTile;
    protected bool mSelected = false;
    /// <summary>
    /// Dirty flag set by AddUnit and RemoveUnit. Update recomputes formation, speeds, positions and
    /// powers and then clears it. While it is set, ForceUnitsToSquadPositions and
    /// DoMoveUnitsToSquadPositions refuse to run because the offsets are stale.
    /// </summary>
    protected bool mUnitsChanged;
    /// <summary>
    /// Set when a unit slides in with forcePosition; cleared once DoMoveUnitsToSquadPositions has
    /// issued the moves.
    /// </summary>
    protected bool mNeedsMoveToFormationPositions;
    /// <summary>
    /// Set by SetPosition and SetFacing; Update recomputes desired unit positions from it after the
    /// AI has run.
    /// </summary>
    protected bool mPositionChanged;
    /// <summary>
    /// Copied by UpdateSpeeds from the hero's type, or else from the first unit's type. Left
    /// unchanged when the squad is empty.
    /// </summary>
    protected float mRunSpeed = 1f;
    protected float mWalkSpeed = 1f;
    /// <summary>
    /// Combined with the type flag and the rooted state in the Moveable property.
    /// </summary>
    protected bool mMoveable = true;
    /// <summary>
    /// Set false only by QueueForDestroy; Update does nothing for a squad that is not alive.
    /// </summary>
    protected bool mAlive = true;
    protected FNode mUINode;
    protected FNode mMinimapIconNode;
    protected FNode mMinimapSelectedIconNode;
    protected FSprite mModNode;
    protected List<FSquad> mBuildSites = null; // list of sites constructed on by the squad's units
    /// <summary>
    /// Farm squads attached through AddFarm. Null until the first one, so NumberFarms treats null
    /// as zero.
    /// </summary>
    protected List<FSquad> mFarms = null;
    /// <summary>
    /// Scratch list of candidate farm spots reused by FindFarmPlacement; created on first use and
    /// cleared on each later call.
    /// </summary>
    protected List<FWeightedPlacement> mFarmPlacements = null;
    protected List<FSquad> mGuardians = null; // squads that defend this squad
    protected FSquad mGuardTarget = null; // if this squad should defend another squad, point to it here
    /// <summary>
    /// Projector effects placed at terrain height under the squad. SetPosition moves every one that
    /// exists, and Select creates or destroys the selection, move and attack range ones.
    /// </summary>
    protected GameObject mSelectionFX;
    protected GameObject mMoveFX;
    protected GameObject mAttackRangeFX;
    protected GameObject mRadiusFX;
    protected GameObject mHighlightFX;
    protected GameObject mHighlightArrowFX;
    /// <summary>
    /// Position within the highlight pulse cycle, wrapped modulo cHighlightTotalAnimDuration by
    /// UpdateHighlight.
    /// </summary>
    protected float mHighlightFXTimer = 0;
    protected GameObject mControlPointRangeFX;
    /// <summary>
    /// Alpha of the control point ring. FlashControlPointRangeVisual tweens it by name through the
    /// ControlPointRangeVisualAlpha property, and at near zero the ring is hidden.
    /// </summary>
    protected float mControlPointRangeVisualAlpha;
    /// <summary>
    /// Set by Kill and QueueForDestroy. It stops Update from killing an empty squad twice and stops
    /// the delayed death timer from firing.
    /// </summary>
    protected bool mDying;
    protected FSquad mControlPoint = null; // which control point squad is this squad defending
    protected bool mSpawnedLoot = false;
    protected FNode mInfoPanel;
    protected FLabel mInfoPanelText;
    /// <summary>
    /// Seconds left before the name panel fades; -1 means the panel stays until turned off.
    /// </summary>
    protected float mInfoPanelTimer = -1;
    protected FNode mTrainingPanel;
    protected FSprite mTrainingPanelIcon;
    protected FRadialWipeSprite mTrainingPanelTimer;
    /// <summary>
    /// True while the training panel shows its cancel mark and the full-screen background collider
    /// is on stage.
    /// </summary>
    protected bool mTrainingPanelSelected;
    protected FSprite mTrainingCancelX;
    protected FUICollider mTrainingBackgroundCollider;
    /// <summary>
    /// Per-squad resource bucket. Initialize builds it from the type's capacity for collection
    /// sites; otherwise SetResources creates it empty on first write.
    /// </summary>
    protected FResourceBucket mResources = null;
    /// <summary>
    /// Mirrors of the last Highlight call. While mHighlightedSelect is set, newly created selection
    /// effects start hidden.
    /// </summary>
    protected bool mHighlightedSelect;
    protected bool mHighlightedName;
    /// <summary>
    /// Toggled only through EnableCharging; ChargeSpeed and the range lookup read it.
    /// </summary>
    protected bool mCharging;
    protected bool mSkipDeathReplacement;
    /// <summary>
    /// TriggerCooldown sets both fields to the same length. Update counts the remainder down,
    /// possibly below zero, and CooldownPercentage and PowerAvailable read them.
    /// </summary>
    protected float mCooldownLength;
    protected float mCooldownTimeRemaining;
    /// <summary>
    /// Surround slots around a building, cached per whole-number range. Each range's circle is
    /// computed once, and reservations persist between calls.
    /// </summary>
    protected Dictionary<int, List<FSurroundOffset>> mSurroundOffsetsByRange = new Dictionary<int, List<FSurroundOffset>>();
    protected int mLastAttackedSquadID = -1;
    protected int mLastHealedSquadID = -1;
    protected int mTrainerSquadID = -1;
    /// <summary>
    /// Squad powers shown in the HUD, kept in sync by UpdateAvailablePowers. Existing entries keep
    /// their order and new ones are appended, which matters because GetFirstAvailablePower takes
    /// index 0.
    /// </summary>
    protected List<FPowerEntry> mPowers = new List<FPowerEntry>();
    protected List<FSquad> mWorkers = new List<FSquad>(); // other squads using this squad to build a squad
    /// <summary>
    /// Heal cooldown in seconds. CanHeal only passes at zero or below, and Update counts it down
    /// while it is positive.
    /// </summary>
    protected float mHealTimer = -1;
    protected Vector2 mSpawnAtTile = new Vector2(float.MaxValue, float.MaxValue);  // position offset in tiles from squad center after spawning
    protected Vector2 mRallyAtTile = new Vector2(float.MaxValue, float.MaxValue);  //  position offset in tiles from squad center after exiting garrison / factory
    /// <summary>
    /// Squads currently targeting this one; the single targeting projector is kept while any
    /// remain.
    /// </summary>
    protected List<FSquad> mTargetingSquads = new List<FSquad>();
    protected GameObject mTargetingProjector;
    /// <summary>
    /// KillUnitsDelayed arms these fields. Update counts mDeathTimer down and kills the units once
    /// it drops below FUtil.Epsilon.
    /// </summary>
    protected bool mWaitingToDie = false;
    protected float mDeathTimer = -1;
    /// <summary>
    /// Units skipped by DoDamageToNextUnit. The other damage methods clear it first, and
    /// DoDamageToNextUnit clears it when no target remains.
    /// </summary>
    protected List<FUnit> mIgnoredUnits = new List<FUnit>();
    #endregion
    #endregion

    #region constants
    public static Vector2 cObjectivePickSize = new Vector2(70, 82);
    public static Vector2 cCoolDownTimerSize = new Vector2(82, 82);

    /// <summary>
    /// With the values below, the second pulse starts at 4 - 0.6 - 0.35 = 3.05 s and the first at
    /// 3.05 - 0.6 - 0.35 = 2.1 s. Each 4 s cycle therefore pulses over 2.1-2.7 s and 3.05-3.65 s
    /// and stays steady otherwise.
    /// </summary>
    public static float cHighlightTotalAnimDuration = 4; // total cycle duration in seconds
    public static float cHighlightPulseDuration = 0.6f;
    public static float cHighlightPulseWait = 0.35f;
    /// <summary>
    /// Height in world units that the highlight arrow floats above the terrain, applied in
    /// SetPosition and ClampToGround.
    /// </summary>
    public static float cHighlightArrowHeight = 3f;
    /// <summary>
    /// Seconds a timed info panel stays up before Update fades it.
    /// </summary>
    public static float cInfoPanelTimeout = 3;
    /// <summary>
    /// The panel is sized from its label by keeping these margins: 180 - 160 = 20 extra width and
    /// 50 - 40 = 10 extra height around the text.
    /// </summary>
    public static Vector2 cInfoPanelSize = new Vector2(180, 50);
    public static Vector2 cInfoPanelTextSize = new Vector2(160, 40);
    /// <summary>
    /// Shifts the panel by (0, 40) on screen from the projection of a point 3 world units above the
    /// squad center.
    /// </summary>
    public static Vector2 cInfoPanelOffset = new Vector2(0, 40);
    
    /// <summary>
    /// 288 by 288 UI units; the cancel mark uses three quarters of this size.
    /// </summary>
    public static Vector2 cTrainingPanelSize = new Vector2(144 * 2, 144 * 2);
    public static Vector2 cModNodeSize = new Vector2(175, 175);
    
    public static Vector3 cDefaultForward = new Vector3(0, 0, 1);
    /// <summary>
    /// Radius in world units used for control point ownership scans, the ring visual and the
    /// delayed death of linked build sites.
    /// </summary>
    public static float cControlPointControlRadius = 15;

    /// <summary>
    /// Matches the 64 by 64 constraint the UI node is created with, so a tile 64 pixels wide on
    /// screen gives scale 1.
    /// </summary>
    public static float cUINodeScaleDivisor = 64.0f;
    #endregion

    #region properties
    public int ID
    {
        get { return mID; }
    }

    public FPlayer Player
    {
        get
        {
            return mPlayer;
        }
    }

    /// <summary>
    /// Returns -1 when no player is assigned, so callers can compare ids without a null check.
    /// </summary>
    public int PlayerID
    {
        get
        {
            if (mPlayer == null)
                return -1;
            return mPlayer.ID;
        }
    }

    public FSquadAI AI
    {
        get { return mAI; }
    }

    public Vector3 Position
    {
        get { return mPosition; }
        set { SetPosition(value); }
    }
    
    public Vector3 Facing
    {
        get { return mFacing; }
        set { SetFacing(value); }
    }

    public Vector3 SelectionSize
    {
        get { return mSelectionSize; }
    }

    /// <summary>
    /// Projects the squad center through the world; zero when no world exists.
    /// </summary>
    public Vector3 ScreenPosition
    {
        get
        {
            if (!(FApp.World != null))
                return Vector3.zero;
            return FApp.World.GetScreenPosition(mPosition);
        }
    }

    public List<FTerrainTile> Tiles
    {
        get { return mTiles; }
    }

    public FTerrainTile CenterTile
    {
        get { return mCenterTile; }
    }

    public FItemType Type
    {
        get { return mType; }
    }

    public string Name
    {
        get
        {
            if (mType == null)
                return string.Empty;
            return mType.Name;
        }
    }

    /// <summary>
    /// Type name followed directly by the id; for example, a type named X with id 12 gives X12.
    /// Only the id is returned when no type is set.
    /// </summary>
    public string LogName
    {
        get
        {
            if (mType == null)
                return mID.ToString();
            return mType.Name + mID;
        }
    }

    public FNode UINode
    {
        get { return mUINode; }
    }

    public string TriggerName { get; set; }

    public FSquad ControlPoint
    {
        get { return mControlPoint; }
        set { SetControlPoint(value); }
    }

    public string ControlPointItemType { get; set; }

    public List<FSquad> BuildSites
    {
        get { return mBuildSites; }
    }

    public List<FSquad> Farms
    {
        get { return mFarms; }
    }

    public int NumberFarms
    {
        get { return mFarms == null ? 0 : mFarms.Count; }
    }

    public int HeroTypeID { get; set; }

    public bool HasGuardians
    {
        get { return mGuardians != null && mGuardians.Count > 0; }
    }

    public List<FSquad> Guardians
    {
        get { return mGuardians; }
    }

    public FSquad GuardTarget
    {
        get { return mGuardTarget; }
        set { SetGuardTarget(value); }
    }

    public bool Alive
    {
        get { return mAlive; }
    }

    public bool Dying
    {
        get { return mDying; }
    }

    public bool Stunned
    {
        get { return ContainsStunnedUnits(); }
    }

    public bool Rooted
    {
        get { return ContainsRootedUnits(); }
    }

    public int NumberUnits
    {
        get { return mUnits.Count; }
    }

    public List<FSquadUnit> Units
    {
        get { return mUnits; }
    }

    public bool UnitsChanged
    {
        get { return mUnitsChanged; }
    }

    public bool NeedsMoveToFormationPositions
    {
        get { return mNeedsMoveToFormationPositions; }
    }

    public float RunSpeed
    {
        get { return mRunSpeed; }
    }

    public float WalkSpeed
    {
        get { return mWalkSpeed; }
    }

    /// <summary>
    /// Double the run speed; for example, run 3 gives charge 6.
    /// </summary>
    public float ChargeSpeed
    {
        get { return mRunSpeed * 2.0f; }
    }

    public bool Charging
    {
        get { return mCharging; }
    }

    /// <summary>
    /// False when the squad flag is cleared, the type is not moveable, or any member is rooted.
    /// </summary>
    public bool Moveable
    {
        get { return mMoveable && Type.Moveable && !Rooted; }
    }
    
    public bool Selected
    {
        get { return mSelected; }
    }

    public bool HighlightedSelect
    {
        get { return mHighlightedSelect; }
    }

    public bool HighlightedName
    {
        get { return mHighlightedName; }
    }
    
    public bool SpawnedLoot
    {
        get { return mSpawnedLoot; }
        set { mSpawnedLoot = value; }
    }

    public FItemType CollectTargetType { get; set; }

    public bool MustKillWithPower { get; set; }

    public bool AutoAttackEnabled { get; set; }

    public FUnit Hero
    {
        get { return mHero; }
    }

    public int LastAttackedSquadID
    {
        get { return mLastAttackedSquadID; }
        set { mLastAttackedSquadID = value; }
    }

    public int LastHealedSquadID
    {
        get { return mLastHealedSquadID; }
        set { mLastHealedSquadID = value; }
    }

    public int TrainerSquadID
    {
        get { return mTrainerSquadID; }
        set { mTrainerSquadID = value; }
    }

    public FResourceBucket Resources
    {
        get { return mResources; }
    }

    public FResearch ActiveMutuallyExclusiveResearch { get; set; }

    public List<FPowerEntry> Powers
    {
        get { return mPowers; }
    }

    public List<FSquad> Workers
    {
        get { return mWorkers; }
    }

    public bool PVPMine
    {
       get { return PVPResource != null; }
    }

    public FResourceType PVPResource { get; set; }
    public int PVPResourceAmount { get; set; }

    public float HealTimer
    {
        get { return mHealTimer; }
        set { mHealTimer = value; }
    }

    public Vector2 SpawnAtTile
    {
        get { return mSpawnAtTile; }
        set { mSpawnAtTile = value; }
    }

    public Vector2 RallyAtTile
    {
        get { return mRallyAtTile; }
        set { mRallyAtTile = value; }
    }

    public float ControlPointRangeVisualAlpha
    {
        get { return mControlPointRangeVisualAlpha; }
        set { mControlPointRangeVisualAlpha = value; }
    }

    public bool SkipDeathReplacement
    {
        get { return mSkipDeathReplacement; }
        set { mSkipDeathReplacement = value; }
    }

    /// <summary>
    /// Fraction of the cooldown left; for example, length 8 with 2 remaining gives 0.25. A
    /// zero-length cooldown reads 0, and a negative remainder clamps to 0.
    /// </summary>
    public float CooldownPercentage
    {
        get
        {
            if (mCooldownLength < FUtil.Epsilon)
                return 0;
            return Mathf.Clamp01(mCooldownTimeRemaining / mCooldownLength);
        }
    }

    /// <summary>
    /// True when no cooldown was ever set, or when the remainder has counted below FUtil.Epsilon.
    /// </summary>
    public bool PowerAvailable
    {
        get
        {
            if (mCooldownLength < FUtil.Epsilon)
                return true;
            return mCooldownTimeRemaining < FUtil.Epsilon;
        }
    }

    public List<FUnit> IgnoredUnits
    {
        get { return mIgnoredUnits; }
    }

    public int BadgeID { get; set; }
    #endregion

    #region log
    [System.Diagnostics.Conditional("FALSE")]
    public void Log(string text)
    {
        if (FConfig.LogFilePlayerID != -1 && FConfig.LogFilePlayerID != PlayerID)
            return;

        if (FConfig.LogFileSquadID != -1 && FConfig.LogFileSquadID != mID)
            return;
    }
    #endregion

    #region initialize
    // set up game object
    // set up parameters
    public void Initialize(int id, FPlayer player, FItemType type)
    {
        // Must run before the squad is used: it binds the AI, copies the type's footprint and
        // creates the empty tile list. mType and mPlayer are set before InitializeUINode because
        // the node name and the minimap icon read them.
        mID = id;
        mPlayer = player;
        mType = type;
        mAlive = true;
        mDying = false;
        mAI.Initialize(this);
        mObstructionSize = type.ObstructionSize;
        mTiles = new List<FTerrainTile>();
        mCenterTile = null;
        mUINode = null;
        mMinimapIconNode = null;
        mModNode = null;
        HeroTypeID = -1;
        mHealTimer = -1;
        CollectTargetType = null;
        ActiveMutuallyExclusiveResearch = null;
        MustKillWithPower = false;
        AutoAttackEnabled = true;
        InitializeUINode();
        BadgeID = -1;
        PVPResource = null;
        PVPResourceAmount = 0;

        // Collection sites start with a bucket built by DeepCopy from the type's ResourceCapacity;
        // other squads keep null until SetResources.
        if (IsType(FApp.ItemTypeManager.AbstractTypeIDs.CollectionSite))
            mResources = type.ResourceCapacity.DeepCopy();
    }
    #endregion

    #region query
    // test if squad is of passed type
    public bool IsType(string typeName)
    {
        // Both overloads delegate to the current type, so the answer changes after TransformType.
        return Type.IsType(typeName);
    }

    public bool IsType(int typeID)
    {
        return Type.IsType(typeID);
    }

    /// <summary>
    /// True when the type matches any of the auto, melee or range attackable abstract types.
    /// </summary>
    public bool IsAttackableType()
    {
        if (IsType(FApp.ItemTypeManager.AutoAttackableID) ||
            IsType(FApp.ItemTypeManager.MeleeAttackableID) ||
            IsType(FApp.ItemTypeManager.RangeAttackableID))
            return true;
        return false;
    }

    /// <summary>
    /// Reads the first unit's tint as representative, or black for an empty squad; the setter
    /// writes the same colour to every member.
    /// </summary>
    public Color AdditiveTintColor
    {
        get { return mUnits.Count > 0 ? mUnits[0].Unit.AdditiveTintColor : Color.black; }
        set
        {
            int cnt = mUnits.Count;
            for (int i = 0; i < cnt; ++i)
                mUnits[i].Unit.AdditiveTintColor = value;           
        }
    }
    #endregion

    #region type status
    /// <summary>
    /// Speeds are refreshed on every call, even with a null type. When the changed type is a member
    /// type rather than the squad's own, only units of exactly that type refresh, and a change to a
    /// squad power tool rebuilds the power list. A change to the squad's own type does nothing
    /// further here.
    /// </summary>
    public void NotifyTypeChanges(FItemType changedType)
    {
        UpdateSpeeds();

        if (changedType == null)
            return;

        if (changedType != Type)
        {
            for (int i = 0; i < mUnits.Count; ++i)
            {
                if (mUnits[i].Unit.Type == changedType)
                    mUnits[i].Unit.UpdateUnitType();
            }

            if (changedType.SquadPowerTool)
                UpdateAvailablePowers();
            
        }
    }
    #endregion
    
    #region type transformation
    // swap to passed type - (mostly called by FItemType immutably)
    // doesnt populate+setup
    // returns success
    // call FUnit::UpdateUnitType AFTER all squads are transformed
    protected bool TransformType(FItemType newType)
    {
        // Returns false only for a null type, and true without work when the type is unchanged.
        // Before the swap, the owner's active-item count moves from the old type to the new one,
        // by one.
        if (newType == null)
            return false;
        if (newType == mType)
            return true;

        if (mPlayer != null)
            mPlayer.UntrackItemActive(mType);
        mType = newType;
        if (mPlayer != null)
            mPlayer.TrackItemActive(newType, 1);
        
        // FUnit::UpdateUnitType must be called on units AFTER all squads are transformed
        
        return true;
    }
    #endregion

    #region player assignment
    // change the player, but don't query the player
    // this is for instance when squad is spawned through creating a unit
    public bool SetPlayer(FPlayer player)
    {
        // Only attaches a player to an unowned squad or detaches one; switching directly between
        // two non-null players returns false. On attach, the squad adopts the player's version of
        // its type and pushes the player id to every non-null unit.
        if (mPlayer == player)
            return true;
        if (mPlayer != null && player != null)
            return false;

        // cache type for later comparison
        FItemType priorType = mType;

        mPlayer = player;
        if (mPlayer != null)
        {
            FItemType playersType = mPlayer.GetItemType(priorType);
            if(priorType != playersType)
                TransformType(playersType);// this results in the squad getting an entirely new material right now

            int cnt = Units.Count;
            for (int i = 0; i < cnt; ++i)
            {
                if(Units[i] != null && Units[i].Unit != null)
                    Units[i].Unit.SetPlayerID(mPlayer.ID);
            }
        }

        return true;
    }

    /// <summary>
    /// Unselects the squad first, then detaches it from the old player and asks the new one to add
    /// it. Returns false for the same player, a null player, or when AddSquad refuses. The minimap
    /// icon is recoloured only after a successful add.
    /// </summary>
    public bool ChangePlayer(FPlayer newPlayer)
    {
        if (mPlayer == newPlayer || newPlayer == null)
            return false;

        FApp.World.UnselectSquad(this, false);

        if (mPlayer != null)
            mPlayer.RemoveSquad(this);
        if (!newPlayer.AddSquad(this))
            return false;

        UpdateMinimapIconColor();

        return true;
    }
    #endregion

    #region unit management
    // creates unit[s] based on setup
    // instantiates, sets, and parents orientation and position
    public bool Populate()
    {
        // Returns false without a type or when no unit could be created. One unit is created per
        // entry in the type's item list, at the squad center; entries that fail to create are
        // skipped.
        if (mType == null)
            return false;

        for (int i = 0; i < mType.Items.Count; i++)
        {
            FUnit unit = FApp.World.CreateUnit(mType.Items[i], mPosition, mPlayer, null);
            if (unit == null)
                continue;

            // forcePosition is false, so units are not flagged New and inherit no command; they
            // are snapped into place below instead.
            AddUnit(unit, false, false);
        }

        if(mUnits.Count <= 0)
            return false;

        // update internals
        UpdateSpeeds();
        // Formation must come before desired positions, because positions are the squad center
        // plus the offsets it writes.
        UpdateFormation();
        UpdateDesiredUnitPositions();

        // instantly put units into position
        for (int i = 0; i < mUnits.Count; i++)
            mUnits[i].Unit.Position = mUnits[i].DesiredPosition;
        
        return true;
    }

    /// <summary>
    /// Null for an index outside the member list, including any index on an empty squad.
    /// </summary>
    public FUnit GetUnitByIndex(int index)
    {
        if (index < 0 || index >= mUnits.Count)
            return null;
        return mUnits[index].Unit;
    }

    /// <summary>
    /// Linear search by reference; null when the unit is not a member.
    /// </summary>
    public FSquadUnit GetSquadUnit(FUnit unit)
    {
        for (int i = 0; i < mUnits.Count; ++i)
        {
            if (mUnits[i].Unit == unit)
                return mUnits[i];
        }
        return null;
    }

    public bool Contains(FUnit unit)
    {
        FSquadUnit su = GetSquadUnit(unit);
        return su != null;
    }

    public bool ContainsUnitsOfType(FItemType it)
    {
        for (int i = 0; i < mUnits.Count; ++i)
        {
            if (mUnits[i].Unit.Type == it)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Null units are skipped here, unlike in the other member scans nearby.
    /// </summary>
    public bool UnitsUseToolOfType(FItemType it)
    {
        for (int i = 0; i < mUnits.Count; ++i)
        {
            if (mUnits[i].Unit != null && mUnits[i].Unit.UsesTool(it, true))
                return true;
        }
        return false;
    }

    public bool ContainsStunnedUnits()
    {
        for (int i = 0; i < mUnits.Count; ++i)
        {
            if (mUnits[i].Unit.Stunned)
                return true;
        }
        return false;
    }

    public bool ContainsRootedUnits()
    {
        for (int i = 0; i < mUnits.Count; ++i)
        {
            if (mUnits[i].Unit.Rooted)
                return true;
        }
        return false;
    }

    // returns the sum of all the nonzero costs of the units and the squad.
    public float GetWinLossValue()
    {
        // Example: two members costing 50 each, a squad type costing 20 and one queued train that
        // paid 30 give 150. Types with a null cost add nothing.
        float value = 0.0f;
        for (int i = 0; i < mUnits.Count; ++i)
        {
            if (mUnits[i].Unit.Type.Cost == null)
                continue;

            value += mUnits[i].Unit.Type.Cost.GetTotalAmount();
        }
        if (Type.Cost != null)
            value += Type.Cost.GetTotalAmount();

        // in training items
        for (int i = 0; i < mAI.Actions.Count; ++i)
        {
            // Only Train actions count, and only the CostPaid they recorded.
            if (mAI.Actions[i].Type != FSquadAction.Types.Train)
                continue;
            FSquadActionTrain train = mAI.Actions[i] as FSquadActionTrain;
            if (train != null && train.CostPaid != null)
                value += train.CostPaid.GetTotalAmount();
        }
        return value;
    }
    #endregion

    #region squad checks
    public bool IsFull()
    {
        // Counts present units only; queued trains are ignored here, unlike in
        // GetNumberAvailableSlots.
        return mUnits.Count >= mType.MaximumSquadSize;
    }

    // pop count in squad and all the trains in the action queue unless they are a specific action
    public int GetNumberUnitsAndTrains(int ignoreActionID = -1)
    {
        // ignoreActionID is forwarded to the AI, so the trains belonging to that action are left
        // out of the count.
        int count = mUnits.Count;
        count += mAI.GetNumberTrainingItems(ignoreActionID);
        return count;
    }

    // pop count left in squad unless a specific action is ignored that has an assocaited queued train
    public int GetNumberAvailableSlots(int ignoreActionID = -1)
    {
        // Example: maximum 5, 3 members and 1 queued train give 1. An overfull squad returns 0
        // instead of a negative number.
        int count = mType.MaximumSquadSize - mUnits.Count;
        count -= mAI.GetNumberTrainingItems(ignoreActionID);
        if (count < 0)
            return 0;
        return count;
    }

    // pop count left in squad ignoring the training queue
    public int GetNumberAvailableSlotsExcludingTraining()
    {
        int count = mType.MaximumSquadSize - mUnits.Count;
        if (count < 0)
            return 0;
        return count;
    }

    // pop count in a squad both actual units and trains
    public int GetPopCount()
    {
        // Sums PopCount over the current members' types only; queued trains are not added.
        int count = 0;
        for (int i = 0; i < mUnits.Count; ++i)
            count += mUnits[i].Unit.Type.PopCount;
        return count;
    }
    #endregion
    
    #region membership/membership
    // this garrisons the passed unit to this squad if there is room
    // the unit is removed from the squad it is currently in if it was
    public bool AddUnit(FUnit unit, bool forcePosition, bool useOnSpawnAttack = false)
    {
        // Rejects null units and units owned by a different player; a duplicate returns false
        // without side effects.
        if (unit == null || unit.Player != Player)
            return false;

        // verify no duplication
        if (Contains(unit))
            return false;

        // remove from current squad if in one
        FSquad squad = unit.Squad;
        // Removing the unit first keeps it in at most one squad; the old squad sets its own dirty
        // flag and may lose its hero.
        if (squad != null)
            squad.RemoveUnit(unit);

        // add
        mUnits.Add(new FSquadUnit(unit));
        // Formation, speeds and powers are recomputed in the next Update rather than here.
        mUnitsChanged = true;

        // set squad reference
        unit.Squad = this;

        // assign hero
        if (unit.Type.Badged && mHero == null)
            mHero = unit;

        // Every non-building member is turned to face Vector3.back as it joins.
        if (!unit.Type.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
            unit.SetForward(Vector3.back);

        // use squad position and actual formation if squad has members
        if (forcePosition)
        {
            FSquadUnit su = GetSquadUnit(unit);
            if (su != null)
            {
                Vector3 unitPos = Position - Facing; // some squads bunch up in center, slide units in from behind instead
                // Example: a squad at (10,0,10) facing +z starts the unit at (10,0,9).
                unit.Position = unitPos;
                su.New = true; // move to position once squad is updated
                mNeedsMoveToFormationPositions = true; // adjust all formation
            }
        }

        // Modifiers are copied from the hero, or else from the first member. When the new unit is
        // the first member or the new hero, it is its own source.
        FUnit baseUnit = mHero;
        if (mHero == null && Units != null && Units.Count > 0)
            baseUnit = Units[0].Unit;
        
        if (baseUnit != null)
            baseUnit.SendModifiers(unit);

        // apply the unit's spawn attack
        if (useOnSpawnAttack && FUtil.Valid(unit.Type.OnSpawnAttack))
        {
            // The spawn attack resolves to the owner's version of the tool. It is applied with no
            // source unit at the new unit's position, scaled by 1 plus the unit's berserk
            // multiplier.
            FItemType spawnTool = Player.GetItemType(unit.Type.OnSpawnAttack);
            if (spawnTool != null)
                FApp.World.ApplyTool(spawnTool, (FUnit)null, unit.Player, unit, unit.Position, 1f + unit.BerzerkMultiplier(spawnTool));
        }

        // Joining a selected squad selects the unit too, so its selection visuals match the
        // squad's.
        if (Selected)
            unit.Select(true, false);

        return true;
    }

    // ungarrisons the passed unit and removes it from this squad if it was
    // the unit is removed from the squad it is currently in and the squad reference is set to none
    public bool RemoveUnit(FUnit unit)
    {
        // Returns false for null or non-member units. This only detaches the unit; an emptied
        // squad is killed later by Update when the world is active.
        if (unit == null)
            return false;

        // verify presence in this squad
        FSquadUnit su = GetSquadUnit(unit);
        if (su == null)
            return false;

        // remove
        mUnits.Remove(su);

        unit.Squad = null;
        // Removing the hero leaves mHero null. No other member is promoted, so UpdateSpeeds falls
        // back to the first unit.
        mUnitsChanged = true;

        // unassign hero
        if (unit == mHero)
            mHero = null;

        return true;
    }

    public void RemoveUnits()
    {
        // Each successful removal shifts the list left, so the index steps back to revisit the
        // same slot; the final Clear drops anything left.
        for (int i = 0; i < mUnits.Count; i++)
        {
            if (RemoveUnit(mUnits[i].Unit))
                i--;
        }
        mUnits.Clear();
    }
    #endregion

    #region squad typename
    public bool HasUnitsOfType(string typeName)
    {
        for (int i = 0; i < mUnits.Count; i++)
        {
            if (mUnits[i].Unit.IsType(typeName))
                return true;
        }
        return false;
    }
    #endregion

    #region destroy
    // destroy object
    public void QueueForDestroy()
    {
        // Tears the squad down. The AI, UI node, both minimap icons, highlight and control point
        // ring go first. Every member is then queued for destruction, and the squad is marked dead
        // and dying before it leaves the tile grid.
        mAI.Release();

        ReleaseUINode();
        RemoveMinimapIcon(false);
        RemoveMinimapIcon(true);

        DeleteHighlightFX();
        DeleteControlPointRangeVisual();

        for(int i=0;i<mUnits.Count;++i)
            FApp.World.QueueForDestroy(mUnits[i].Unit);

        mAlive = false;
        mDying = true;

        // Leaving the tiles also removes this squad from the obstruction manager.
        RemoveFromTiles();

        // Links are cut in both directions: the control point forgets this site, sites and
        // guardians pointing here are cleared, and the guarded squad drops this guardian.
        if (mControlPoint != null)
            mControlPoint.RemoveBuildSite(this);
        if (mBuildSites != null)
        {
            for (int i = 0; i < mBuildSites.Count; i++)
            {
                if (mBuildSites[i].ControlPoint == this)
                    mBuildSites[i].ControlPoint = null;
            }
        }
        if (mGuardians != null)
        {
            for (int i = 0; i < mGuardians.Count; i++)
            {
                if (mGuardians[i].GuardTarget == this)
                    mGuardians[i].GuardTarget = null;
            }
        }
        if (mGuardTarget != null)
            mGuardTarget.RemoveGuardian(this);
        
        // The shared targeting projector goes back to the pool.
        if(mTargetingProjector != null)
            FApp.PrefabPool.ReleaseObject(mTargetingProjector);
    }
    #endregion

    #region combat
    /// <summary>
    /// Chooses one member with GetDesiredTarget and damages only that unit. The skip list is
    /// cleared first so earlier sequential hits do not carry over. Returns false when no live
    /// member remains.
    /// </summary>
    public bool DoDamage(FPlayer player, FUnit unit, FItemType toolType, float damageAmount, float workMultiplier, Vector3 sourcePosition)
    {
        IgnoredUnits.Clear();
        FUnit target = GetDesiredTarget(null);
        if (target == null)
            return false;
        return target.DoDamage(player, unit, toolType, damageAmount, workMultiplier, sourcePosition);
    }

    /// <summary>
    /// Follows the same single-target path as DoDamage.
    /// </summary>
    public bool DoAOEDamage(FPlayer player, FUnit unit, FItemType toolType, float damageAmount, float workMultiplier, Vector3 sourcePosition)
    {
        IgnoredUnits.Clear();
        FUnit target = GetDesiredTarget(null);
        if (target == null)
            return false;
        return target.DoDamage(player, unit, toolType, damageAmount, workMultiplier, sourcePosition);
    }

    /// <summary>
    /// Hits every member. Returns true only if every unit's DoDamage returned true, and true for an
    /// empty squad.
    /// </summary>
    public bool DoDamageToAll(FPlayer player, FUnit unit, FItemType toolType, float damageAmount, float workMultiplier, Vector3 sourcePosition)
    {
        IgnoredUnits.Clear();
        bool killed = true;
        for (int i = 0; i < mUnits.Count; i++)
        {
            if(!mUnits[i].Unit.DoDamage(player, unit, toolType, damageAmount, workMultiplier, sourcePosition))
                killed = false;
            
        }
        return killed;
    }

    /// <summary>
    /// Picks the next member not yet in IgnoredUnits, using damage multiplier 1 and the attacker's
    /// position as the source. When no member remains or no attacker is given, the skip list resets
    /// and false is returned.
    /// </summary>
    public bool DoDamageToNextUnit(FPlayer player, FUnit unit, FItemType toolType, float damage)
    {
        FUnit target = GetDesiredTarget(null, IgnoredUnits);
        if (target == null || unit == null)
        {
            IgnoredUnits.Clear();
            return false;
        }
        return target.DoDamage(player, unit, toolType, damage, 1, unit.Position);
    }
    #endregion

    #region appendages
    /// <summary>
    /// Rebuilds mPowers from member types. Each distinct type is visited once, and each power entry
    /// resolves to the owner's tool. An entry is kept when its tool is a squad power tool with a
    /// non-empty icon that is unlocked, or when ignorePlayerUnlocked is set.
    /// </summary>
    public void UpdateAvailablePowers(bool ignorePlayerUnlocked = false)
    {
        bool update = false;

        List<FItemType> types = new List<FItemType>();
        List<FPowerEntry> foundPowers = new List<FPowerEntry>();

        for (int i = 0; i < Units.Count; i++)
        {
            FUnit unit = Units[i].Unit;
            if (!types.Contains(unit.Type))
            {
                types.Add(unit.Type);

                if (unit.Type.PowerEntries == null || unit.Type.PowerEntries.Count == 0)
                    continue;
                for (int j = 0; j < unit.Type.PowerEntries.Count; j++)
                {
                    FItemType toolType = unit.Type.PowerEntries[j].GetToolType(Player);
                    if (toolType == null)
                        continue;
                    if (toolType.SquadPowerTool && unit.Type.PowerEntries[j].Icon != string.Empty)
                    {
                        if (toolType.SquadPowerUnlocked || ignorePlayerUnlocked)
                            foundPowers.Add(unit.Type.PowerEntries[j]);
                    }
                }
            }
        }

        // Reverse iteration keeps RemoveAt from skipping entries; the remaining powers keep their
        // order.
        for (int i = mPowers.Count - 1; i >= 0; i--)
        {
            if (!foundPowers.Contains(mPowers[i]))
            {
                mPowers.RemoveAt(i);
                update = true;
            }
        }

        for (int i = 0; i < foundPowers.Count; i++)
        {
            if (!mPowers.Contains(foundPowers[i]))
            {
                mPowers.Add(foundPowers[i]);
                update = true;
            }
        }

        // The HUD badge refreshes only when entries were removed or added.
        if (update)
            FApp.HUD.PageGame.UpdateHeroBadgePower(this);
    }
    #endregion

    #region selection
    // get current command in progress on the squad and instill that command into the unit
    protected bool InheritCommand(FUnit unit)
    {
        // Gives a newly joined idle unit the squad's current order. During a work approach it
        // heads to its own formation spot. During work on an enemy it attacks the target squad's
        // chosen unit. During a plain move it runs to the move's target. Busy units get nothing.
        if (unit == null)
            return false;
        if (!unit.AI.IsIdle)
            return false;

        if (AI.IsWorking)
        {
            // Only work actions that have a target squad are inherited.
            FSquadActionWork work = AI.GetControlAction() as FSquadActionWork;
            if (work == null || work.TargetSquad == null)
                return false;

            // During the approach, the unit reuses the work's move command and action ids.
            if (work.State == FSquadActionWork.States.Move)
            {
                FSquadActionMove move = work.MoveAction;
                FSquadUnit su = GetSquadUnit(unit);
                if (move != null && su != null)
                    unit.AI.DoSquadMove(su.DesiredPosition, move.CommandID, move.ID, FSquadAction.ConvertSquadMoveTypeToUnitMoveType(move.MoveType));
            }
            else if (work.State == FSquadActionWork.States.Work)
            {
                FUnit target = work.TargetSquad.GetDesiredTarget(null, null);

                if (target == null)
                    return false;

                // Only enemy targets are inherited; friendly work gives the unit no order.
                if (target.Player != Player)
                {
                    unit.AI.DoAttack(target, work.CommandID, true, work.ID, FSquadAction.ConvertSquadMoveTypeToUnitMoveType(work.MoveType), null, false);
                    return true;
                }
            }
        }
        else if (AI.IsMoving)
        {
            // Plain moves send the unit to the target squad's center or the target point, not to
            // its formation spot, always at run speed.
            FSquadAction move = AI.GetControlAction();
            if (move == null)
                return false;

            // move respecting formation placement
            if (move.TargetSquad != null)
                unit.AI.DoSquadMove(move.TargetSquad.Position, move.CommandID, move.ID, FSquadAction.ConvertSquadMoveTypeToUnitMoveType(FSquadAction.MoveTypes.Run));
            else
                unit.AI.DoSquadMove(move.TargetPosition, move.CommandID, move.ID, FSquadAction.ConvertSquadMoveTypeToUnitMoveType(FSquadAction.MoveTypes.Run));
            return true;
        }
        return false;
    }
    #endregion

    #region positioning
    /// <summary>
    /// Ignores changes shorter than FUtil.Epsilon, so nothing downstream refreshes for a
    /// near-identical point. Otherwise it marks the position dirty for Update, drops each existing
    /// effect onto the terrain under the new center, re-registers tiles on a tile change, and moves
    /// the UI node and minimap icons.
    /// </summary>
    public void SetPosition(Vector3 p)
    {
        Vector3 delta = mPosition - p;
        if (delta.magnitude < FUtil.Epsilon)
            return;

        // Types that clamp to height zero stay at y = 0 instead of following terrain height.
        if (Type.ClampToHeight0 && Type.ClampToGround)
            p.y = 0;

        mPosition = p;
        mPositionChanged = true;

        if (mSelectionFX != null)
        {
            Vector3 floorPos = mPosition;
            floorPos.y = FApp.World.GetTerrainHeight(mPosition);
            mSelectionFX.transform.position = floorPos;
        }
        if (mMoveFX != null)
        {
            Vector3 floorPos = mPosition;
            floorPos.y = FApp.World.GetTerrainHeight(mPosition);
            mMoveFX.transform.position = floorPos;
        }
        if (mAttackRangeFX != null)
        {
            Vector3 floorPos = mPosition;
            floorPos.y = FApp.World.GetTerrainHeight(mPosition);
            mAttackRangeFX.transform.position = floorPos;
        }
        if (mRadiusFX != null)
        {
            Vector3 floorPos = mPosition;
            floorPos.y = FApp.World.GetTerrainHeight(mPosition);
            mRadiusFX.transform.position = floorPos;
        }
        if (mHighlightFX != null)
        {
            Vector3 floorPos = mPosition;
            floorPos.y = FApp.World.GetTerrainHeight(mPosition);
            mHighlightFX.transform.position = floorPos;
        }
        if (mHighlightArrowFX != null)
        {
            Vector3 floorPos = mPosition;
            floorPos.y = FApp.World.GetTerrainHeight(mPosition) + cHighlightArrowHeight;
            mHighlightArrowFX.transform.position = floorPos;
        }

        // Tiles are rebuilt only when the center crosses into another tile. Removal must come
        // before AddToTiles, because AddToTiles appends to mTiles and registers the obstruction
        // again.
        FTerrainTile tile = FApp.World.GetTileFromWorldPoint(p);
        if (mCenterTile != tile)
        {
            RemoveFromTiles();
            AddToTiles();
            mCenterTile = tile;
        }

        UpdateUINodePosition();
    }

    /// <summary>
    /// Moves the squad and snaps every member onto its formation spot at once, without waiting for
    /// Update.
    /// </summary>
    public void SetPositionAndForceUnits(Vector3 p)
    {
        SetPosition(p);
        UpdateDesiredUnitPositions();
        for (int i = 0; i < Units.Count; i++)
            mUnits[i].Unit.SetPosition(mUnits[i].DesiredPosition, true);
    }

    /// <summary>
    /// Puts the center on the terrain surface for ground-clamped types; height-zero types are left
    /// to SetPosition. Unlike SetPosition, it sets no dirty flag and refreshes no tiles. Effects go
    /// to the center directly because it is already at ground level.
    /// </summary>
    public void ClampToGround()
    {
        if (!Type.ClampToGround)
            return;

        if (Type.ClampToHeight0)
            return;

        mPosition.y = FApp.World.GetTerrainHeight(mPosition);

        if (mSelectionFX != null)
            mSelectionFX.transform.position = mPosition;
        if (mMoveFX != null)
            mMoveFX.transform.position = mPosition;
        if (mAttackRangeFX != null)
            mAttackRangeFX.transform.position = mPosition;
        if (mRadiusFX != null)
            mRadiusFX.transform.position = mPosition;
        if (mHighlightFX != null)
            mHighlightFX.transform.position = mPosition;
        if (mHighlightArrowFX != null)
        {
            Vector3 floorPos = mPosition;
            floorPos.y += cHighlightArrowHeight;
            mHighlightArrowFX.transform.position = floorPos;
        }
        
        UpdateUINodePosition();
    }

    /// <summary>
    /// Recomputes formation offsets at once; desired world positions follow in Update through the
    /// dirty flag.
    /// </summary>
    public void SetFacing(Vector3 newFacing)
    {
        if ((mFacing - newFacing).magnitude < FUtil.Epsilon)
            return;

        mFacing = newFacing;
        mPositionChanged = true;
        UpdateFormation();
    }

    /// <summary>
    /// The angle is measured from +z toward +x by Atan2(x, z). Example: facing (0,0,1) is angle 0,
    /// and rotating by π/2 gives (1,0,0). The result is flattened to y = 0 and pushed to every
    /// member's forward.
    /// </summary>
    public void RotateFacing(float rotation)
    {
        float angle = Mathf.Atan2(Facing.x, Facing.z);
        angle += rotation;
        Vector3 newResult = Vector3.forward;
        newResult.x = Mathf.Sin(angle);
        newResult.y = 0.0f;
        newResult.z = Mathf.Cos(angle);

        SetFacing(newResult);
        for (int i = 0; i < Units.Count; i++)
            Units[i].Unit.SetForward(newResult);
    }

    public Vector3 GetScreenPosition()
    {
        return FApp.World.GetScreenPosition(mPosition);
    }

    public bool IsOnScreen()
    {
        Vector3 sp = GetScreenPosition();
        return FApp.HUD.IsOnScreen(sp);
    }
    #endregion

    #region obstructions
    /// <summary>
    /// Larger of the x and z footprint, truncated; for example, (2.7, 0, 3.4) gives 3.
    /// </summary>
    public int GetMaxObstructionSize()
    {
        return (int)Mathf.Max(mObstructionSize.x, mObstructionSize.z);
    }

    public Vector3 GetObstructionSize()
    {
        return mObstructionSize;
    }

    /// <summary>
    /// Half the larger footprint side; for example, (2, 0, 3) gives 1.5. Surround slots use it as
    /// the building's radius.
    /// </summary>
    public float GetObstructionRadius()
    {
        return Mathf.Max(mObstructionSize.x, mObstructionSize.z) * 0.5f;
    }

    /// <summary>
    /// With updateTiles, the old footprint is removed before the size changes and re-added
    /// afterwards, so the tile list and obstruction manager match the new size.
    /// </summary>
    public void SetObstruction(Vector3 obsSize, bool updateTiles)
    {
        if (updateTiles)
            RemoveFromTiles();
        mObstructionSize = obsSize;
        if (updateTiles)
            AddToTiles();
    }
    #endregion

    #region ui node
    /// <summary>
    /// Creates the 64 by 64 node once on the world's render stage. It is positioned but left hidden
    /// until a later SetUINodePosition finds a camera. The base minimap icon is requested on every
    /// call and only created if missing.
    /// </summary>
    protected void InitializeUINode()
    {
        // created for selection highlights and health bars
        if (mUINode == null)
        {
            mUINode = new FNode(LogName + "UINode");
            mUINode.AddSimpleConstraint(64, 64);
            (FApp.World.RenderStage).AddChild(mUINode);
            mUINode.HandleResize();

            UpdateUINodePosition();
            mUINode.Visible = false;
        }

        AddMinimapIcon(false);
    }

    /// <summary>
    /// The training panel is a child of the UI node and is disposed directly. The info panel sits
    /// on the render stage, so it is removed from its container before disposal.
    /// </summary>
    protected void ReleaseUINode()
    {
        if (mTrainingPanel != null)
        {
            mTrainingPanel.Dispose();
            mTrainingPanel = null;
        }
        if (mInfoPanel != null)
        {
            mInfoPanel.RemoveFromContainer();
            mInfoPanel.Dispose();
            mInfoPanel = null;
        }
        if (mUINode != null)
        {
            mUINode.RemoveFromContainer();
            mUINode.Dispose();
            mUINode = null;
        }
    }

    public void UpdateUINodePosition() { SetUINodePosition(mPosition); UpdateMinimapIconPosition(); }
    /// <summary>
    /// Anchors the node at the squad center plus the type's hotspot offset. When the type names a
    /// hotspot and the first unit's object has that child, the child's position is used instead.
    /// </summary>
    public void SetUINodePosition(Vector3 p)
    {
        if (mUINode == null)
            return;

        Vector3 offsetPos = p + Type.HotspotOffset;
        if (FUtil.Valid(Type.HotspotName))
        {
            FUnit unit = GetUnitByIndex(0);
            if (unit != null && unit.GO != null)
            {
                Transform t = unit.GO.transform.Find(Type.HotspotName);
                if (t != null)
                    offsetPos = t.position;
            }
        }

        Vector3 screenPos = FApp.World.GetScreenPosition(offsetPos);
        // Screen coordinates are floored to whole pixels.
        mUINode.Position = new Vector3(Mathf.FloorToInt(screenPos.x), Mathf.FloorToInt(screenPos.y), Mathf.FloorToInt(screenPos.z));

        // scale to world
        Vector3 pos2 = new Vector3(offsetPos.x - FTerrain.cTerrainTileSize.x / 2, offsetPos.y, offsetPos.z);
        Vector3 screenPos2 = FApp.World.GetScreenPosition(pos2);

        // The screen gap between the anchor and a point half a tile to its left, doubled, is one
        // tile's pixel width. Example: a gap of 20.6 gives floor(41.2) = 41 and scale 41 / 64 ≈
        // 0.64.
        float widthMeasure = Mathf.FloorToInt((screenPos.x - screenPos2.x) * 2);
        float scale = widthMeasure / cUINodeScaleDivisor;

        mUINode.Scale = scale;

        // The first positioning with a camera available makes the node visible.
        if (!mUINode.Visible)
        {
            if (FApp.World.Camera != null)
                mUINode.Visible = true;
        }
    }

    /// <summary>
    /// Creates the base icon or the selected outline icon once. It is skipped until the minimap is
    /// initialised, for types with a negative icon size or no icon name, and for unowned squads.
    /// The outline has a fixed size of 24, and both icons take the owner's colour.
    /// </summary>
    public void AddMinimapIcon(bool selectedIcon)
    {
        FMinimap minimap = FApp.HUD.PageGame.Minimap;
        if (minimap == null)
            return;

        if (!minimap.Inited)
            return;
        
        if (Type == null)
            return;

        if (Type.MinimapIconSize < 0)
            return;

        if (!FUtil.Valid(Type.MinimapIcon))
            return;

        if (Player == null)
            return;

        if (selectedIcon)
        {
            if (mMinimapSelectedIconNode == null)
            {
                mMinimapSelectedIconNode = minimap.AddIcon("WhiteCircleOutline.png", 24f, Player.Color, Position);              
            }
        }
        else if (mMinimapIconNode == null)
            mMinimapIconNode = minimap.AddIcon(Type.MinimapIcon, Type.MinimapIconSize, Player.Color, Position);
    }

    /// <summary>
    /// Removes only the requested kind of icon and nulls its handle, so AddMinimapIcon can create
    /// it again.
    /// </summary>
    public void RemoveMinimapIcon(bool selectedIcon)
    {
        FMinimap minimap = FApp.HUD.PageGame.Minimap;
        if (minimap == null)
            return;
        
        if (selectedIcon)
        {
            if (mMinimapSelectedIconNode != null)
            {
                minimap.RemoveIcon(mMinimapSelectedIconNode);
                mMinimapSelectedIconNode = null;
            }
        }
        else if (mMinimapIconNode != null)
        {
            minimap.RemoveIcon(mMinimapIconNode);
            mMinimapIconNode = null;
        }
    }

    public void UpdateMinimapIconPosition()
    {
        FMinimap minimap = FApp.HUD.PageGame.Minimap;
        if (minimap == null)
            return;
        
        if (mMinimapIconNode != null)
            minimap.UpdateIconPos(mMinimapIconNode, Position);

        if (mMinimapSelectedIconNode != null)
            minimap.UpdateIconPos(mMinimapSelectedIconNode, Position);
    }

    /// <summary>
    /// Called after ChangePlayer so that existing icons take the new owner's colour.
    /// </summary>
    protected void UpdateMinimapIconColor()
    {
        FMinimap minimap = FApp.HUD.PageGame.Minimap;
        if (minimap == null)
            return;

        if (Player == null)
            return;

        if (mMinimapIconNode != null)
            minimap.UpdateIconColor(mMinimapIconNode, Player.Color);

        if (mMinimapSelectedIconNode != null)
            minimap.UpdateIconColor(mMinimapSelectedIconNode, Player.Color);
    }
    #endregion

    #region terrain status
    /// <summary>
    /// Registers the footprint on the tile grid. Non-obstructing types and a zero footprint
    /// register nothing, not even with the obstruction manager.
    /// </summary>
    public void AddToTiles()
    {
        if (!mType.Obstructs)
            return;
        // The footprint counts as zero only when all three sides are below epsilon.
        if (mObstructionSize.x < FUtil.Epsilon && mObstructionSize.y < FUtil.Epsilon && mObstructionSize.z < FUtil.Epsilon)
            return;

        // centered obstruction

        int xmin = -Mathf.RoundToInt((mObstructionSize.x - 1) * 0.5f);
        // Bounds are centered on the center tile, and Mathf.RoundToInt rounds halves to even. Size
        // 3: xmin -1, xmax 2, covering offsets -1..1. Size 4: xmin -round(1.5) = -2, xmax 2,
        // covering -2..1. Size 2: xmin 0, covering 0..1. The z size drives the second axis.
        int xmax = Mathf.RoundToInt(mObstructionSize.x) + xmin;
        int ymin = -Mathf.RoundToInt((mObstructionSize.z - 1) * 0.5f);
        int ymax = Mathf.RoundToInt(mObstructionSize.z) + ymin;

        // Clamped so that a center off the map still yields a tile position; tiles outside the
        // grid come back null and are skipped.
        FPoint2 cpos = FApp.World.GetTilePosFromWorldPointClamped(mPosition);

        // add tiles
        for (int i = cpos.x + xmin; i < cpos.x + xmax; ++i)
        {
            for (int j = cpos.z + ymin; j < cpos.z + ymax; ++j)
            {
                FTerrainTile t = FApp.World.GetTileFromTilePosition(i, j);
                if (t != null)
                    mTiles.Add(t);
            }
        }

        // add to obs manager
        FApp.World.Terrain.ObstructionManager.AddObstruction(this);
    }

    /// <summary>
    /// Clears the list and deregisters from the obstruction manager; pair it with AddToTiles to
    /// avoid duplicate entries.
    /// </summary>
    public void RemoveFromTiles()
    {
        mTiles.Clear();
        FApp.World.Terrain.ObstructionManager.RemoveObstruction(this);
    }
    #endregion

    #region screenspace extents
    /// <summary>
    /// Uses the first member's extents as the squad's; both corners are zero for an empty squad.
    /// </summary>
    public void GetScreenExtents(out Vector3 topLeft, out Vector3 bottomRight)
    {
        topLeft = Vector3.zero;
        bottomRight = Vector3.zero;

        if(mUnits.Count > 0)
            mUnits[0].Unit.GetScreenExtents(out topLeft, out bottomRight);
    }
    #endregion

    #region distance from squad
    /// <summary>
    /// A null target gives 0. A squad target uses the box gap distance; otherwise the distance to
    /// the target point is used.
    /// </summary>
    public float DistanceToTarget(FSquadActionTarget target)
    {
        if (target == null)
            return 0;

        if (target.Squad != null)
            return DistanceToSquad(target.Squad);

        return DistanceToPoint(target.Position);
    }

    public float DistanceToSquad(FSquad squad)
    {
        return DistanceToSquad(squad, Position);
    }

    /// <summary>
    /// Gap between two axis-aligned footprints, measured from referencePoint with this squad's
    /// size. Example: own 2 by 2 at the origin, other 4 by 4 at (5, 0, 1): dx = 5 - 3 = 2, dz = 1 -
    /// 3 = -2, clamped to 0, giving 2. Overlapping footprints give 0.
    /// </summary>
    public float DistanceToSquad(FSquad squad, Vector3 referencePoint)
    {
        if (squad == null)
            return 0;

        Vector3 fd = referencePoint - squad.Position;
        float dx = Mathf.Abs(fd.x) - (mObstructionSize.x + squad.GetObstructionSize().x) * 0.5f;
        float dz = Mathf.Abs(fd.z) - (mObstructionSize.z + squad.GetObstructionSize().z) * 0.5f;
        float rx = Mathf.Max(dx, 0);
        float rz = Mathf.Max(dz, 0);
        float distance = Mathf.Sqrt(rx * rx + rz * rz);
        if (distance < 0)
            return 0;
        return distance;
    }

    /// <summary>
    /// Same box gap as DistanceToSquad, from this squad's center to a given footprint.
    /// </summary>
    public float DistanceToObstruction(Vector3 obstructionPos, Vector3 obstructionSize)
    {
        Vector3 fd = mPosition - obstructionPos;
        float dx = Mathf.Abs(fd.x) - (mObstructionSize.x + obstructionSize.x) * 0.5f;
        float dz = Mathf.Abs(fd.z) - (mObstructionSize.z + obstructionSize.z) * 0.5f;
        float rx = Mathf.Max(dx, 0);
        float rz = Mathf.Max(dz, 0);
        float distance = Mathf.Sqrt(rx * rx + rz * rz);
        return distance;
    }

    /// <summary>
    /// Treats the point as having no size, giving the gap from this footprint's edge to the point;
    /// 0 inside the footprint.
    /// </summary>
    public float DistanceObstructionToPoint(Vector3 point)
    {
        Vector3 fd = Position - point;
        float dx = Mathf.Abs(fd.x) - mObstructionSize.x * 0.5f;
        float dz = Mathf.Abs(fd.z) - mObstructionSize.z * 0.5f;
        float rx = Mathf.Max(dx, 0);
        float rz = Mathf.Max(dz, 0);
        float distance = Mathf.Sqrt(rx * rx + rz * rz);
        if (distance < 0)
            return 0;
        return distance;
    }

    /// <summary>
    /// Center-to-point distance ignoring height; the squared version below skips the square root
    /// for comparisons.
    /// </summary>
    public float DistanceToPoint(Vector3 point)
    {
        Vector3 fd = Position - point;
        fd.y = 0;
        return fd.magnitude;
    }

    public float DistanceSqrToPoint(Vector3 point)
    {
        Vector3 fd = Position - point;
        fd.y = 0;
        return fd.sqrMagnitude;
    }
    #endregion

    #region select box status
    /// <summary>
    /// Propagates selection to every member first; force re-applies the same state. Selecting a
    /// KillOnSelect type kills it at once and creates no effects. Otherwise, move arrows, attack
    /// range, the reticle and the outline icon appear. Deselecting destroys those three effects and
    /// the outline icon, leaving the radius and highlight effects alone.
    /// </summary>
    public virtual void Select(bool v, bool force = false)
    {
        if (mSelected == v && !force)
            return;

        mSelected = v;
        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.Select(mSelected, force);

        if (mSelected)
        {
            if (mType.KillOnSelect)
            {
                Kill(mPlayer, null);
                return; // this is a mine or other stationary object that merely requires clicking to detonate
            }

            InitMoveFX();

            InitAttackRangeFX(Player.Color);

            InitSelectionFX();

            AddMinimapIcon(true);
        }
        else
        {
            CleanupFX(ref mSelectionFX);
            CleanupFX(ref mMoveFX);
            CleanupFX(ref mAttackRangeFX);            

            RemoveMinimapIcon(true);
		}
	}

	/// <summary>
	/// Square reticle for buildings, circle otherwise, sized from mSelectionSize. The projector
	/// material is replaced with a new copy before recolouring, and CleanupFX destroys that copy.
	/// The reticle starts hidden while a selection highlight is showing.
	/// </summary>
	private void InitSelectionFX()
    {
        if (mSelectionFX == null)
        {
            bool builtAsBuilding = mType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building);
            if (builtAsBuilding)
            {
                mSelectionFX = FApp.PrefabPool.GetObject("SquadSelectionFXSquare");
            }
            else
            {
                mSelectionFX = FApp.PrefabPool.GetObject("SquadSelectionFXCircle");
            }

            if (mSelectionFX != null)
            {
                Vector3 floorPos = mPosition;
                floorPos.y = FApp.World.GetTerrainHeight(mPosition);
                mSelectionFX.transform.position = floorPos;
                mSelectionFX.transform.localScale = new Vector3(mSelectionSize.x, mSelectionSize.z, 1);
                mSelectionFX.transform.parent = FApp.World.gameObject.transform;

                mSelectionFX.SetColorRecursive(Player.Color);

                Projector proj = mSelectionFX.GetComponent<Projector>();
                if (proj != null)
                {
                    proj.material = new Material(proj.material);
                    proj.orthographicSize = mSelectionSize.x * 0.5f;
                    proj.material.color = Player.Color;
                }
            }

            if(mHighlightedSelect && mSelectionFX != null && mSelectionFX.gameObject != null)
                mSelectionFX.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Shows arrows only in the battleground editor, when exactly one squad is selected and it is a
	/// battleground placement; otherwise mMoveFX stays null.
	/// </summary>
	private void InitMoveFX()
    {
        if (mMoveFX == null)
        {
            bool battleGroundPlacement = FApp.HUD.PageBattlegroundEditor.On && FApp.World.SelectedSquads.Count == 1 && FApp.World.IsBattleGroundPlacement(FApp.World.SelectedSquads[0]);
            if (battleGroundPlacement)
            {
                mMoveFX = FApp.PrefabPool.GetObject("SquadSelectionMoveArrows");
                if (mMoveFX != null)
                {
                    Vector3 floorPos = mPosition;
                    floorPos.y = FApp.World.GetTerrainHeight(mPosition);
                    mMoveFX.transform.position = floorPos;

                    Projector proj = mMoveFX.GetComponent<Projector>();
                    if (proj != null)
                    {
                        proj.material = new Material(proj.material);
                        proj.orthographicSize = mSelectionSize.x * 0.5f;
                        proj.material.color = Color.green;
                    }
                }
            }

            if (mHighlightedSelect && mMoveFX != null && mMoveFX.gameObject != null)
                mMoveFX.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Created only for types that show attack range. The diameter is twice the longest power range
    /// plus the footprint; for example, range 6 and footprint 2 give scale 14 and projector size 7.
    /// An existing ring is only recoloured.
    /// </summary>
    public void InitAttackRangeFX(Color color)
    {
        if (mAttackRangeFX == null)
        {
            if (mType.ShowAttackRange)
            {
                mAttackRangeFX = FApp.PrefabPool.GetObject("SquadSelectionFXCircle");
                if (mAttackRangeFX != null)
                {
                    Vector3 floorPos = mPosition;
                    floorPos.y = FApp.World.GetTerrainHeight(mPosition);
                    mAttackRangeFX.transform.position = floorPos;
                    float range = CalculateGenericMaximumRange() * 2.0f;
                    mAttackRangeFX.transform.localScale = new Vector3(range + mObstructionSize.x, range + mObstructionSize.z, 1);
                    mAttackRangeFX.transform.parent = FApp.World.gameObject.transform;

                    mAttackRangeFX.SetColorRecursive(color);

                    Projector proj = mAttackRangeFX.GetComponent<Projector>();
                    if (proj != null)
                    {
                        proj.material = new Material(proj.material);
                        proj.orthographicSize = (range + mObstructionSize.x) * 0.5f;
                        proj.material.color = color;
                    }
                }
            }

            if (mHighlightedSelect && mAttackRangeFX != null && mAttackRangeFX.gameObject != null)
                mAttackRangeFX.gameObject.SetActive(false);
        }
        else
        {
            mAttackRangeFX.SetColorRecursive(color);

            Projector proj = mAttackRangeFX.GetComponent<Projector>();
            if (proj != null && proj.material != null)
            {
                proj.material.color = color;
            }
        }
    }

    /// <summary>
    /// A new ring is fetched only for a positive radius, but an existing ring is refreshed on every
    /// call, so radius 0 shrinks it to the footprint. The diameter plus the footprint sets the
    /// scale, and half of that sets the projector size.
    /// </summary>
    public void InitRadiusFX(float radius, Color color)
    {
        if (mRadiusFX == null && radius > 0)
        {
            mRadiusFX = FApp.PrefabPool.GetObject("SquadRadiusFX");
        }

        if (mRadiusFX != null)
        {
            Vector3 floorPos = mPosition;
            floorPos.y = FApp.World.GetTerrainHeight(mPosition);
            mRadiusFX.transform.position = floorPos;
            float diameter = radius * 2.0f;
            mRadiusFX.transform.localScale = new Vector3(diameter + mObstructionSize.x, diameter + mObstructionSize.z, 1);
            mRadiusFX.transform.parent = FApp.World.gameObject.transform;

            mRadiusFX.SetColorRecursive(color);

            Projector proj = mRadiusFX.GetComponent<Projector>();
            if (proj != null)
            {
                proj.material = new Material(proj.material);
                proj.orthographicSize = (diameter + mObstructionSize.x) * 0.5f;
                proj.material.color = color;
            }

            if (mHighlightedSelect && mRadiusFX != null && mRadiusFX.gameObject != null)
                mRadiusFX.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the projector's material together with the object. The reference is nulled so later
    /// checks treat the effect as absent.
    /// </summary>
    public void CleanupFX(ref GameObject fxObj)
    {
        if (fxObj != null)
        {
            Projector proj = fxObj.GetComponent<Projector>();
            if (proj != null)
            {
                UnityEngine.Object.Destroy(proj.material);
                proj.material = null;
            }
            UnityEngine.Object.Destroy(fxObj);
            fxObj = null;
		}
	}

    public void CleanupRadiusFX()
    {
        if (mRadiusFX != null)
        {
            Projector proj = mRadiusFX.GetComponent<Projector>();
            if (proj != null)
            {
                UnityEngine.Object.Destroy(proj.material);
                proj.material = null;
            }
            UnityEngine.Object.Destroy(mRadiusFX);
            mRadiusFX = null;
        }
    }

    /// <summary>
    /// Keeps an open reticle in step with formation changes; the projector's orthographic size is
    /// half the reticle width.
    /// </summary>
    protected void SyncSelectionSize()
    {
        if (mSelectionFX == null)
            return;
        Projector proj = mSelectionFX.GetComponent<Projector>();
        if (proj == null)
            return;

        mSelectionFX.transform.localScale = new Vector3(mSelectionSize.x, mSelectionSize.z, 1);
        proj.orthographicSize = mSelectionSize.x * 0.5f;
    }
    #endregion

    #region highlight status
    /// <summary>
    /// Each flag acts only when it changes. Turning on the selection highlight spawns the prompt at
    /// ground level and hides the selection, move and range effects; turning it off destroys the
    /// prompt and shows them again. The name flag shows the info panel without a timeout or fades
    /// it out. prefabName is used only when the prompt is created.
    /// </summary>
    public void Highlight(bool selectionHighlight, bool nameHighlight, string prefabName = "FXSelectionPrompt")
    {
		if (mHighlightedSelect != selectionHighlight)
		{
			mHighlightedSelect = selectionHighlight;
            if (mHighlightedSelect)
            {
                if (mHighlightFX == null)
                {
                    mHighlightFX = FApp.PrefabPool.GetObject(prefabName) as GameObject;
                    if (mHighlightFX != null)
                    {
                        FSelectionPromptAnim anim = mHighlightFX.GetComponent<FSelectionPromptAnim>();
                        if (anim != null)
                            anim.InitScale(mSelectionSize.x * 0.5f, Mathf.Max(mSelectionSize.x * 0.75f, 5f));
                        Vector3 floorPos = mPosition;
                        floorPos.y = FApp.World.GetTerrainHeight(floorPos);
                        mHighlightFX.transform.position = floorPos;
                        mHighlightFX.transform.parent = FApp.World.gameObject.transform;
                    }

                    // turn off fx from selection
                    if (mSelectionFX != null && mSelectionFX.gameObject != null)
                        mSelectionFX.gameObject.SetActive(false);
                    if (mMoveFX != null && mMoveFX.gameObject != null)
                        mMoveFX.gameObject.SetActive(false);
                    if (mAttackRangeFX != null && mAttackRangeFX.gameObject != null)
                        mAttackRangeFX.gameObject.SetActive(false);
                }

                AddMinimapIcon(true);
            }
            else
            {
                DeleteHighlightFX();

                // turn on fx from selection
                if (mSelectionFX != null && mSelectionFX.gameObject != null)
                    mSelectionFX.gameObject.SetActive(true);
                if (mMoveFX != null && mMoveFX.gameObject != null)
                    mMoveFX.gameObject.SetActive(true);
                if (mAttackRangeFX != null && mAttackRangeFX.gameObject != null)
                    mAttackRangeFX.gameObject.SetActive(true);
            }
        }

		if (mHighlightedName != nameHighlight)
		{
			mHighlightedName = nameHighlight;
            if (FApp.HUD.PageGame != null)
            {
                if (mHighlightedName)
                    TurnOnInfoPanel(false);
                else
                    TurnOffInfoPanel(false);
            }
        }
    }

    /// <summary>
    /// Cleans up the prompt animation before destroying it, and removes the arrow effect too.
    /// </summary>
    protected void DeleteHighlightFX()
    {
        if (mHighlightFX != null)
        {
            FSelectionPromptAnim anim = mHighlightFX.GetComponent<FSelectionPromptAnim>();
            if (anim != null)
                anim.Cleanup();
            GameObject.Destroy(mHighlightFX);
            mHighlightFX = null;
        }
        if (mHighlightArrowFX != null)
        {
            GameObject.Destroy(mHighlightArrowFX);
            mHighlightArrowFX = null;
        }
    }

    /// <summary>
    /// Only runs while highlighted with a prompt. fadeVal forms a triangle that peaks at half the
    /// pulse length (0.3 s) mid-pulse, and the quadratic ease maps it to 0..1. Alpha is 1 minus
    /// that value, so the prompt fades to fully transparent at each pulse midpoint and stays opaque
    /// between pulses.
    /// </summary>
    protected void UpdateHighlight(float deltaTime)
    {
        if (!mHighlightedSelect || mHighlightFX == null)
            return;

        mHighlightFXTimer = (mHighlightFXTimer + deltaTime) % cHighlightTotalAnimDuration;
             
        // add pulse effect, two pulses separated by a pause within each cycle
        float fadeVal = 0;// goes from 0 to 0.5 to 1 to 0.5 to 0

        float pulseStart1 = 0;
        float pulseStart2 = cHighlightTotalAnimDuration - cHighlightPulseDuration - cHighlightPulseWait;
        float pulseStart0 = pulseStart2 - cHighlightPulseDuration - cHighlightPulseWait;

        if (mHighlightFXTimer >= pulseStart0 && mHighlightFXTimer <= pulseStart0 + cHighlightPulseDuration)
        {
            fadeVal = mHighlightFXTimer - pulseStart0;
            fadeVal = Mathf.Abs(fadeVal - cHighlightPulseDuration * 0.5f);
            fadeVal = cHighlightPulseDuration * 0.5f - fadeVal;
        }
        else if (mHighlightFXTimer >= pulseStart2 && mHighlightFXTimer <= pulseStart2 + cHighlightPulseDuration)
        {
            fadeVal = mHighlightFXTimer - pulseStart2;
            fadeVal = Mathf.Abs(fadeVal - cHighlightPulseDuration * 0.5f);
            fadeVal = cHighlightPulseDuration * 0.5f - fadeVal;
        }

        float fadeFloat = GoEaseQuadratic.EaseInOut(Mathf.Abs(fadeVal), 0, 1, cHighlightPulseDuration * 0.5f);
        fadeFloat = Mathf.Clamp(fadeFloat, 0, 1);

        Projector proj = mHighlightFX.GetComponent<Projector>();
        if (proj != null)
        {
            Color color = Player.Color;
            color.a = 1.0f - fadeFloat;
            proj.material.color = color;
        }
    }
    #endregion

    #region death
    /// <summary>
    /// Starts death on every member, detaches them all, then kills the squad without a killing
    /// unit. The loot path in Kill, which needs a killing unit, is therefore skipped.
    /// </summary>
    public void KillUnits(FPlayer killingPlayer, FUnit killingUnit, float capParticleLifetime = -1)
    {
        for (int i = 0; i < mUnits.Count; i++)
            mUnits[i].Unit.StartDeath(killingPlayer, killingUnit, null, false, true, capParticleLifetime);

        RemoveUnits();
        Kill(killingPlayer, null);
    }

    /// <summary>
    /// Keeps the earliest deadline; with 0.8 s already left, a new request of 1.0 s keeps 0.8.
    /// </summary>
    public void KillUnitsDelayed(float delay)
    {
        if (mWaitingToDie)
            delay = Mathf.Min(mDeathTimer, delay);
        mDeathTimer = delay;
        mWaitingToDie = true;
    }

    /// <summary>
    /// Detaches the unit if it is still a member, and kills the squad only once no members remain.
    /// </summary>
    public void KillUnit(FUnit unit, FPlayer killingPlayer, FUnit killingUnit)
    {
        // if unit still part of team, remove from squad
        if (unit != null && Contains(unit))
            RemoveUnit(unit);

        if (mUnits.Count > 0)
            return;

        Kill(killingPlayer, killingUnit);
    }

    /// <summary>
    /// Kill credit, one-time loot, the death effect and the research rollback run before the squad
    /// is queued. Loot requires a loot table, both a killing player and a killing unit, and no loot
    /// spawned yet.
    /// </summary>
    public void Kill(FPlayer killingPlayer = null, FUnit killingUnit = null)
    {
        if (killingPlayer != null)
            killingPlayer.TrackItemKill(mType, 1);

        if (FUtil.Valid(Type.LootTable) && !mSpawnedLoot && killingPlayer != null && killingUnit != null)
        {
            GenerateLoot(Type.LootTable, killingPlayer, killingUnit.Squad);
            mSpawnedLoot = true;
        }

        FImpactEffect deathEffect = FImpactEffectManager.GetImpactEffect(mType.DeathEffect);
        if (deathEffect != null)
            deathEffect.SpawnOnTarget(this);

        if (ActiveMutuallyExclusiveResearch != null)
        {
            ActiveMutuallyExclusiveResearch.Unapply();
            ActiveMutuallyExclusiveResearch = null;
        }

        if (mBuildSites != null)
        {
            for (int i = 0; i < mBuildSites.Count; i++)
            {
                if (mBuildSites[i].ControlPoint == this)
                {
                    float distance = DistanceToSquad(mBuildSites[i]);
                    // Build sites tied to this control point die after a delay that grows with
                    // distance: 0.4 s at distance 0, 0.7 s at 7.5, and 1.0 s at 15 or more.
                    float mod = 0.4f + 0.6f * Mathf.Clamp01(distance / cControlPointControlRadius);
                    mBuildSites[i].KillUnitsDelayed(mod);
                }
            }
        }

        mDying = true;
        FApp.World.QueueForDestroy(this, true);
    }

    /// <summary>
    /// Marks loot as spawned even when the type has no table, so a later Kill will not roll it
    /// again.
    /// </summary>
    public void SpawnLoot(FPlayer player)
    {
        if (player == null || mSpawnedLoot)
            return;

        if (FUtil.Valid(Type.LootTable))
            GenerateLoot(Type.LootTable, player);
        mSpawnedLoot = true;
    }
    #endregion

    #region update
    /// <summary>
    /// Per-frame driver, skipped while the world is paused or over and when the squad is dead.
    /// Order matters: membership changes are resolved first, then new units inherit orders, then
    /// the AI ticks. Dirty positions then become desired unit positions, before the timers, panels,
    /// highlight, control point ring, delayed death and targeting projector update.
    /// </summary>
    public void Update(float deltaTime)
    {
        if (FApp.World.PausedOrOver)
            return;

        if (!Alive)
            return;

        // update after changes to unit list
        if (mUnitsChanged)
        {
            UpdateSpeeds();
            UpdateFormation();
            UpdateDesiredUnitPositions();
            UpdateAvailablePowers();
            mUnitsChanged = false;

            // An emptied squad kills itself only while the world is active and the squad is not
            // already dying.
            if (FApp.World.Active)
            {
                if (mUnits.Count <= 0 && !mDying)
                {
                    Kill();
                    return;
                }
            }
        }

        // see if new units are ready to take orders
        int cnt = mUnits.Count;
        for (int i = 0; i < cnt; ++i)
        {
            if (!mUnits[i].New)
                continue;

            // New units wait until their AI is fully initialised. The flag clears after the
            // inherit attempt, whether or not an order was given.
            if (!mUnits[i].Unit.AI.FullyInitialized)
                continue;

            // squad command this unit by heritance
            InheritCommand(mUnits[i].Unit);
            mUnits[i].New = false;
        }

        // update ai
        if (mAI != null)
            mAI.Update(deltaTime);

        // update unit desired positions, and configuration if position delta
        if (mPositionChanged)
        {
            // Runs after the AI tick, so a center moved by the AI this frame is reflected in the
            // desired positions now.
            UpdateDesiredUnitPositions();
            mPositionChanged = false;
        }

        // update cooldown
        if (mCooldownTimeRemaining > 0)
            mCooldownTimeRemaining -= deltaTime;

        // update heal cooldown
        if (mHealTimer > 0)
            mHealTimer -= deltaTime;

        if (mInfoPanel != null && mInfoPanel.OnStage)
        {
            UpdateInfoPanel();

            // A timed panel fades once its countdown runs out, and then stops timing at -1.
            if (mInfoPanelTimer > 0)
            {
                mInfoPanelTimer -= deltaTime;
                if (mInfoPanelTimer <= 0)
                {
                    TurnOffInfoPanel(false);
                    mInfoPanelTimer = -1;
                }
            }
        }

        // update highlight
        if(mHighlightedSelect)
            UpdateHighlight(deltaTime);

        // update control point visual
        if (IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadControlPoint))
            UpdateControlPointRangeVisual();

        // update wait for death time
        if (mWaitingToDie && !mDying && mAlive)
        {
            mDeathTimer -= deltaTime;
            // Delayed death kills the units with no killer credited.
            if (mDeathTimer < FUtil.Epsilon)
                KillUnits(null, null);
        }

        // follow squad targeting this
        if (mTargetingProjector != null)
        {
            mTargetingProjector.transform.position = Position;
            // The projector width follows 0.7 of the reticle width.
            mTargetingProjector.GetComponent<Projector>().orthographicSize = SelectionSize.x * 0.7f;
        }
    }

    /// <summary>
    /// Hero stats win; otherwise the first member's stats are used. An empty squad keeps its
    /// previous values.
    /// </summary>
    protected void UpdateSpeeds()
    {
        // units inherit hero unit stats from squad

        // take hero stats
        if (Hero != null)
        {
            mRunSpeed = Hero.Type.RunSpeed;
            mWalkSpeed = Hero.Type.WalkSpeed;
            mMoveable = Hero.Type.Moveable;
            return;
        }

        if (mUnits == null || mUnits.Count <= 0)
            return;

        // otherwise take first available stats
        mRunSpeed = mUnits[0].Unit.Type.RunSpeed;
        mWalkSpeed = mUnits[0].Unit.Type.WalkSpeed;
        mMoveable = mUnits[0].Unit.Type.Moveable;
    }

    /// <summary>
    /// A single member sits at the center, and the reticle is its footprint (or the building's, if
    /// larger), at least 1, plus a border of 2 (1 for buildings). A 1 by 1 unit gets width 3; a 4
    /// by 4 building with a 1 by 1 unit gets 5. Otherwise, offsets come from FFormation.
    /// </summary>
    protected void UpdateFormation()
    {
        // updates formation types individually so they can rotate around
        if (mUnits.Count == 1)
        {
            mUnits[0].DesiredOffset = Vector3.zero;
            float radius = Mathf.Max(mUnits[0].Unit.Type.ObstructionSize.x, mUnits[0].Unit.Type.ObstructionSize.z);
            float edgeWidthBorder = 2;
            // size the squad reticle for a building
            if (mType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
            {
                float refSize = Mathf.Max(Type.ObstructionSize.x, Type.ObstructionSize.z);
                radius = Mathf.Max(refSize, radius);
                edgeWidthBorder = 1;
            }
            radius = Mathf.Max(1, radius); // minimum widths
            float width = radius + edgeWidthBorder; // pixel border 
            mSelectionSize = new Vector3(width, 0, width);
        }
        else
        {
            FFormation formation = new FFormation();

            List<Vector3> spots = new List<Vector3>();
            List<int> spotOrder = new List<int>();

            formation.Create(this, spots, spotOrder);

            for (int i = 0; i < Units.Count; ++i)
            {
                // Spots come back in world space, so the squad center is subtracted to store
                // offsets; spotOrder maps each member index to a spot index.
                Vector3 position = spots[spotOrder[i]] - Position;
                mUnits[i].DesiredOffset = position;
            }

            // The reticle width grows with the formation; for example, formation radius 2 gives 2
            // × 3 + 2 = 8.
            float radius = formation.Radius * 3.0f + 2;
            mSelectionSize.Set(radius, 0, radius);

            SyncSelectionSize();
        }
    }

    /// <summary>
    /// Only military squads resize. One member uses its own footprint with each side at least 1;
    /// more members use the type's footprint. Tiles are re-registered only when the size actually
    /// changes.
    /// </summary>
    protected void UpdateObstructionSize()
    {
        if (IsType(FApp.ItemTypeManager.AbstractTypeIDs.MilitarySquad))
        {
            Vector3 obSize = Vector3.zero;
            if (mUnits.Count == 1)
            {
                float width = Mathf.Max(1, mUnits[0].Unit.Type.ObstructionSize.x);
                float height = Mathf.Max(1, mUnits[0].Unit.Type.ObstructionSize.z);
                obSize.Set(width, 0, height);
            }
            else
            {
                obSize = Type.ObstructionSize;
            }

            if (!FUtil.EpsilonEqual(mObstructionSize, obSize))
                SetObstruction(obSize, true);
        }
    }

    /// <summary>
    /// Desired positions are the center plus the stored offsets, and they go stale after either
    /// changes until this runs.
    /// </summary>
    protected void UpdateDesiredUnitPositions()
    {
        // add squad position to the formation layout for all desired positions
        for (int i = 0; i < mUnits.Count; i++)
            mUnits[i].DesiredPosition = mPosition + mUnits[i].DesiredOffset;
    }

    public Vector3 GetDesiredPosition(FUnit unit)
    {
        FSquadUnit su = GetSquadUnit(unit);
        if (su == null)
            return Vector3.zero;
        return su.DesiredPosition;
    }

    /// <summary>
    /// Stops the squad AI and then every member's AI.
    /// </summary>
    public void DoStop(bool stopArmy = true)
    {
        mAI.DoStop(true, -1);
        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.AI.DoStop(true, -1, true);
    }

    /// <summary>
    /// Teleports members to their spots. It is skipped while membership is dirty, because offsets
    /// are stale until the next Update.
    /// </summary>
    public void ForceUnitsToSquadPositions(bool forceFacing)
    {
        if (mUnitsChanged)
            return;

        for (int i = 0; i < mUnits.Count; ++i)
        {
            mUnits[i].Unit.Position = mUnits[i].DesiredPosition;
            if (forceFacing)
                mUnits[i].Unit.FaceVector(mFacing);
        }
    }

    /// <summary>
    /// Issues squad moves to every member's spot with the same command and action ids, and clears
    /// the reformation flag. It is also skipped while membership is dirty.
    /// </summary>
    public void DoMoveUnitsToSquadPositions(int commandID, int squadActionID, FSquadAction.MoveTypes moveType)
    {
        if (mUnitsChanged)
            return;

        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.AI.DoSquadMove(mUnits[i].DesiredPosition, commandID, squadActionID, FSquadAction.ConvertSquadMoveTypeToUnitMoveType(moveType));
        mNeedsMoveToFormationPositions = false;
    }

    /// <summary>
    /// Idles every member and resets the rework flags and timers.
    /// </summary>
    public void DoIdleUnits()
    {
        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.AI.DoIdle(true, -1, false);
        ClearReworkUnits();
    }

    /// <summary>
    /// Flags one member for the next DoWorkUnits call made with rework set, carrying its work timer
    /// through instead of resetting it.
    /// </summary>
    public void ReworkUnit(FUnit unit, float initialWorkTimer)
    {
        FSquadUnit su = GetSquadUnit(unit);
        if (su != null)
        {
            su.Rework = true;
            su.InitialWorkTimer = initialWorkTimer;
        }
    }

    // work a target by assigning individual units
    // status is reset as a command on the squad, even if issued to units individually
    public void DoWorkUnits(FSquadActionTarget target, int commandID, int squadActionID, FSquadAction.MoveTypes moveType, FActionParams actionParams, bool rework, bool idleIfNoPower)
    {
        // Only player-issued commands (commandID other than -1) against another player's squad
        // update LastAttackedSquadID.
        if (target.Squad != null && target.Squad.Player != Player && commandID != -1)
            LastAttackedSquadID = target.Squad.ID;

        bool healArmy = false;
        for (int i = 0; i < mUnits.Count; ++i)
        {
            // New members are skipped; Update gives them orders through InheritCommand.
            if (mUnits[i].New)
                continue;

            // In a rework pass, only flagged members and idle ones are reissued; busy unflagged
            // members keep their current action.
            if (rework && !mUnits[i].Rework && !mUnits[i].Unit.AI.IsIdle)
                continue;

            if (mUnits[i].Unit.AI.IsIdle && mUnits[i].Unit.IsType(FApp.ItemTypeManager.AbstractTypeIDs.HealerUnit))
                healArmy = true;

            FUnit targetUnit = null;
            if (target.Squad != null)
                targetUnit = target.Squad.GetDesiredTarget(null);

            if (target.Squad != null)
            {
                // target is another squad
                if (target.Squad.Player != Player) // attack
                {
                    // Fresh commands start the work timer at 0; a rework keeps the value that
                    // ReworkUnit stored.
                    if (!rework)
                        mUnits[i].InitialWorkTimer = 0;
                    mUnits[i].Unit.AI.DoAttack(targetUnit, commandID, true, squadActionID, FSquadAction.ConvertSquadMoveTypeToUnitMoveType(moveType), actionParams, idleIfNoPower, mUnits[i].InitialWorkTimer);
                }
                // target is another friendly squad
                else
                {
                    // Friendly targets are worked only when the chosen unit is under construction.
                    // Members with a heal power mark the squad for an auto heal instead, and other
                    // members get no new order.
                    if (targetUnit != null && targetUnit.IsType(FApp.ItemTypeManager.AbstractTypeIDs.ConstructingUnit))
                        mUnits[i].Unit.AI.DoWork(targetUnit, commandID, true, squadActionID, FSquadAction.ConvertSquadMoveTypeToUnitMoveType(moveType), actionParams);
                    else if (mUnits[i].Unit.Type.HasHealPower())
                        healArmy = true;
                    // ignore
                }
            }
            // target is a terrain location
            else
            {
                // archers wait until a target comes in range
                if (target.Squad == null)
                {
                    // ignore
                    if (mUnits[i].Unit.Type.HasHealPower())
                        healArmy = true;
                    else
                    {
                        if (!rework)
                            mUnits[i].InitialWorkTimer = 0;
                        mUnits[i].Unit.AI.DoGroundAttack(target.Position, commandID, true, squadActionID, FSquadAction.ConvertSquadMoveTypeToUnitMoveType(moveType), actionParams, idleIfNoPower, mUnits[i].InitialWorkTimer);
                    }
                }
            }
        }
        // Triggers one auto heal for the whole squad, only if a healer was found and the heal
        // timer has run out.
        if (healArmy && CanHeal())
            mAI.DoAutoHeal();

        ClearReworkUnits();
    }

    /// <summary>
    /// Example: length 8 sets 8 s remaining, so CooldownPercentage starts at 1 and PowerAvailable
    /// is false until Update counts the remainder down.
    /// </summary>
    public void TriggerCooldown(float length)
    {
        mCooldownLength = length;
        mCooldownTimeRemaining = mCooldownLength;
    }

    public void ClearReworkUnits()
    {
        for (int i = 0; i < mUnits.Count; ++i)
        {
            mUnits[i].Rework = false;
            mUnits[i].InitialWorkTimer = -1;
        }
    }
    #endregion

    #region unit actions
    /// <summary>
    /// Heals only the first damaged member, by the tool's Heal times multiplier, with a heal effect
    /// at its position, and then stops. Returns false when no tool is given or every member is at
    /// full health.
    /// </summary>
    public bool DoHealUnits(FItemType healTool, float multiplier)
    {
        if (healTool == null)
            return false;

        bool healed = false;
        for (int i = 0; i < mUnits.Count; ++i)
        {
            if (mUnits[i].Unit.AtFullHealth)
                continue;

            FImpactEffect effect = FImpactEffectManager.GetImpactEffect("FXHealSingle");
            if (effect != null)
                effect.SpawnAtPosition(mUnits[i].Unit.Position);
            mUnits[i].Unit.DoHeal(healTool.Heal * multiplier);
            healed = true;
            break;
        }
        return healed;
    }

    // if the power section of a ToDoc contains the stun command it will pass here
    public void DoStunUnits(float duration, bool knockback, float knockbackDuration, Vector3 knockbackOffset, int commandID, int squadActionID)
    {
        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.AI.DoStun(duration, knockback, knockbackDuration, knockbackOffset, commandID, squadActionID);
    }

    public void DoRootUnits(float duration, int commandID)
    {
        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.AI.DoRoot(duration, commandID);
    }

    /// <summary>
    /// The animation type comes from the member's power matching both name and target type, then
    /// from name alone. 0 is used when neither exists or the power has type -1.
    /// </summary>
    public void DoUnitsPlayAnimForPower(float duration, string powerName, FItemType targetType, bool holdOrLoopAtEnd, float animSpeedMultiplier, int commandID, int squadActionID)
    {
        for (int i = 0; i < mUnits.Count; ++i)
        {
            int animationType = 0;
            FPowerEntry power = mUnits[i].Unit.Type.GetPower(powerName, targetType);
            if (power == null)
                power = mUnits[i].Unit.Type.GetPower(powerName);
            if (power != null)
            {
                if (power.AnimationType != -1)
                    animationType = power.AnimationType;
            }
            mUnits[i].Unit.AI.DoPlayAnim(duration, animationType, holdOrLoopAtEnd, animSpeedMultiplier, commandID, squadActionID);
        }
    }

    public void DoUnitsPlayAnim(float duration, string animName, bool holdOrLoopAtEnd, float animSpeedMultiplier, int commandID, int squadActionID)
    {
        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.AI.DoPlayAnim(duration, animName, holdOrLoopAtEnd, animSpeedMultiplier, commandID, squadActionID);
    }

    public void DoUnitsSetAnimationSpeedModifier(float animSpeedModifier)
    {
        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.AI.DoSetAnimationSpeedModifier(animSpeedModifier);
    }

    public void DoUnitsPlayParticleSystemsRecursive()
    {
        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.GO.PlayParticleSystemsAndTrailsRecursive();
    }

    public void DoUnitsStopParticleSystemsRecursive(float capParticleLifetime  = -1)
    {
        for (int i = 0; i < mUnits.Count; ++i)
            mUnits[i].Unit.GO.StopParticleSystemsAndTrailsRecursive(capParticleLifetime);
    }
    #endregion

    #region power queries
    // if a target is passed as null then a tool of the correct name is returned without checking whether the target type is viable
    public FPowerEntry GetPrimaryPower(FUnit target, string powerName)
    {
        // Returns null for a null target or name. With a hero, only the hero is asked, and a miss
        // returns null. Without a hero, the first member holding the power wins.
        if (target == null)
            return null;
        if (powerName == null)
            return null;

        if (Hero != null)
            return Hero.GetPower(powerName, target);

        for (int i = 0; i < mUnits.Count; ++i)
        {
            FPowerEntry pe = mUnits[i].Unit.GetPower(powerName, target);
            if (pe != null)
                return pe;
        }
        return null;
    }

    // if a target is passed as null then a tool of the correct name is returned without checking whether the target type is viable
    public FPowerEntry GetPrimaryPower(FSquad target, string powerName)
    {
        // Resolves the target squad to its preferred unit before looking up the power.
        if (target == null)
            return null;
        return GetPrimaryPower(target.GetDesiredTarget(null), powerName);
    }


    // if a target is passed as null then a tool of the correct name is returned without checking whether the target type is viable
    public FItemType GetPrimaryTool(FUnit target, string powerName)
    {
        // Unlike GetPrimaryPower, a miss on the hero falls back to the other members in order.
        if (target == null)
            return null;
        if (powerName == null)
            return null;

        if (Hero != null)
        {
            FItemType t = Hero.GetTool(powerName, target);
            if (t != null)
                return t;
        }

        for (int i = 0; i < mUnits.Count; ++i)
        {
            FItemType tool = mUnits[i].Unit.GetTool(powerName, target);
            if (tool != null)
                return tool;
        }
        return null;
    }

    // if a target is passed as null then a tool of the correct name is returned without checking whether the target type is viable
    public FItemType GetPrimaryTool(FSquad target, string powerName)
    {
        if (target == null)
            return null;
        return GetPrimaryTool(target.GetDesiredTarget(null), powerName);
    }
    #endregion

    #region attack range query
    /// <summary>
    /// Friendly targets report range 1. The hero's tool range is used when the hero has the tool.
    /// Otherwise the smallest range among members holding it is used; for example, ranges 5 and 3
    /// give 3. No tool anywhere gives 0.
    /// </summary>
    public float CalculateRangeForTarget(FUnit target, string toolName)
    {
        if (target == null)
            return 0;

        if (target.Player == Player)
            return 1;

        if (Hero != null)
        {
            FItemType tool = Hero.GetTool(toolName, target);
            if (tool != null)
                return tool.MaximumRange;
        }

        float tempRange = -1;
        for (int i = 0; i < mUnits.Count; i++)
        {
            FItemType tool = mUnits[i].Unit.GetTool(toolName, target);
            if (tool == null)
                continue;

            if (tempRange < 0 || tool.MaximumRange < tempRange) // using minimum!
                tempRange = tool.MaximumRange;
        }
        if (tempRange < 0)
            return 0;
        return tempRange;
    }

    /// <summary>
    /// Looks up the Charge tool while charging and the Attack tool otherwise.
    /// </summary>
    public float CalculateRangeForTarget(FSquad target)
    {
        string attackName = "Attack";
        if (Charging)
            attackName = "Charge";
        return CalculateRangeForTarget(target, attackName);
    }

    public float CalculateRangeForTarget(FSquad target, string toolName)
    {
        if (target == null)
            return 0;

        return CalculateRangeForTarget(target.GetDesiredTarget(null), toolName);
    }

    // max ranged attack not knowing details of the target
    public float CalculateGenericMaximumRange()
    {
        // Largest MaximumRange over every power of every member, resolved through the owner's item
        // types; 0 when none resolve.
        float tempRange = -1;
        for (int i = 0, cnt = mUnits.Count; i < cnt; ++i)
        {
            for (int j = 0, jcnt = mUnits[i].Unit.Type.PowerEntries.Count; j < jcnt; ++j)
            {
                FItemType tool = Player.GetItemType(mUnits[i].Unit.Type.PowerEntries[j].ToolName);
                if (tool != null)
                    if (tool.MaximumRange > tempRange)
                        tempRange = tool.MaximumRange;
            }
        }

        if (tempRange < 0)
            tempRange = 0;
        return tempRange;
    }
    #endregion

    #region attack range query - minimum
    /// <summary>
    /// Same selection as CalculateRangeForTarget but on MinimumRange and without the friendly
    /// shortcut; an invalid tool name gives 0.
    /// </summary>
    public float CalculateMinimumRangeForTarget(FUnit target, string toolName)
    {
        if (target == null)
            return 0;
        if (!FUtil.Valid(toolName))
            return 0;

        if (Hero != null)
        {
            FItemType tool = Hero.GetTool(toolName, target);
            if (tool != null)
                return tool.MinimumRange;
        }

        float tempRange = -1;
        for (int i = 0; i < mUnits.Count; i++)
        {
            FItemType tool = mUnits[i].Unit.GetTool(toolName, target);
            if (tool == null)
                continue;

            if (tempRange < 0 || tool.MinimumRange < tempRange) // using minimum!
                tempRange = tool.MinimumRange;
        }
        if (tempRange < 0)
            return 0;
        return tempRange;
    }

    public float CalculateMinimumRangeForTarget(FSquad target, string toolName)
    {
        if (target == null)
            return 0;

        return CalculateMinimumRangeForTarget(target.GetDesiredTarget(null), toolName);
    }

    /// <summary>
    /// True when any member's Attack tool against the target squad's preferred unit is melee;
    /// friendly targets and targets with no live unit give false.
    /// </summary>
    public bool IsMeleeAttackForTarget(FSquad target)
    {
        if (target == null)
            return false;

        FUnit targetUnit = target.GetDesiredTarget(null);
        if (targetUnit == null)
            return false;

        if (target.Player == Player)
            return false;

        for (int i = 0; i < mUnits.Count; i++)
        {
            FItemType tool = mUnits[i].Unit.GetTool("Attack", targetUnit);
            if (tool == null)
                continue;

            if (tool.Melee)
                return true;
        }

        return false;
    }
    #endregion

    #region control point
    /// <summary>
    /// Creates the list lazily; a duplicate returns false.
    /// </summary>
    public bool AddBuildSite(FSquad site)
    {
        if (mBuildSites == null)
            mBuildSites = new List<FSquad>();
        if (mBuildSites.Contains(site))
            return false;
        mBuildSites.Add(site);
        return true;
    }

    /// <summary>
    /// Also clears the site's control point when it points to this squad.
    /// </summary>
    public void RemoveBuildSite(FSquad site)
    {
        if (site == null)
            return;
        if (!mBuildSites.Contains(site))
            return;

        if (site.ControlPoint == this)
            site.ControlPoint = null;
        mBuildSites.Remove(site);
    }

    public void SetControlPoint(FSquad controlPoint)
    {
        mControlPoint = controlPoint;
    }

    public void OverrideUnitVisuals(string newVisual)
    {
        for (int i = 0; i < mUnits.Count; i++)
        {
            mUnits[i].Unit.OverrideVisual(newVisual);
        }
    }
    #endregion

    #region guard status
    /// <summary>
    /// Creates the list lazily; a duplicate returns false. The other squad's link back is set
    /// separately through GuardTarget.
    /// </summary>
    public bool AddGuardian(FSquad squad)
    {
        if (mGuardians == null)
            mGuardians = new List<FSquad>();
        if (mGuardians.Contains(squad))
            return false;
        mGuardians.Add(squad);
        return true;
    }

    public bool RemoveGuardian(FSquad squad)
    {
        if (mGuardians == null)
            return false;
        if (!mGuardians.Contains(squad))
            return false;
        mGuardians.Remove(squad);
        return true;
    }

    public void SetGuardTarget(FSquad squad)
    {
        mGuardTarget = squad;
    }
    #endregion
    
    #region health
    /// <summary>
    /// Ratio of the first member's hitpoints to its maximum; 0 for an empty squad or a zero
    /// maximum.
    /// </summary>
    public float GetHeroHealth()
    {
        if (mUnits.Count <= 0)
            return 0;

        float hp = mUnits[0].Unit.Hitpoints;
        float mhp = mUnits[0].Unit.MaximumHitpoints;
        if (mhp < FUtil.Epsilon)
            return 0;
        return hp / mhp;
    }

    /// <summary>
    /// A pooled ratio, not an average of ratios: members at 10/10 and 0/40 give 10/50 = 0.2.
    /// </summary>
    public float GetHealth()
    {
        if (mUnits.Count <= 0)
            return 0;

        float hp = 0;
        float mhp = 0;
        for (int i = 0; i < mUnits.Count; i++)
        {
            hp += mUnits[i].Unit.Hitpoints;
            mhp += mUnits[i].Unit.MaximumHitpoints;
        }
        if (mhp < FUtil.Epsilon)
            return 0;
        return hp / mhp;
    }

    /// <summary>
    /// Sums maximums from the member types, whereas GetHealth uses each unit's current maximum.
    /// </summary>
    public float GetMaximumHitpoints()
    {
        if (mUnits.Count <= 0)
            return 0;

        float max = 0;
        for (int i = 0; i < mUnits.Count; i++)
            max += mUnits[i].Unit.Type.MaximumHitpoints;
        return max;
    }

    public bool NeedsHeal()
    {
        for (int i = 0; i < mUnits.Count; i++)
        {
            if (!mUnits[i].Unit.AtFullHealth)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Requires the target to need healing. It then returns the first heal power any healer member
    /// holds against any target member's type, provided the power's tool heals a positive amount.
    /// </summary>
    public bool CanHealSquad(FSquad targetSquad, out FPowerEntry healPower)
    {
        healPower = null;
        if (!targetSquad.NeedsHeal())
            return false;

        for (int i = 0; i < mUnits.Count; ++i)
        {
            if (mUnits[i].Unit.Type.HasHealPower())
            {
                for (int tc = 0; tc < targetSquad.Units.Count; ++tc)
                {
                    FPowerEntry power = mUnits[i].Unit.Type.HasPower(FPowerEntry.Actions.Heal, targetSquad.Units[tc].Unit.Type);
                    if (power != null)
                    {
                        FItemType toolType = power.GetToolType(Player);
                        if(toolType != null && toolType.Heal > 0.0f)
                        {
                            healPower = power;
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    public void AdjustHitpoints(float v)
    {
        for (int i = 0; i < mUnits.Count; i++)
            mUnits[i].Unit.AdjustHitpoints(v);
    }

    public void SetHitpointsToPercentage(float v, float min)
    {
        for (int i = 0; i < mUnits.Count; i++)
            mUnits[i].Unit.SetHitpointsToPercentage(v, min);
    }
    #endregion

    #region flash
    public void Flash()
    {
        for (int i = 0; i < mUnits.Count; i++)
            mUnits[i].Unit.Flash();
    }

    public void FlashInvalid()
    {
        for(int i=0; i < mUnits.Count; i++)
            mUnits[i].Unit.FlashInvalid();
    }
    #endregion

    #region loot
    /// <summary>
    /// Rolls the table for the recipient, then consumes the list from the front, folding duplicates
    /// into one count: A, B, A yields A twice, then B once. Null entries are dropped. Nothing
    /// happens, cards included, without a recipient or when the roll returns null.
    /// </summary>
    public void GenerateLoot(string lootTable, FPlayer recipientPlayer, FSquad killingSquad = null)
    {
        if (recipientPlayer == null)
            return;

        FLootTable table = FApp.LootTableManager.GetLootTable(lootTable);
        List<FItemType> items = FApp.ItemTypeManager.RollItems(recipientPlayer, table, null, killingSquad);
        if (items == null)
            return;

        int fIX = 0; // count flyoffs per icon for spacing

        // adjust in place
        while (items.Count > 0)
        {
            if (items[0] == null)
            {
                items.RemoveAt(0);
                continue;
            }

            int amount = 1;
            for (int i = 1; i < items.Count; i++)
            {
                if (items[i] == items[0])
                {
                    amount++;
                    items.RemoveAt(i);
                    i--;
                }
            }

            // resources
            if (items[0].IsResource)
            {
                int resourceID = FApp.ResourceManager.GetID(items[0].Resource);
                // Resource counts scale by the salvage bonus and truncate; for example, 3 × 1.5
                // gives 4.
                amount = (int)(amount * recipientPlayer.SalvageBonusMultiplier);
                recipientPlayer.AdjustResourceAmount(resourceID, (float)amount, true, true);

                // flyoffs for local player
                if (recipientPlayer == FApp.World.ControlPlayer)
                {
                    Vector2 sp = (Vector2)ScreenPosition;
                    Vector2 spPrime = sp;
                    // The flyoff ends 96 × (group index + 1) units to the right: 96, 192, and so
                    // on. fIX counts every group, resource or not.
                    spPrime.x += 96 * (fIX + 1);
                    FApp.HUD.PageGame.QueueFlyoffResource(resourceID, -1, Mathf.FloorToInt(amount * recipientPlayer.ResourceHandicap), sp, spPrime, false, Position);
                    FApp.HUD.PageGame.UpdateResources = true;
                }
            }

            // health orbs
            if (items[0].Name == "HealthOrb" && killingSquad != null && killingSquad.Player == FApp.World.ControlPlayer)
            {
                // Orbs are spread by the fraction i / (count - 1), so three orbs get 0, 0.5 and 1.
                // An orb whose DoOrb call fails is queued for destruction.
                for (int i = 0; i < items[0].ProjectileCount; ++i)
                {
                    FUnit unit = FApp.World.CreateUnit(items[0], Position, FApp.World.WorldPlayer, null);
                    if (unit != null && !unit.AI.DoOrb(i / (items[0].ProjectileCount - 1.0f), Position, killingSquad.Player, killingSquad))
                        FApp.World.QueueForDestroy(unit);
                }
            }
            items.RemoveAt(0);
            fIX++;
        }

        // cards multi fire for 1 drop
        FApp.CardManager.RollCards(recipientPlayer, FApp.PlayerData, table, null);
    }
    #endregion

    #region farm status
    /// <summary>
    /// Creates the list lazily; a duplicate returns false.
    /// </summary>
    public bool AddFarm(FSquad squad)
    {
        if (mFarms == null)
            mFarms = new List<FSquad>();
        if (mFarms.Contains(squad))
            return false;
        mFarms.Add(squad);
        return true;
    }

    /// <summary>
    /// Refuses once the type's farm cap is reached. Candidate spots around the squad, sized for the
    /// farm, are weighted by distance from the control point, or from the squad when there is none.
    /// The farthest spot is chosen.
    /// </summary>
    public bool FindFarmPlacement(FItemType farmType, out Vector3 point)
    {
        if (mFarms != null && mFarms.Count >= mType.MaximumFarms)
        {
            point = Vector3.zero;
            return false;
        }

        if (mFarmPlacements == null)
            mFarmPlacements = new List<FWeightedPlacement>();
        else
            mFarmPlacements.Clear();

        // find tile around the console that isn't obstructed
        AddWeightedPlacements(Position, farmType.ObstructionSize, mFarmPlacements, false, mControlPoint);

        // find farthest point
        return FindPlacementByDistance(mFarmPlacements, false, out point);
    }

    /// <summary>
    /// Picks the highest weight, or the lowest when closest is set; ties keep the earlier entry. An
    /// empty or null list returns false with a zero point.
    /// </summary>
    public bool FindPlacementByDistance(List<FWeightedPlacement> placements, bool closest, out Vector3 point)
    {
        if (placements == null || placements.Count <= 0)
        {
            point = Vector3.zero;
            return false;
        }

        float distance = placements[0].Weight;
        point = placements[0].Position;

        for (int i = 1; i < placements.Count; i++)
        {
            if (!closest)
            {
                if (placements[i].Weight > distance)
                {
                    distance = placements[i].Weight;
                    point = placements[i].Position;
                }
            }
            else if (placements[i].Weight < distance)
            {
                distance = placements[i].Weight;
                point = placements[i].Position;
            }
        }
        return true;
    }

    public bool HasFarmAtPosition(Vector3 point)
    {
        if (mFarms == null)
            return false;
        for (int i = 0; i < mFarms.Count; i++)
        {
            if (FUtil.EpsilonEqual(mFarms[i].Position, point))
                return true;
        }
        return false;
    }

    // include a weight that can be used to place farms closer to or further from the center of the control point
    public void AddWeightedPlacements(Vector3 centerPoint, Vector3 size, List<FWeightedPlacement> placements, bool allowDiagonals, FSquad referenceSquad)
    {
        // Cases 0-3 sit directly to the -z, +x, +z and -x sides of the center; cases 4-7 add the
        // diagonals when allowed. Each spot is offset by half the candidate size plus half this
        // squad's footprint. With footprint 4, farm 2 and center (10,0,10), case 1 lands at x = 10
        // + 1 + 2 = 13.
        int iterations = 4;
        if (allowDiagonals)
            iterations = 8;

        float minX, maxX, minZ, maxZ;
        FApp.World.Terrain.GetTerrainExtents(out minX, out maxX, out minZ, out maxZ);

        Vector3 point = Vector3.zero;
        for (int i = 0; i < iterations; i++) // manhatten distances
        {
            switch (i)
            {
                case 0:
                    point.x = centerPoint.x;
                    point.z = centerPoint.z - size.z / 2 - mObstructionSize.z / 2;
                    break;
                case 1:
                    point.x = centerPoint.x + size.x / 2 + mObstructionSize.x / 2;
                    point.z = centerPoint.z;
                    break;
                case 2:
                    point.x = centerPoint.x;
                    point.z = centerPoint.z + size.z / 2 + mObstructionSize.z / 2;
                    break;
                case 3:
                    point.x = centerPoint.x - size.x / 2 - mObstructionSize.x / 2;
                    point.z = centerPoint.z;
                    break;
                case 4:
                    point.x = centerPoint.x + size.x / 2 + mObstructionSize.x / 2;
                    point.z = centerPoint.z - size.z / 2 - mObstructionSize.z / 2;
                    break;
                case 5:
                    point.x = centerPoint.x + size.x / 2 + mObstructionSize.x / 2;
                    point.z = centerPoint.z + size.z / 2 + mObstructionSize.z / 2;
                    break;
                case 6:
                    point.x = centerPoint.x - size.x / 2 - mObstructionSize.x / 2;
                    point.z = centerPoint.z + size.z / 2 + mObstructionSize.z / 2;
                    break;
                case 7:
                    point.x = centerPoint.x - size.x / 2 - mObstructionSize.x / 2;
                    point.z = centerPoint.z - size.z / 2 - mObstructionSize.z / 2;
                    break;
            }

            // Spots that would extend past the terrain, duplicate an existing candidate or overlap
            // an obstruction are dropped.
            if (point.x - size.x / 2 < minX || point.x + size.x / 2 > maxX || 
                point.z - size.z / 2 < minZ || point.z + size.z / 2 > maxZ)
                continue;

            bool taken = false;
            for (int j = 0; j < placements.Count; j++)
            {
                if (FUtil.EpsilonEqual(point, placements[j].Position))
                {
                    taken = true;
                    break;
                }
            }
            if (taken)
                continue;

            if (FApp.World.Terrain.IsObstructed(point, size))
                continue;

            // The weight is the flat distance from the reference squad, or from this squad when
            // none is given.
            float weight = 0;
            if (referenceSquad != null)
                weight = referenceSquad.DistanceToPoint(point);
            else
                weight = DistanceToPoint(point);

            placements.Add(new FWeightedPlacement(point, weight));
        }
    }

    /// <summary>
    /// Gathers orthogonal spots around every existing item, all weighted by distance from the first
    /// item, then removes candidates that coincide with an item's position.
    /// </summary>
    public void AddOrthogonalPlacements(List<FSquad> existingItems, Vector3 size, List<FWeightedPlacement> placements, FSquad referenceSquad)
    {
        if (existingItems == null || existingItems.Count <= 0)
            return;

        for (int i = 0; i < existingItems.Count; i++)
        {
            AddWeightedPlacements(existingItems[i].Position, size, placements, false, existingItems[0]);
        }

        // remove any existing spots
        for (int i = 0; i < existingItems.Count; i++)
        {
            // Stepping back after RemoveAt re-checks the entry that shifted into the slot.
            for (int j = 0; j < placements.Count; j++)
            {
                if (FUtil.EpsilonEqual(existingItems[i].Position, placements[j].Position))
                {
                    placements.RemoveAt(j);
                    j--;
                }
            }
        }
    }
    #endregion

    #region query squad status
    /// <summary>
    /// Requires an owner and at least one member.
    /// </summary>
    public bool CanBeCommanded()
    {
        if (Player == null)
            return false;

        if (mUnits.Count == 0)
            return false;

        return true;
    }

    public bool CanAttack()
    {
        for (int i = 0; i < mUnits.Count; i++)
            if (mUnits[i].Unit.Type.HasAttackPower())
                return true;
        return false;
    }

    /// <summary>
    /// True only when some member has a heal power and the heal timer has reached zero or below.
    /// </summary>
    public bool CanHeal()
    {
        for (int i = 0; i < mUnits.Count; i++)
            if (mUnits[i].Unit.Type.HasHealPower() && mHealTimer <= 0)
                return true;
        return false;
    }

    public bool CanCollect(FItemType targetType)
    {
        for (int i = 0; i < mUnits.Count; i++)
            if (mUnits[i].Unit.Type.HasCollectPower(targetType))
                return true;

        return false;
    }

    public bool CanWander()
    {
        return mType.Wanders;
    }

    // should this return a power too?
    public bool CanWork(FSquad target, out string powerName)
    {
        // Reports the first member power that can work the target; powerName stays empty when none
        // can.
        powerName = string.Empty;
        if (target == null)
            return false;

        for (int i = 0; i < mUnits.Count; i++)
        {
            FUnit unit = mUnits[i].Unit;
            FPowerEntry power = unit.CanWork(target);
            if (power != null)
            {
                powerName = power.Name;
                return true;
            }
        }

        return false;
    }
    #endregion

    #region empowerments
    /// <summary>
    /// Multiplies BuildEmpower over every live worker unit whose current work tool empowers
    /// building. Two such units at 1.5 give 2.25; none gives 1.
    /// </summary>
    public float GetWorkerEmpowerFactor()
    {
        float buildMultiplier = 1.0f;

        for (int i = 0; i < mWorkers.Count; i++)
        {
            FSquad worker = mWorkers[i];
            if (worker == null)
                continue;

            for (int u = 0; u < worker.Units.Count; u++)
            {
                FUnit unit = worker.Units[u].Unit;
                if (unit == null)
                    continue;

                if (!unit.Alive || unit.Dying)
                    continue;

                FUnitActionWork unitWork = unit.AI.GetControlAction() as FUnitActionWork;
                if (unitWork == null || unitWork.Tool == null)
                    continue;

                if (unitWork.Tool.DoesBuildEmpower)
                    buildMultiplier *= unitWork.Tool.BuildEmpower;
            }
        }

        return buildMultiplier;
    }

    /// <summary>
    /// Appends, without clearing the list, each of the owner's squads of the named type whose AI
    /// target is this squad.
    /// </summary>
    public void GetSquadsTaskedOn(List<FSquad> empoweringSquads, string itemTypeName)
    {
        List<FSquad> attackers = new List<FSquad>();
        Player.GetSquads(itemTypeName, false, attackers);
        if (attackers.Count <= 0)
            return;

        for (int i = 0; i < attackers.Count; i++)
        {
            FSquad attacker = attackers[i];
            if (attacker == null)
                continue;

            if (attacker.AI.GetTargetSquad() == this)
            {
                empoweringSquads.Add(attacker);
            }
        }
    }
    #endregion

    #region status changes
    protected void HandleTapStart(FUICollider button, FTouch touch)
    {
        if (FApp.World != null)
            FApp.World.TapOnSquad(this);
    }
    #endregion

    #region surrounding offsets
    /// <summary>
    /// Builds the ring of surround slots for one integer range around a building that uses surround
    /// positions; other types get no entry. The radius is the building's radius plus the range, and
    /// slots are spaced by the attacker's diameter plus 1. Radius 2, range 3 and attacker radius
    /// 0.5 give floor(31.4 / 2) = 15 slots, 24° apart.
    /// </summary>
    protected void ComputeSurroundOffsets(int range, float attackerObstructionRadius)
    {
        List<FSurroundOffset> ofs = mSurroundOffsetsByRange.Get(range);
        if (ofs != null)
            return;

        if (!mType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
            return;

        if (!mType.UsesSurroundPosition)
            return;

        float spaceBetween = 1;

        ofs = new List<FSurroundOffset>();
        // The list is cached before it is filled, so the first attacker's radius fixes the slot
        // layout for this range.
        mSurroundOffsetsByRange.Add(range, ofs);

        float radius = GetObstructionRadius() + range;

        // compute a perimeter circle to determine how any bodies could fit around the passed size.
        float circumference = 2 * Mathf.PI * radius;

        float minX, maxX, minZ, maxZ;
        FApp.World.Terrain.GetTerrainExtents(out minX, out maxX, out minZ, out maxZ);

        // An attacker wider than the whole circumference gives a count of 0, and no slots are
        // added.
        int numberPointsFitting = Mathf.FloorToInt(circumference / (attackerObstructionRadius * 2 + spaceBetween));
        float arc = 2 * Mathf.PI / numberPointsFitting;
        for (int i = 0; i < numberPointsFitting; ++i)
        {
            float angle = arc * i;
            Vector3 result = Vector3.zero;
            result.x = Mathf.Sin(angle);
            result.z = Mathf.Cos(angle);

            // Offsets are stored relative to the center; the reserve step adds the current
            // Position back.
            Vector3 surroundPos = result * radius;
            Vector3 desiredPosition = Position + surroundPos;

            // clamp
            if (desiredPosition.x < minX || desiredPosition.x > maxX ||
                    desiredPosition.z < minZ || desiredPosition.z > maxZ)
                continue;

            // clamp to ground pass
            FTerrainTile tile = FApp.World.Terrain.GetTileFromWorldPoint(desiredPosition);
            // Slots off the terrain or impassable for the attacker are left out. Passability here
            // uses the attacker radius rounded, while reservation re-checks it floored.
            if (tile == null || !tile.IsTerrainPassable(Mathf.RoundToInt(attackerObstructionRadius)))
                continue;

            FSurroundOffset so = new FSurroundOffset();
            so.Offset = surroundPos;
            so.Used = false;

            ofs.Add(so);
        }
    }

    // reserves the closest surround point that isn't in use
    public bool ReserveClosestSurroundOffset(Vector3 pos, float range, float attackerRadius, bool forwardFacingPositionsOnly, ref Vector3 surroundPos, ref int surroundIndex)
    {
        // The range is floored to pick the cached ring, so 3.9 and 3 share one. Returns false when
        // no ring exists or no free usable slot remains.
        int intRange = Mathf.FloorToInt(range);
        ComputeSurroundOffsets(intRange, attackerRadius);
        List<FSurroundOffset> ofs = mSurroundOffsetsByRange.Get(intRange);
        if (ofs == null)
            return false;

        Vector3 deltaPos = pos - Position;
        int closestSurroundIX = -1;
        float distance = float.MaxValue;

        for (int i = 0; i < ofs.Count; ++i)
        {
            // consider taken
            if (ofs[i].Used)
                continue;

            // not reachable
            if (forwardFacingPositionsOnly)
            {
                // The forward-only filter keeps slots whose offset z is at most 0.1.
                if (ofs[i].Offset.z > 0.1f)
                    continue;
            }

            FTerrainTile tile = FApp.World.Terrain.GetTileFromWorldPoint(Position + ofs[i].Offset);
            if (tile == null || !tile.IsPassable(Mathf.FloorToInt(attackerRadius)))
                continue;

            // Chooses by squared flat distance between the attacker's offset from the center and
            // each slot's offset.
            var fd = deltaPos - ofs[i].Offset;
            fd.y = 0;
            var sd = fd.sqrMagnitude;
            if (sd < distance)
            {
                closestSurroundIX = i;
                distance = sd;
            }
        }

        if (closestSurroundIX >= 0)
        {
            surroundPos = Position + ofs[closestSurroundIX].Offset;
            surroundIndex = closestSurroundIX;
            // The reservation stays until UnreserveSurroundOffset is called with the same floored
            // range and this index.
            ofs[closestSurroundIX].Used = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unknown ranges and out-of-range indexes are ignored.
    /// </summary>
    public void UnreserveSurroundOffset(float range, int index)
    {
        int intRange = Mathf.FloorToInt(range);
        List<FSurroundOffset> ofs = mSurroundOffsetsByRange.Get(intRange);
        if (ofs == null)
            return;

        if (index < 0 || index >= ofs.Count)
            return;

        ofs[index].Used = false;
    }
    #endregion

    #region squad modifier application
    // applies an effect to all units
    public void ApplyUnitModifiers(FUnitModifier mod, bool apply)
    {
        // Applies or removes the modifier on every non-null member, then refreshes the status icon
        // over the squad.
        for (int i = 0; i < Units.Count; i++)
        {
            if (Units[i] != null && Units[i].Unit != null)
            {
                if (apply)
                    Units[i].Unit.ApplyModifier(mod, false);
                else
                    Units[i].Unit.UnapplyModifier(mod, false);
            }
        }

        SyncUnitModifierUI();
    }

    /// <summary>
    /// The first member with a valid modifier icon sets the icon. The sprite is created under the
    /// UI node once and re-skinned afterwards, and it is removed when no member has an icon.
    /// </summary>
    public void SyncUnitModifierUI()
    {
        // modifier status
        string iconNameOverride = null;
        for (int i = 0; i < Units.Count; i++)
        {
            iconNameOverride = Units[i].Unit.GetModifierIcon();
            if(FUtil.Valid(iconNameOverride))
                break;
        }

        // sync the modifier icon to the effect
        if (FUtil.Valid(iconNameOverride))
        {
            if (mModNode == null)
            {
                // create the condition ui icon
                mModNode = new FSprite(iconNameOverride);
                mModNode.AddSimpleConstraint(cModNodeSize.x, cModNodeSize.y);
                mUINode.AddChild(mModNode);

                // pop out the highly scoped unit condition node and reorganize the ui to accomodate
                mUINode.ResizeChildren();
            }
            else
            {
                mModNode.SetSprite(iconNameOverride);
            }
        }
        else
        {
            // interupt other effects
            if (mModNode != null)
            {
                mModNode.RemoveFromContainer();
                mModNode.Dispose();
                mModNode = null;
            }
        }
    }
    #endregion

    #region resources
    /// <summary>
    /// Returns 0 for a squad with no bucket.
    /// </summary>
    public float GetResources(int resourceID)
    {
        if (mResources == null)
            return 0;
        return mResources.GetAmount(resourceID);
    }

    /// <summary>
    /// Creates an empty bucket on first write; always returns true.
    /// </summary>
    public bool SetResources(int resourceID, float resourceAmount)
    {
        if (mResources == null)
            mResources = new FResourceBucket();
        mResources.SetAmount(resourceID, resourceAmount);
        return true;
    }
    #endregion

    #region workers
    /// <summary>
    /// Null and duplicate workers are ignored, so the AI is notified once per worker.
    /// </summary>
    public void AddWorker(FSquad squad)
    {
        if (squad == null)
            return;
        if (mWorkers.Contains(squad))
            return;
        mWorkers.Add(squad);

        mAI.NotifyWorker(squad);
    }

    public void RemoveWorker(FSquad squad)
    {
        if (squad == null)
            return;
        mWorkers.Remove(squad);
    }
    #endregion

    #region query
    /// <summary>
    /// Appends positions; the caller must clear the list first if needed.
    /// </summary>
    public void GetUnitPositions(List<Vector3> positions)
    {
        for (int i = 0; i < Units.Count; i++)
        {
            positions.Add(Units[i].Unit.Position);
        }
    }
    #endregion

    #region extra ui nodes
    /// <summary>
    /// Builds the name panel with a 40% black background stretched to its edges and a white
    /// 24-point label. TurnOnInfoPanel adds it to the stage. Does nothing before the UI node exists
    /// or if the panel is already built.
    /// </summary>
    protected void CreateInfoPanel()
    {
        if (mUINode == null)
            return;
        if (mInfoPanel != null || mInfoPanelText != null)
            return;

        mInfoPanel = new FNode(string.Empty);
        mInfoPanel.AddSimpleConstraint(cInfoPanelSize);

        FNode bg = new FSlicedSprite("BlackSquare.png", -1f);
        bg.Alpha = 0.4f;
        bg.AddConstraint(FNode.Sides.Left, null, FNode.Sides.Left, 0);
        bg.AddConstraint(FNode.Sides.Right, null, FNode.Sides.Right, 0);
        bg.AddConstraint(FNode.Sides.Top, null, FNode.Sides.Top, 0);
        bg.AddConstraint(FNode.Sides.Bottom, null, FNode.Sides.Bottom, 0);
        mInfoPanel.AddChild(bg);

        mInfoPanelText = new FLabel(FHUD.DefaultFontStyle, string.Empty, 24f);
        mInfoPanelText.Color = Color.white;
        mInfoPanelText.AddSimpleConstraint(cInfoPanelTextSize);
        mInfoPanel.AddChild(mInfoPanelText);
    }

    /// <summary>
    /// Follows a point 3 units above the center, shifted on screen by cInfoPanelOffset.
    /// </summary>
    protected void UpdateInfoPanel()
    {
        if (mInfoPanel == null || mInfoPanelText == null)
            return;
        Vector3 newPoint = mPosition;
        newPoint.y += 3;
        Vector3 screenPosition = FApp.World.GetScreenPosition(newPoint);
        screenPosition.x += cInfoPanelOffset.x;
        screenPosition.y += cInfoPanelOffset.y;
        mInfoPanel.Position = screenPosition;
    }

    /// <summary>
    /// Adds the panel to the stage, restoring full alpha if a fade-out removed it, shows the type's
    /// visible name and refits the panel to the text; text of 100 by 30 gives 120 by 40. timesOut
    /// starts the cInfoPanelTimeout countdown; otherwise -1 keeps the panel up.
    /// </summary>
    public void TurnOnInfoPanel(bool timesOut = true)
    {
        if (mUINode == null)
            return;

        if (mInfoPanel == null)
        {
            CreateInfoPanel();
            FApp.World.RenderStage.AddChild(mInfoPanel);
        }
        else if (!mInfoPanel.OnStage)
        {
            mInfoPanel.Alpha = 1;
            FApp.World.RenderStage.AddChild(mInfoPanel);
        }

        mInfoPanelText.Text = Type.VisibleName;

        mInfoPanel.HandleResize();
        Vector2 pSize = cInfoPanelSize;
        pSize.x = cInfoPanelSize.x - cInfoPanelTextSize.x + mInfoPanelText.TextWidth;
        pSize.y = cInfoPanelSize.y - cInfoPanelTextSize.y + mInfoPanelText.TextHeight;
        mInfoPanel.AddSimpleConstraint(pSize);
        mInfoPanel.HandleResize();

        UpdateInfoPanel();

        if (timesOut)
            mInfoPanelTimer = cInfoPanelTimeout;
        else
            mInfoPanelTimer = -1;
    }

    /// <summary>
    /// Removes the panel instantly, or after a 0.2 s fade to alpha 0; the node is kept for reuse.
    /// </summary>
    public void TurnOffInfoPanel(bool instant = true)
    {
        if (mUINode == null)
            return;

        if (mInfoPanel == null)
            return;

        if (instant)
        {
            mInfoPanel.RemoveFromContainer();
        }
        else
        {
            FNodeActionSequence seq = new FNodeActionSequence(
                new FNodeActionTweenPropertyToFloat(0.2f, "Alpha", 0, GoEaseType.SineInOut),
                new FNodeActionCallMethod(() => { mInfoPanel.RemoveFromContainer(); }, true));
            mInfoPanel.AddAction(seq);
        }
    }

    /// <summary>
    /// Stacks a background, an icon, a half-transparent radial timer and a hidden cancel mark at
    /// three-quarter size. The full-screen background collider is built here but is only on stage
    /// while the panel is selected.
    /// </summary>
    protected void CreateTrainingPanel()
    {
        if (mUINode == null)
            return;

        if (mTrainingPanel != null)
            return;

        mTrainingPanel = new FNode(string.Empty);
        mTrainingPanel.AddSimpleConstraint(cTrainingPanelSize);

        FSprite bg = new FSprite("VectorBox04.png");
        bg.AddSimpleConstraint(cTrainingPanelSize);
        mTrainingPanel.AddChild(bg);

        mTrainingPanelIcon = new FSprite("SwordsmanWaterIcon.png");
        mTrainingPanelIcon.AddSimpleConstraint(cTrainingPanelSize);
        mTrainingPanel.AddChild(mTrainingPanelIcon);

        mTrainingPanelTimer = new FRadialWipeSprite("OffScreenIndicator.png", false, 0f, 1f);
        mTrainingPanelTimer.Alpha = 0.5f;
        mTrainingPanelTimer.AddSimpleConstraint(cTrainingPanelSize);
        mTrainingPanel.AddChild(mTrainingPanelTimer);

        mTrainingCancelX = new FSprite("Crossmark.png");
        mTrainingCancelX.AddSimpleConstraint(cTrainingPanelSize * 0.75f);
        mTrainingPanel.AddChild(mTrainingCancelX);
        mTrainingCancelX.Visible = false;

        mTrainingBackgroundCollider = new FUICollider("BackgroundColliderTrainingPanel", false);
        mTrainingBackgroundCollider.SignalPress += HandleBackgroundTap;
        mTrainingBackgroundCollider.SetSize(Mathf.FloorToInt(Futile.Screen.Width), Mathf.FloorToInt(Futile.Screen.Height));
        mTrainingBackgroundCollider.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0);
        mTrainingBackgroundCollider.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0);
    }

    /// <summary>
    /// The wipe shows the remaining part; for example, progress 0.25 gives 0.75.
    /// </summary>
    public void UpdateTrainingPanel(float progress)
    {
        if (mTrainingPanel.OnStage && mTrainingPanelTimer != null)
        {
            mTrainingPanelTimer.percentage = (1.0f - progress);
        }
    }

    /// <summary>
    /// Attaches the panel to the UI node on first use or after removal, swaps in the icon, and
    /// resets the selection and the wipe to full.
    /// </summary>
    public void TurnOnTrainingPanel(string icon)
    {
        if (mUINode == null || !FUtil.Valid(icon))
            return;

        if (mTrainingPanel == null)
        {
            CreateTrainingPanel();
            mUINode.AddChild(mTrainingPanel);
            mUINode.ResizeChildren();
        }
        else if (!mTrainingPanel.OnStage)
        {
            mTrainingPanel.Alpha = 1;
            mUINode.AddChild(mTrainingPanel);
        }

        if (mTrainingPanelIcon != null)
            mTrainingPanelIcon.SetSprite(icon);

        UnselectTrainingPanel();
        UpdateTrainingPanel(0);
    }

    /// <summary>
    /// Drops any selection first, which takes the background collider off the stage, then removes
    /// the panel instantly or after a fade.
    /// </summary>
    public void TurnOffTrainingPanel(bool instant = true)
    {
        if (mUINode == null)
            return;

        if (mTrainingPanel == null)
            return;

        UnselectTrainingPanel();

        if (instant)
        {
            mUINode.RemoveChild(mTrainingPanel);
        }
        else
        {
            FNodeActionSequence seq = new FNodeActionSequence(
                new FNodeActionTweenPropertyToFloat(0.2f, "Alpha", 0, GoEaseType.SineInOut),
                new FNodeActionCallMethod(() => { mTrainingPanel.RemoveFromContainer(); }, true));
            mTrainingPanel.AddAction(seq);
        }
    }
    #endregion

    #region logic
    /// <summary>
    /// Counts workers whose current control action is collecting, skipping ignoreSquad.
    /// </summary>
    public int GetNumberCollectionWorkers(FSquad ignoreSquad)
    {
        if (Workers == null)
            return 0;
        int cnt = 0;
        for (int i = 0; i < Workers.Count; i++)
        {
            FSquad worker = Workers[i];
            if (worker == ignoreSquad)
                continue;
            FSquadActionCollect collect = worker.AI.GetControlAction() as FSquadActionCollect;
            if (collect != null)
            {
                cnt++;
            }
        }
        return cnt;
    }

    /// <summary>
    /// A type capacity takes priority and yields its first non-zero resource. Otherwise the cache
    /// type maps to its resource, and -1 means none.
    /// </summary>
    public int GetCollectionResourceID()
    {
        // not all squads that collect will have resources, for instance human ammo or predator souls
        if (Type.ResourceCapacity != null)
        {
            int resource;
            float amount;
            Type.ResourceCapacity.GetFirstNonZeroResource(out resource, out amount);
            return resource;
        }
        else if (IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadFoodCache))
        {
            return FApp.ResourceManager.ResourceIDs.Food;
        }
        else if (IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadWoodCache))
        {
            return FApp.ResourceManager.ResourceIDs.Wood;
        }
        else if (IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadStoneCache))
        {
            return FApp.ResourceManager.ResourceIDs.Stone;
        }
        else if (IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadPowerCache))
        {
            return FApp.ResourceManager.ResourceIDs.Power;
        }
        else if (IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadSoulsCache))
        {
            return FApp.ResourceManager.ResourceIDs.Souls;
        }
        return -1;
    }

    /// <summary>
    /// Time since the most recent of damage, work and move. Damage 10 s ago, work 4 s ago and a
    /// move 30 s ago give 4.
    /// </summary>
    public float GetTimeInactive()
    {
        // criteria for inactivity includes
        // 1. the attack squad hasnt taken damage in N seconds
        // 2. the worker squad hasnt worked in N seconds
        // 3. the worker squad hasnt moved in N seconds
        float timeSinceLastDamage = FApp.World.GameTime - AI.LastDamageTime;
        float timeSinceLastWork = FApp.World.GameTime - AI.LastWorkTime;
        float timeSinceLastMove = FApp.World.GameTime - AI.LastMoveTime;

        return Mathf.Min(timeSinceLastDamage, Mathf.Min(timeSinceLastWork, timeSinceLastMove));
    }

    /// <summary>
    /// AI owners must also pass their AI's squad power check. The first power is offered only when
    /// the cooldown allows.
    /// </summary>
    public FPowerEntry GetFirstAvailablePower()
    {
        if (Player.IsAI && !AI.CanUseSquadPower())
            return null;

        if (PowerAvailable && mPowers != null && mPowers.Count > 0)
        {
            return mPowers[0];
        }
        return null;
    }

    /// <summary>
    /// Uses the first available power against the AI target. Location-targeted powers are declined,
    /// and stun powers only go against Stunnable squads. The work order carries -1 command and
    /// action ids, and the use is tracked.
    /// </summary>
    public bool UseRandomPower(FSquadActionTarget aiTarget)
    {
        // do power if available
        FPowerEntry power = GetFirstAvailablePower();
        if (power == null)
            return false;

        FItemType tt = power.GetToolType(Player);
        if (tt.TargetLocation)
            return false;

        // limit stun to mega and hero squads
        if (aiTarget.Squad != null && tt.DoesStun && !aiTarget.Squad.Type.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Stunnable))
            return false;

        mAI.DoWork(aiTarget.Squad, -1, -1, power.Name, false);
        mAI.TrackSquadPowerUse(power);
        return true;
    }

    /// <summary>
    /// Does nothing when the state is unchanged. Otherwise swaps the attack power on the squad's
    /// work action and on each member's work action, then adds or removes the power-up effect on
    /// badged members only.
    /// </summary>
    public void EnableCharging(bool enable, string attackPowerName)
    {
        if (mCharging == enable)
            return;

        mCharging = enable;

        // adjust squad action work to use new attack power 
        FSquadActionWork squadWork = (FSquadActionWork)AI.GetActionByType(FSquadAction.Types.Work, 0, true);
        if (squadWork != null)
            squadWork.SetAttackPower(attackPowerName);

        // adjust unit work to use new attack power 
        for (int i = 0; i < Units.Count; i++)
        {
            FUnitActionWork unitWork = (FUnitActionWork)Units[i].Unit.AI.GetActionByType(FUnitAction.Types.Work, 0);
            if (unitWork != null)
                unitWork.SetAttackPower(attackPowerName);
        }

        FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect("FXCavPowerup");
        if (impactEffect != null)
        {
            for (int i = 0; i < Units.Count; i++)
            {
                if (!Units[i].Unit.Type.Badged)
                    continue;
                if (enable)
                    impactEffect.SpawnOnTarget(Units[i].Unit, null, false);
                else if (impactEffect.Spawn != null && impactEffect.Spawn.Prefab != null)
                    Units[i].Unit.RemoveAttachmentByPrefabType(impactEffect.Spawn.Prefab);
            }
        }
    }
    #endregion

    #region training slider
    protected void HandleCancel(FUICollider collider, FTouch touch)
    {
        UnselectTrainingPanel();
    }

    protected void HandleBackgroundTap(FUICollider collider, FTouch touch)
    {
        UnselectTrainingPanel();
    }

    /// <summary>
    /// Only the controlling player sees this. Shows the cancel mark instead of the icon and inserts
    /// the full-screen collider before the UI node on the render stage. Then it loops a flash
    /// forever: three 0.3 s brighten/dim pairs and a 0.4 s pause, 2.2 s per cycle.
    /// </summary>
    protected void SelectTrainingPanel()
    {
        if (Player != FApp.World.ControlPlayer)
            return;

        FApp.SoundManager.PlaySoundSet("UIBuildMenuSelect");

        mTrainingPanelSelected = true;
        mTrainingCancelX.Visible = true;
        mTrainingPanelIcon.Visible = false;

        FApp.World.RenderStage.AddChildBefore(mTrainingBackgroundCollider, mUINode);

        mTrainingCancelX.StopAllActions(false);
        mTrainingCancelX.AdditiveTintColor = new Color(0, 0, 0, 0);
        var act = new FNodeActionRepeat(-1, new FNodeActionSequence(new FNodeActionRepeat(3, new FNodeActionSequence(new FNodeActionTweenPropertyToColor(0.3f, "AdditiveTintColor", new Color(0.3f, 0.3f, 0.3f, 0), GoEaseType.SineInOut), new FNodeActionTweenPropertyToColor(0.3f, "AdditiveTintColor", new Color(0, 0, 0, 0), GoEaseType.SineInOut))), new FNodeActionDelay(0.4f)));
        mTrainingCancelX.AddAction(act);
    }

    /// <summary>
    /// Ignored for other players and when the panel is not selected; the visuals revert only while
    /// the cancel mark is on stage.
    /// </summary>
    protected void UnselectTrainingPanel()
    {
        if (Player != FApp.World.ControlPlayer)
            return;

        if (!mTrainingPanelSelected)
            return;

        FApp.SoundManager.PlaySoundSet("UIBuildMenuCancel");

        mTrainingPanelSelected = false;

        if (mTrainingCancelX.OnStage)
        {
            mTrainingCancelX.Visible = false;
            mTrainingPanelIcon.Visible = true;
            FApp.World.RenderStage.RemoveChild(mTrainingBackgroundCollider);
        }
    }
    #endregion

    #region control point
    public bool IsControlPointControllable(FPlayer player, bool countNoPlayerAsFail)
    {
        bool enemyBuildingsExist = false;
        return IsControlPointControllable(player, countNoPlayerAsFail, out enemyBuildingsExist);
    }

    /// <summary>
    /// AI players pass outright when the world ignores king-of-the-hill rules. Otherwise any linked
    /// non-bare build site owned by another player blocks control. An unowned point passes unless
    /// countNoPlayerAsFail is set, and an owned point passes only for its owner.
    /// </summary>
    public bool IsControlPointControllable(FPlayer player, bool countNoPlayerAsFail, out bool enemyBuildingsExist)
    {
        if (FApp.World.IgnoreKOTHRules && player != null && player.IsAI)
        {
            enemyBuildingsExist = false;
            return true;
        }

        enemyBuildingsExist = DoNonPlayerBuildingsExist(player);
        if (enemyBuildingsExist)
            return false;

        FPlayer kothOwner = GetControlPointKOTHOwner();
        if (kothOwner == null)
        {
            if (countNoPlayerAsFail)
                return false;
            return true;
        }
        return kothOwner.ID == player.ID;
    }

    /// <summary>
    /// Among military, guard and villager squads within cControlPointControlRadius, a single shared
    /// owner holds the point. Two different owners make it contested and return null, as does an
    /// owner that is neither human nor AI. Non-control-point types always return null.
    /// </summary>
    protected FPlayer GetControlPointKOTHOwner()
    {
        if (!IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadControlPoint))
            return null;

        FPlayer kothOwner = null;

        List<FSquad> nearbySquads = new List<FSquad>();
        FApp.World.GetSquadsInArea(ref nearbySquads, Position, cControlPointControlRadius);
        for (int i = 0; i < nearbySquads.Count; i++)
        {
            // military, squad guards, and rescuedVillagers can hold point for or against you, fieds can't
            FSquad squad = nearbySquads[i];
            if (squad == null)
                continue;

            if (!squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.MilitarySquad) && 
                !squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.GuardSquad) && 
                !squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.VillagerSquad))
                continue;

            if (kothOwner == null)
                kothOwner = squad.Player;
            else if (kothOwner.ID != squad.PlayerID)
                return null; // contested
        }
        if (kothOwner != null && !kothOwner.IsHuman && !kothOwner.IsAI)
            return null; // inactive player
        return kothOwner;
    }

    /// <summary>
    /// Bare build sites are skipped; any other linked site owned by a different player counts.
    /// </summary>
    protected bool DoNonPlayerBuildingsExist(FPlayer player)
    {
        if (player == null || mBuildSites == null)
            return false;

        for (int i = 0; i < mBuildSites.Count; i++)
        {
            FSquad squad = mBuildSites[i];

            if (squad == null)
                continue;

            if (squad.IsType(FApp.ItemTypeManager.AbstractTypeIDs.SquadBuildSite))
                continue;

            if (squad.Player.ID != player.ID)
                return true;
        }
        return false;
    }

    // animates a noodle effect
    protected void UpdateControlPointRangeVisual()
    {
        // Removes the ring while training, dying or dead, and hides it at near-zero alpha.
        // Otherwise it shows the ring in the holder's colour, or white when nobody holds the
        // point, at the current alpha.
        if (AI.IsTraining || Dying || !Alive)
        {
            DeleteControlPointRangeVisual();
            return;
        }

        if (mControlPointRangeVisualAlpha < FUtil.Epsilon)
        {
            if (mControlPointRangeFX != null)
                mControlPointRangeFX.SetActive(false);
            return;
        }

        if (mControlPointRangeFX == null)
           CreateControlPointRangeVisual();

        mControlPointRangeFX.SetActive(true);

        Color c = Color.white;
        FPlayer owner = GetControlPointKOTHOwner();
        if (owner != null)
            c = owner.Color;
        c.a = mControlPointRangeVisualAlpha;
        SetControlPointRangeVisualColor(c);
    }

    /// <summary>
    /// Uses a flat gradient: both ends take the same colour and alpha.
    /// </summary>
    protected void SetControlPointRangeVisualColor(Color color)
    {
        if (mControlPointRangeFX != null)
        {
            FLineRendererNoBillboard fx = mControlPointRangeFX.GetComponent<FLineRendererNoBillboard>();
            if (fx != null)
            {
                GradientColorKey[] colorKeys = { new GradientColorKey(color, 0),new GradientColorKey(color, 1) };
                GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(color.a, 0), new GradientAlphaKey(color.a, 1) };
                fx.ColorOverTime.SetKeys(colorKeys, alphaKeys);
            }
        }
    }

    /// <summary>
    /// Fetches the ring prefab and lays a closed line on the terrain. A circumference of 2π × 15 ≈
    /// 94.2 at 1.5 per segment gives 62 points, one extra point closes the loop, and the texture
    /// scale is floor(47.1) = 47.
    /// </summary>
    protected void CreateControlPointRangeVisual()
    {
        if (mControlPointRangeFX != null)
            return;

        Vector3 point = Position;

        // create rope
        mControlPointRangeFX = FApp.PrefabPool.GetObject("FXPowerRangeIndicator");
        mControlPointRangeFX.transform.parent = FApp.World.gameObject.transform;
        mControlPointRangeFX.transform.position = point;

        FLineRendererNoBillboard renderer = mControlPointRangeFX.GetComponent<FLineRendererNoBillboard>();
        if (renderer != null)
        {
            // create circle of segments - number should allow for a billboard smoothed circle of the passed size
            float originalCircumference = 2 * Mathf.PI * cControlPointControlRadius;
            float spaceBetweenSegments = 1.5f;
            int numPointsPerCircle = Mathf.FloorToInt(originalCircumference / spaceBetweenSegments);
            float arc = 2 * Mathf.PI / numPointsPerCircle;
            numPointsPerCircle++; // last segment covers the first segment
            renderer.SetSegmentCount(numPointsPerCircle);

            for (int i = 0; i < numPointsPerCircle; ++i)
            {
                float angle = arc * i;
                Vector3 result = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle)) * cControlPointControlRadius;

                Vector3 result3 = point + result;
                result3.y = FApp.World.GetTerrainHeight(result3);

                renderer.SetSegment(i, result3);
            }

            // sync texture scaling
            renderer.TextureScale = Mathf.FloorToInt(originalCircumference * 0.5f);
        }

        // subdue until off
        SetControlPointRangeVisualColor(Color.white);
    }

    protected void DeleteControlPointRangeVisual()
    {
        if (mControlPointRangeFX != null)
        {
            GameObject.Destroy(mControlPointRangeFX);
            mControlPointRangeFX = null;
        }
    }

    /// <summary>
    /// Cancels running tweens on this squad, then fades alpha from 0 to 0.75 over 0.5 s, holds it
    /// for 5 s and fades back over 0.5 s. The tween drives the property by its name string, so the
    /// name must match ControlPointRangeVisualAlpha.
    /// </summary>
    public void FlashControlPointRangeVisual()
    {
        Go.killAllAbstractTweensWithTarget(this);
        mControlPointRangeVisualAlpha = 0;
        GoTweenChain chain = new GoTweenChain();
        var t1 = new GoTween(this, 0.5f, new GoTweenConfig().floatProp("ControlPointRangeVisualAlpha", 0.75f));
        var t2 = new GoTween(this, 0.5f, new GoTweenConfig().floatProp("ControlPointRangeVisualAlpha", 0));
        chain.append(t1);
        chain.appendDelay(5.0f);
        chain.append(t2);
        chain.play();
    }
    #endregion

    #region logic
    /// <summary>
    /// A work action matches its target only while no power is selected in the world; single-use
    /// attacks match through the hero's current target. A collect action matches on its target.
    /// </summary>
    public bool IsWorkingOnSquad(FSquad targetSquad)
    {
        if (targetSquad == null)
            return false;

        if (AI == null)
            return false;

        FSquadAction action = AI.GetControlAction();
        if (action == null)
            return false;

        if (action.Type == FSquadAction.Types.Work)
        {
            FSquadActionWork work = action as FSquadActionWork;
            if (targetSquad == work.TargetSquad && string.IsNullOrEmpty(FApp.World.SelectedPowerName))
                return true;

            // a single use attack is carried out by the hero
            if (work.SingleUseAttack && mHero != null)
            {
                FUnitActionWork heroWork = mHero.AI.GetControlAction() as FUnitActionWork;
                if (heroWork != null && heroWork.Target != null && heroWork.Target.Squad == targetSquad)
                    return true;
            }
        }
        else if (action.Type == FSquadAction.Types.Collect)
        {
            FSquadActionCollect collect = action as FSquadActionCollect;
            if (targetSquad == collect.TargetSquad)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Matches the current work or collect target by item type id instead of by reference.
    /// </summary>
    public bool IsWorkingOnSquad(int targetItemTypeID)
    {
        if (AI == null)
            return false;

        FSquadAction action = AI.GetControlAction();
        if (action == null)
            return false;

        if (action.Type == FSquadAction.Types.Work)
        {
            FSquadActionWork work = action as FSquadActionWork;
            if (work.TargetSquad != null && work.TargetSquad.IsType(targetItemTypeID))
                return true;
        }
        else if (action.Type == FSquadAction.Types.Collect)
        {
            FSquadActionCollect collect = action as FSquadActionCollect;
            if (collect.TargetSquad != null && collect.TargetSquad.IsType(targetItemTypeID))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Checks the move action, or the move inside a work action, against a point using a strict
    /// radius.
    /// </summary>
    public bool IsMovingToPosition(Vector3 targetPos, float targetRadius)
    {
        if (AI == null)
            return false;

        FSquadAction action = AI.GetControlAction();
        if (action == null)
            return false;

        FSquadActionMove move = action as FSquadActionMove;
        if (action.Type == FSquadAction.Types.Work)
            move = (action as FSquadActionWork).MoveAction;

        if (move != null)
        {
            float distance = Vector3.Distance(move.TargetPosition, targetPos);
            if (distance < targetRadius)
                return true;
        }

        return false;
    }
    #endregion

    #region squad collider system
    // we don't want to resolve collisions for allies who are both in MOVE mode because they won't pass
    public bool ShouldCollideWithSquad(FSquad other)
    {
        // Returns false only when both squads are actually moving and share a command id or an
        // owner. Any missing AI, missing action or stationary squad keeps collisions on.
        if (AI == null || other == null || other.AI == null)
            return true;

        FSquadAction action0 = AI.GetControlAction();
        if (action0 == null)
            return true;
        if (!AI.IsActuallyMoving)
            return true;

        FSquadAction action1 = other.AI.GetControlAction();
        if (action1 == null)
            return true;
        if (!other.AI.IsActuallyMoving)
            return true;

        if (action0.SquadCommandID == action1.SquadCommandID)
            return false;

        if (other.Player == Player)
            return false;

        return true;
    }
    #endregion

    #region target feasability
    /// <summary>
    /// Prefers the last live, non-ignored member that is neither badged nor a healer, then any last
    /// live, non-ignored member. Example: [hero, healer, soldier] gives soldier, and [hero, healer]
    /// gives the healer. Returns null when all members are dead or ignored.
    /// </summary>
    public FUnit GetDesiredTarget(FUnit ignoreUnit = null, List<FUnit> ignoreUnits = null)
    {
        // choose an exposed unit (not the hero)
        for (int i = mUnits.Count - 1; i >= 0; --i)
        {
            FUnit u = mUnits[i].Unit;
            if (u == null)
                continue;
            if (!u.Alive || u.Dying)
                continue;
            if (u == ignoreUnit)
                continue;
            if(ignoreUnits != null && ignoreUnits.Contains(u))
                continue;
            if (u.Type.Badged || u.IsType(FApp.ItemTypeManager.AbstractTypeIDs.HealerUnit))
                continue;

            return u;
        }

        // choose an exposed unit (any)
        for (int i = mUnits.Count - 1; i >= 0; --i)
        {
            FUnit u = mUnits[i].Unit;
            if (u == null)
                continue;
            if (!u.Alive || u.Dying)
                continue;
            if (u == ignoreUnit)
                continue;
            if (ignoreUnits != null && ignoreUnits.Contains(u))
                continue;

            return u;
        }
        return null;
    }
    #endregion

    #region graveyards
    /// <summary>
    /// Rolls the critter table for the acting squad's owner and creates each placeable squad item
    /// at this squad's center.
    /// </summary>
    public void SpawnCritters(FSquad actionSquad)
    {
        if (actionSquad == null || FApp.World == null)
            return;

        if (!FUtil.Valid(mType.CritterLootTable))
            return;

        FLootTable table = FApp.LootTableManager.GetLootTable(mType.CritterLootTable);

        List<FItemType> items = FApp.ItemTypeManager.RollItems(actionSquad.Player, table, FApp.World.Triggers, actionSquad);
        if (items == null)
            return;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] == null)
                continue;
            if (items[i].Placeable && items[i].IsSquad)
            {
                FApp.World.CreateSquad(items[i], Position, actionSquad.Player);
            }
        }
    }
    #endregion

    #region targeting display
    /// <summary>
    /// The first targeting squad fetches the projector, which Update keeps on this squad. If the
    /// prefab is missing, the squad is still recorded.
    /// </summary>
    public void AddTargetingSquad(FSquad squad, string targetingPrefabName)
    {
        if (mTargetingSquads.Contains(squad))
            return;

        mTargetingSquads.Add(squad);

        if (mTargetingProjector == null)
        {
            mTargetingProjector = FApp.PrefabPool.GetObject(targetingPrefabName);
            if (mTargetingProjector == null)
                return;

            mTargetingProjector.transform.parent = FApp.World.gameObject.transform;
            mTargetingProjector.transform.position = Position;
        }
    }

    /// <summary>
    /// The projector returns to the pool only when the last targeting squad leaves.
    /// </summary>
    public void RemoveTargetingSquad(FSquad squad)
    {
        if (!mTargetingSquads.Contains(squad))
            return;

        mTargetingSquads.Remove(squad);
        if (mTargetingSquads.Count == 0 && mTargetingProjector != null)
        {
            FApp.PrefabPool.ReleaseObject(mTargetingProjector);
            mTargetingProjector = null;
        }
    }
    #endregion

    #region enum
    public enum HighlightType : int
    {
        None = 0,
        TapHere,
        SparklyCircle
    }
    #endregion
}
