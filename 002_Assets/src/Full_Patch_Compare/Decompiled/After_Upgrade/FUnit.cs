/*
 * Runs one game unit: its type and owner, position and occupied terrain tiles, hitpoints, 3D
 * visual, screen-space UI node with hitpoint bar and label, AI, modifiers and attachments.
 * Initialize resets every field, rolls a gender, lets SetType set the type and build the visuals,
 * and only then initializes the AI. Each frame Update checks for death, counts down the hitpoint
 * bar timeout, then ticks the AI and the modifiers. Damage runs through DoDamage, which uses
 * CalculateDamage, shows flyoff text, can spill overflow to squad mates, adds building fires and
 * calls StartDeath; the AI or FinishDeath then queues the unit for destruction. Animation tags
 * reach FireTag and are mostly forwarded to the AI.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Acts as the animation tag responder for its own visual: PlayAnimation passes this instance to
/// the wrapper, and tag callbacks such as FireTag, FireEndTag and FireLoopTag come back here.
/// </summary>
public class FUnit : IAnimTagResponder
{
	/// <summary>
	/// None is only the field default; RollGender always picks Male or Female during Initialize.
	/// </summary>
	public enum Genders
	{
		None,
		Male,
		Female
	}

	public static float cMinimumUIDistance = 4f;

	public static float cMinimumUIScale = 1f;

	public static float cMaximumUIDistance = 54f;

	public static float cMaximumUIScale = 0.2f;

	public static Vector2 cHitpointBarSize = new Vector2(106f, 27f);

	/// <summary>
	/// Inner fill area is the bar frame minus 5 in width and 10 in height, so 101 by 17.
	/// </summary>
	public static Vector2 cHitpointBarInnerSize = new Vector2(FUnit.cHitpointBarSize.x - 5f, FUnit.cHitpointBarSize.y - 10f);

	/// <summary>
	/// Offset used in CreateHitpointBar's layout constraints; the bar sits 35 units below the UI
	/// node's bottom edge.
	/// </summary>
	public static Vector2 cHitpointBarOffset = new Vector2(0f, -35f);

	/// <summary>
	/// Seconds a timed hitpoint bar stays visible, loaded into mHitpointBarTimer by
	/// TurnOnHitpointBar.
	/// </summary>
	public static float cHitpointBarTimeout = 3f;

	public static Vector3 cDefaultForward = new Vector3(0f, 0f, 1f);

	public static float cNoLeaderDamageMultiplier = 3f;

	public static Color cDamageTextColor = new Color(1f, 0.3f, 0.3f);

	public static Color cHealTextColor = new Color(0.6f, 1f, 0.6f);

	/// <summary>
	/// SetUINodePosition divides the on-screen width of one terrain tile by this, so a tile 64
	/// pixels wide gives a UI scale of 1.
	/// </summary>
	public static float cUINodeScaleDivisor = 64f;

	protected int mID;

	protected FItemType mType;

	protected int mPlayerID;

	protected FUnitAI mAI;

	protected FSquad mSquad;

	protected Vector3 mPosition;

	protected List<FTerrainTile> mTiles;

	protected FTerrainTile mCenterTile;

	protected Vector3 mForward = FUnit.cDefaultForward;

	protected float mHitpoints;

	/// <summary>
	/// Type maximum the current hitpoints were last scaled against; UpdateUnitType compares it with
	/// the type's current maximum to detect upgrades.
	/// </summary>
	protected float mPreviousMaximumHitpoints;

	protected bool mAlive;

	protected bool mDying;

	/// <summary>
	/// Set by SetPosition only once the world has updated at least once; while false, SyncHitpoints
	/// still repositions the UI node itself.
	/// </summary>
	protected bool mMoved;

	/// <summary>
	/// Keeps StartDeath from rolling the loot table more than once for this unit.
	/// </summary>
	protected bool mSpawnedLoot;

	protected float mLastDamageTime;

	/// <summary>
	/// Objects parented under this unit's model through AddAttachment; they are disposed on
	/// animation change or when the visual is released.
	/// </summary>
	protected List<FGameObjectWrapper> mAttachedGOWs = new List<FGameObjectWrapper>();

	protected FGameObjectWrapper mGOW;

	protected FNode mUINode;

	protected FLabel mUIText;

	protected FUIProgressBar mHitpointBar;

	/// <summary>
	/// Seconds until the hitpoint bar fades; -1 means no timeout, so the bar stays until it is
	/// hidden explicitly.
	/// </summary>
	protected float mHitpointBarTimer;

	protected bool mSelected;

	protected List<FItemType> mTempIUTypes;

	/// <summary>
	/// Cached tint so the setter can skip material updates when the value is unchanged; Flash and
	/// FlashInvalid tween it by property name.
	/// </summary>
	protected Color mAdditiveTintColor;

	protected float mAlpha;

	protected FUnitModifierCollection mModifiers;

	/// <summary>
	/// Indices into mBuildingDamageBones in random order; fire N is always placed on the bone at
	/// position N of this list.
	/// </summary>
	protected List<int> mShuffledBuildingDamageBones;

	protected List<Transform> mBuildingDamageBones;

	protected List<FGameObjectWrapper> mBuildingDamageEffects;

	/// <summary>
	/// Bone where the next fire would appear, kept in step with the current flame count.
	/// </summary>
	protected Transform mCurrentBuildingDamageBone;

	protected FUnit.Genders mGender;

	public int ID => this.mID;

	public FItemType Type => this.mType;

	/// <summary>
	/// -1 stands in for "no type" so callers need no null check.
	/// </summary>
	public int TypeID => (this.mType == null) ? -1 : this.mType.ID;

	public string Name => this.mType.Name;

	/// <summary>
	/// Type name followed by the numeric ID, e.g. type "Tower" with ID 7 gives "Tower7"; used to
	/// name the game object and the UI node.
	/// </summary>
	public string LogName => this.mType.Name + this.ID;

	public string VisibleName => this.mType.VisibleName;

	public int PlayerID => this.mPlayerID;

	/// <summary>
	/// Resolved from the world on every access, not cached, so it follows SetPlayerID at once.
	/// </summary>
	public FPlayer Player => FApp.World.GetPlayer(this.PlayerID);

	public FUnitAI AI => this.mAI;

	public int SquadID => (this.mSquad == null) ? -1 : this.mSquad.ID;

	public FSquad Squad
	{
		get
		{
			return this.mSquad;
		}
		set
		{
			this.mSquad = value;
		}
	}

	public Vector3 Position
	{
		get
		{
			return this.mPosition;
		}
		// Writes go through SetPosition with ground binding, which also refreshes visuals and tile
		// occupancy.
		set
		{
			this.SetPosition(value, true);
		}
	}

	public List<FTerrainTile> Tiles => this.mTiles;

	public FTerrainTile CenterTile => this.mCenterTile;

	public Vector3 Forward => this.mForward;

	public bool CanMove => this.Type.Moveable;

	public bool IsMoving => this.mAI.IsMoving;

	public float Hitpoints
	{
		get
		{
			return this.mHitpoints;
		}
		// Writes go through SetHitpoints, so lowering runs the full damage path and raising the
		// heal path, with their effects and death checks.
		set
		{
			this.SetHitpoints(value);
		}
	}

	public float MaximumHitpoints => this.mType.MaximumHitpoints;

	/// <summary>
	/// Fraction of the type maximum, e.g. 30 of 120 hitpoints gives 0.25; the hitpoint bar shows
	/// this value.
	/// </summary>
	public float Health => this.Hitpoints / this.mType.MaximumHitpoints;

	public bool AtFullHealth => Mathf.Abs(this.Health - 1f) < FUtil.Epsilon;

	public bool Rooted => this.mAI != null && this.mAI.IsRooted;

	public bool Stunned => this.mAI != null && this.mAI.IsStunned;

	public bool Alive => this.mAlive;

	public bool Dying => this.mDying;

	public bool Moved => this.mMoved;

	public float LastDamageTime => this.mLastDamageTime;

	public FNode UINode => this.mUINode;

	public FGameObjectWrapper GOW => this.mGOW;

	public GameObject GO => (this.mGOW == null) ? null : this.mGOW.GO;

	public bool Selected => this.mSelected;

	public bool HasLoot => !string.IsNullOrEmpty(this.mType.LootTable);

	public string TriggerName
	{
		get;
		set;
	}

	public Color AdditiveTintColor
	{
		get
		{
			return this.mAdditiveTintColor;
		}
		// Material tints are only pushed to the model when the color really changes, and only
		// while a game object exists.
		set
		{
			if (this.mAdditiveTintColor != value)
			{
				this.mAdditiveTintColor = value;
				if (this.GO != null)
				{
					this.GO.SetMaterialTintColorRecursive(this.mAdditiveTintColor);
				}
			}
		}
	}

	public float Alpha
	{
		get
		{
			return this.mAlpha;
		}
		// Compared with an epsilon so tiny float steps don't set alpha on the whole hierarchy
		// again.
		set
		{
			if (Mathf.Abs(this.mAlpha - value) > FUtil.Epsilon)
			{
				this.mAlpha = value;
				if (this.GO != null)
				{
					this.GO.SetAlphaRecursive(this.mAlpha, true);
				}
			}
		}
	}

	public FUnit.Genders Gender => this.mGender;

	public Vector3 Velocity
	{
		get
		{
			// Reads the velocity of the first move action on the AI; a unit that is not moving
			// reports zero.
			FUnitActionMove fUnitActionMove = this.mAI.GetActionByType(FUnitAction.Types.Move, 0) as FUnitActionMove;
			return (fUnitActionMove != null) ? fUnitActionMove.CurrentVelocity : Vector3.zero;
		}
	}

	/// <summary>
	/// Clears every field before applying the type, so nothing left from earlier state survives.
	/// mType is reset to null first, so SetType's same-type check cannot trigger and only a null
	/// newType makes this return false, in which case the AI is not initialized.
	/// </summary>
	public bool Initialize(int newID, FItemType newType, FPlayer newPlayer)
	{
		this.mID = newID;
		this.mPlayerID = -1;
		this.mType = null;
		this.mAI = new FUnitAI();
		this.mSquad = null;
		this.mPosition = Vector3.zero;
		this.mTiles = new List<FTerrainTile>();
		this.mCenterTile = null;
		this.mHitpoints = 1f;
		this.mPreviousMaximumHitpoints = 1f;
		this.mAlive = true;
		this.mDying = false;
		this.mMoved = false;
		this.mSpawnedLoot = false;
		this.mLastDamageTime = 0f;
		this.mUINode = null;
		this.mGOW = null;
		this.mSelected = false;
		this.mHitpointBar = null;
		this.mHitpointBarTimer = -1f;
		this.mTempIUTypes = new List<FItemType>();
		this.mAdditiveTintColor = new Color(0f, 0f, 0f, 0f);
		this.mAlpha = 1f;
		this.mModifiers = null;
		this.mShuffledBuildingDamageBones = null;
		this.mBuildingDamageBones = null;
		this.mBuildingDamageEffects = null;
		this.mCurrentBuildingDamageBone = null;
		// Gender is rolled before the type and visuals are set up, from the world's random stream
		// when a world exists.
		this.RollGender();
		if (!this.SetType(newType, newPlayer))
		{
			return false;
		}
		// The AI is initialized last, after the type, hitpoints and visuals are in place.
		this.mAI.Initialize(this);
		return true;
	}

	public bool IsType(string typeName)
	{
		return this.Type.IsType(typeName);
	}

	public bool IsType(int typeID)
	{
		return this.Type.IsType(typeID);
	}

	/// <summary>
	/// True when the type derives from any of the three attackable abstract types;
	/// CreateHitpointBar uses it to decide whether a unit gets a hitpoint bar.
	/// </summary>
	public bool IsAttackableType()
	{
		return this.IsType(FApp.ItemTypeManager.AutoAttackableID) || this.IsType(FApp.ItemTypeManager.MeleeAttackableID) || this.IsType(FApp.ItemTypeManager.RangeAttackableID);
	}

	/// <summary>
	/// Rejects a null or unchanged type. Unlike TransformType, this resets hitpoints to the full
	/// maximum of the new type and records that maximum for UpdateUnitType. owner must not be null,
	/// since its ID is read straight away.
	/// </summary>
	public bool SetType(FItemType newType, FPlayer owner)
	{
		if (newType == this.mType || newType == null)
		{
			return false;
		}
		this.mPlayerID = owner.ID;
		this.mType = newType;
		if (this.mType.Visible)
		{
			this.InitializeVisual();
		}
		this.mHitpoints = this.mType.MaximumHitpoints;
		this.mPreviousMaximumHitpoints = this.mHitpoints;
		this.SyncHitpoints(false, false);
		return true;
	}

	/// <summary>
	/// Swaps the type while keeping hitpoints, position and ownership. The owner's active-item
	/// tracking moves from the old type to the new one, and the visual is rebuilt at the current
	/// position. Returns true at once when the type is already current.
	/// </summary>
	protected bool TransformType(FItemType newType)
	{
		if (newType == null)
		{
			return false;
		}
		if (newType == this.mType)
		{
			return true;
		}
		FPlayer player = FApp.World.GetPlayer(this.mPlayerID);
		if (player != null)
		{
			player.UntrackItemActive(this.mType);
		}
		this.mType = newType;
		this.ReleaseVisual();
		this.InitializeVisual();
		this.SetVisualPosition(this.mPosition);
		if (player != null)
		{
			player.TrackItemActive(newType, 1);
		}
		return true;
	}

	/// <summary>
	/// Rescales hitpoints when the type's maximum changes. A larger maximum scales hitpoints in
	/// proportion: 50 of 100 with the maximum raised to 150 gives a ratio of 1.5 and 75 hitpoints.
	/// A previous maximum of zero gives full hitpoints, and a smaller maximum sets hitpoints to the
	/// new maximum. It always returns true.
	/// </summary>
	public bool UpdateUnitType()
	{
		if (this.Type.MaximumHitpoints != this.mPreviousMaximumHitpoints)
		{
			if (this.Type.MaximumHitpoints > this.mPreviousMaximumHitpoints)
			{
				if (this.mPreviousMaximumHitpoints > 0f)
				{
					float ratio = this.Type.MaximumHitpoints / this.mPreviousMaximumHitpoints;
					this.mHitpoints *= ratio;
				}
				else
				{
					this.mHitpoints = this.Type.MaximumHitpoints;
				}
			}
			else
			{
				this.mHitpoints = this.Type.MaximumHitpoints;
			}
			this.mPreviousMaximumHitpoints = this.Type.MaximumHitpoints;
			this.SyncHitpoints(false, false);
		}
		return true;
	}

	/// <summary>
	/// Changes ownership. If the new player has its own variant of the current type, the unit
	/// transforms into it; otherwise only the model's tint slots are recolored, with the owner's
	/// color in _Xform2. If no player is found for the ID, only the stored ID changes.
	/// </summary>
	public void SetPlayerID(int newPlayerID)
	{
		if (this.mPlayerID == newPlayerID)
		{
			return;
		}
		FItemType type = this.mType;
		this.mPlayerID = newPlayerID;
		FPlayer player = FApp.World.GetPlayer(this.mPlayerID);
		if (player != null)
		{
			FItemType itemType = player.GetItemType(type);
			if (itemType != type)
			{
				this.TransformType(itemType);
			}
			else if (this.GO != null)
			{
				this.GO.SetMaterialColorRecursive("_Xform1", Color.white);
				this.GO.SetMaterialColorRecursive("_Xform2", player.Color);
				this.GO.SetMaterialColorRecursive("_Xform3", Color.white);
			}
		}
	}

	/// <summary>
	/// Rectangle centered on the unit's position with the type's obstruction size; DistanceToUnit
	/// measures against it.
	/// </summary>
	public FRect GetRect()
	{
		return new FRect(this.mPosition, this.mType.ObstructionSize);
	}

	/// <summary>
	/// Ignored when there is no type or the point maps to no terrain tile. Horizontal moves under
	/// epsilon are skipped. When boundToGround is set, vertical-only changes are skipped too,
	/// because height then comes from the terrain or is zero.
	/// </summary>
	public void SetPosition(Vector3 p, bool boundToGround = true)
	{
		if (this.mType == null)
		{
			return;
		}
		FTerrainTile tileFromWorldPoint = FApp.World.GetTileFromWorldPoint(p);
		if (tileFromWorldPoint == null)
		{
			return;
		}
		float deltaX = p.x - this.mPosition.x;
		float deltaZ = p.z - this.mPosition.z;
		if (Mathf.Abs(deltaX) < FUtil.Epsilon && Mathf.Abs(deltaZ) < FUtil.Epsilon)
		{
			if (boundToGround)
			{
				return;
			}
			float deltaY = p.y - this.mPosition.y;
			if (Mathf.Abs(deltaY) < FUtil.Epsilon)
			{
				return;
			}
		}
		Vector3 newPosition = p;
		// Ground-clamped types either sit at height 0 or take the terrain height. When
		// boundToGround is false they keep the passed y, which lets callers lift units off the
		// ground.
		if (this.Type.ClampToGround)
		{
			if (this.Type.ClampToHeight0)
			{
				newPosition.y = 0f;
			}
			else if (boundToGround)
			{
				newPosition.y = FApp.World.GetTerrainHeight(newPosition);
			}
		}
		this.mPosition = newPosition;
		this.SetVisualPosition(newPosition);
		// Tile occupancy is rebuilt only when the center tile changes, so small moves within one
		// tile skip the work.
		if (this.mCenterTile != tileFromWorldPoint)
		{
			this.RemoveFromTiles();
			this.AddToTiles();
			this.mCenterTile = tileFromWorldPoint;
		}
		// Placement before the first world update does not count as movement.
		if (FApp.World.UpdateNumber > 0)
		{
			this.mMoved = true;
		}
	}

	/// <summary>
	/// Snaps the stored height to the terrain under the unit; does nothing for types that don't
	/// clamp or that clamp to height 0.
	/// </summary>
	public void ClampToGround()
	{
		if (!this.Type.ClampToGround)
		{
			return;
		}
		if (this.Type.ClampToHeight0)
		{
			return;
		}
		this.mPosition.y = FApp.World.GetTerrainHeight(this.mPosition);
		this.SetVisualPosition(this.mPosition);
	}

	/// <summary>
	/// Turns the model to face f in the horizontal plane. Vector3.Angle is unsigned, so the sign
	/// comes from the cross product's y. For f = (-1,0,0) the cross y is -1, the angle becomes -90,
	/// and the model turns toward -X. The rotation goes to the named bone if the type has one,
	/// otherwise to the whole model. mForward is stored even without a model.
	/// </summary>
	public void SetForward(Vector3 f)
	{
		if (!this.Type.Rotateable)
		{
			return;
		}
		float angle = Vector3.Angle(FUnit.cDefaultForward, f);
		float crossY = Vector3.Cross(FUnit.cDefaultForward, f).y;
		if (crossY < 0f)
		{
			angle = -angle;
		}
		if (this.mGOW != null)
		{
			if (this.Type.RotationBoneName != string.Empty)
			{
				this.mGOW.SetChildRotation(Quaternion.AngleAxis(angle, Vector3.up), this.Type.RotationBoneName);
			}
			else
			{
				this.mGOW.SetRotation(Quaternion.AngleAxis(angle, Vector3.up));
			}
		}
		this.mForward = f;
	}

	/// <summary>
	/// rotation is in radians. The current heading is atan2(x, z), so forward (1,0,0) is pi/2; the
	/// rotation is added and a unit vector on the XZ plane is rebuilt from the new heading.
	/// </summary>
	public void Rotate(float rotation)
	{
		if (!this.Type.Rotateable)
		{
			return;
		}
		float angle = Mathf.Atan2(this.mForward.x, this.mForward.z);
		angle += rotation;
		Vector3 f = Vector3.forward;
		f.x = Mathf.Sin(angle);
		f.y = 0f;
		f.z = Mathf.Cos(angle);
		this.SetForward(f);
	}

	public void FaceTarget(FUnitActionTarget target)
	{
		if (!this.Type.Rotateable)
		{
			return;
		}
		if (target.Unit != null)
		{
			this.FaceItem(target.Unit);
		}
		else
		{
			this.FacePosition(target.Position);
		}
	}

	/// <summary>
	/// The direction is flattened to the XZ plane. A target almost directly above or below the unit
	/// leaves the facing unchanged, so a zero vector is never normalized.
	/// </summary>
	public void FacePosition(Vector3 targetPos)
	{
		if (!this.Type.Rotateable)
		{
			return;
		}
		Vector3 direction = new Vector3(targetPos.x - this.Position.x, 0f, targetPos.z - this.Position.z);
		if (direction.sqrMagnitude >= FUtil.Epsilon)
		{
			direction.Normalize();
			this.SetForward(direction);
		}
	}

	public void FaceItem(FUnit target)
	{
		if (target == null)
		{
			return;
		}
		this.FacePosition(target.Position);
	}

	/// <summary>
	/// Turns the model directly, even for types that can't rotate, and leaves mForward untouched.
	/// </summary>
	public void FaceVector(Vector3 v)
	{
		if (this.mGOW != null)
		{
			Quaternion rotation = Quaternion.LookRotation(v);
			this.mGOW.SetRotation(rotation);
		}
	}

	/// <summary>
	/// Only obstructing types occupy tiles. Other units occupy just the tile under their position.
	/// Buildings cover every tile from the clamped minimum corner up to, but not including, the
	/// maximum corner: min tile (3,5) and max (5,7) give (3,5), (3,6), (4,5) and (4,6).
	/// </summary>
	public void AddToTiles()
	{
		if (!this.mType.Obstructs)
		{
			return;
		}
		FTerrainTile tileFromWorldPoint = FApp.World.GetTileFromWorldPoint(this.mPosition);
		if (!this.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
		{
			this.mTiles.Add(tileFromWorldPoint);
		}
		else
		{
			FPoint2 minTilePos = FApp.World.GetTilePosFromWorldPointClamped(this.mPosition - this.mType.ObstructionSize / 2f);
			FPoint2 maxTilePos = FApp.World.GetTilePosFromWorldPointClamped(this.mPosition + this.mType.ObstructionSize / 2f);
			for (int i = minTilePos.x; i < maxTilePos.x; i++)
			{
				for (int j = minTilePos.z; j < maxTilePos.z; j++)
				{
					FTerrainTile tileFromTilePosition = FApp.World.GetTileFromTilePosition(i, j);
					if (tileFromTilePosition != null)
					{
						this.mTiles.Add(tileFromTilePosition);
					}
				}
			}
		}
	}

	/// <summary>
	/// Only empties the unit's own list of occupied tiles.
	/// </summary>
	public void RemoveFromTiles()
	{
		this.mTiles.Clear();
	}

	public Vector3 GetScreenPosition()
	{
		return FApp.World.GetScreenPosition(this.mPosition);
	}

	/// <summary>
	/// Projects the eight corners of the obstruction box to the screen and keeps the extremes.
	/// topLeft takes the smallest x and the largest y, bottomRight the largest x and the smallest
	/// y, so screen y grows upward here.
	/// </summary>
	public void GetScreenExtents(out Vector3 topLeft, out Vector3 bottomRight)
	{
		topLeft = Vector3.zero;
		bottomRight = Vector3.zero;
		Vector3 corner = Vector3.zero;
		Vector3 cornerScreen = Vector3.zero;
		for (int i = 0; i < 8; i++)
		{
			switch (i)
			{
			case 0:
				corner = new Vector3(this.mPosition.x - this.mType.ObstructionSize.x / 2f, this.mPosition.y - this.mType.ObstructionSize.y / 2f, this.mPosition.z - this.mType.ObstructionSize.z / 2f);
				break;
			case 1:
				corner = new Vector3(this.mPosition.x - this.mType.ObstructionSize.x / 2f, this.mPosition.y - this.mType.ObstructionSize.y / 2f, this.mPosition.z + this.mType.ObstructionSize.z / 2f);
				break;
			case 2:
				corner = new Vector3(this.mPosition.x + this.mType.ObstructionSize.x / 2f, this.mPosition.y - this.mType.ObstructionSize.y / 2f, this.mPosition.z + this.mType.ObstructionSize.z / 2f);
				break;
			case 3:
				corner = new Vector3(this.mPosition.x + this.mType.ObstructionSize.x / 2f, this.mPosition.y - this.mType.ObstructionSize.y / 2f, this.mPosition.z - this.mType.ObstructionSize.z / 2f);
				break;
			case 4:
				corner = new Vector3(this.mPosition.x - this.mType.ObstructionSize.x / 2f, this.mPosition.y + this.mType.ObstructionSize.y / 2f, this.mPosition.z - this.mType.ObstructionSize.z / 2f);
				break;
			case 5:
				corner = new Vector3(this.mPosition.x - this.mType.ObstructionSize.x / 2f, this.mPosition.y + this.mType.ObstructionSize.y / 2f, this.mPosition.z + this.mType.ObstructionSize.z / 2f);
				break;
			case 6:
				corner = new Vector3(this.mPosition.x + this.mType.ObstructionSize.x / 2f, this.mPosition.y + this.mType.ObstructionSize.y / 2f, this.mPosition.z + this.mType.ObstructionSize.z / 2f);
				break;
			case 7:
				corner = new Vector3(this.mPosition.x + this.mType.ObstructionSize.x / 2f, this.mPosition.y + this.mType.ObstructionSize.y / 2f, this.mPosition.z - this.mType.ObstructionSize.z / 2f);
				break;
			}
			if (i == 0)
			{
				topLeft = FApp.World.GetScreenPosition(corner);
				bottomRight = topLeft;
			}
			else
			{
				cornerScreen = FApp.World.GetScreenPosition(corner);
				if (topLeft.x > cornerScreen.x)
				{
					topLeft.x = cornerScreen.x;
				}
				if (topLeft.y < cornerScreen.y)
				{
					topLeft.y = cornerScreen.y;
				}
				if (bottomRight.x < cornerScreen.x)
				{
					bottomRight.x = cornerScreen.x;
				}
				if (bottomRight.y > cornerScreen.y)
				{
					bottomRight.y = cornerScreen.y;
				}
			}
		}
	}

	public void SetVisualPosition(Vector3 p)
	{
		if (this.mGOW != null)
		{
			this.mGOW.SetPosition(p);
		}
		this.SetUINodePosition(p);
	}

	public void UpdateUINodePosition()
	{
		this.SetUINodePosition(this.mPosition);
	}

	/// <summary>
	/// Places the UI node at the floored screen position and scales it to the projected size of one
	/// terrain tile. Half a tile to the left is projected and the gap is doubled: a 40-pixel half
	/// tile gives 80 pixels, and 80 / 64 gives a scale of 1.25.
	/// </summary>
	public void SetUINodePosition(Vector3 p)
	{
		if (this.mUINode == null)
		{
			return;
		}
		Vector3 screenPosition = FApp.World.GetScreenPosition(p);
		this.mUINode.Position = new Vector3((float)Mathf.FloorToInt(screenPosition.x), (float)Mathf.FloorToInt(screenPosition.y), (float)Mathf.FloorToInt(screenPosition.z));
		Vector3 edgePoint = new Vector3(p.x - FTerrain.cTerrainTileSize.x / 2f, p.y, p.z);
		Vector3 edgeScreenPosition = FApp.World.GetScreenPosition(edgePoint);
		float tileScreenWidth = Mathf.FloorToInt((screenPosition.x - edgeScreenPosition.x) * 2f);
		float scale = tileScreenWidth / FUnit.cUINodeScaleDivisor;
		this.mUINode.Scale = scale;
	}

	/// <summary>
	/// Replaces the model with another tree at the same position; ReleaseVisual must come first
	/// because InitializeVisual only builds when no model exists.
	/// </summary>
	public void OverrideVisual(string goTree)
	{
		this.ReleaseVisual();
		this.InitializeVisual(goTree);
		this.SetVisualPosition(this.mPosition);
	}

	protected void InitializeVisual()
	{
		if (this.mType == null)
		{
			return;
		}
		this.InitializeVisual(this.mType.GOTreeName);
	}

	/// <summary>
	/// Builds the model only when none exists and the type is visible. It parents the model under
	/// the world and sets the Animation component to AlwaysAnimate so it keeps animating
	/// off-screen. Buildings collect their damage bones and shuffle their order, picking the first
	/// shuffled bone as the current one. The UI node is created once; the hitpoint bar is rebuilt
	/// each time this runs, which is why ReleaseVisual disposes it.
	/// </summary>
	protected void InitializeVisual(string goTree)
	{
		if (this.mType == null || !this.mType.Visible || FApp.World == null)
		{
			return;
		}
		if (string.IsNullOrEmpty(goTree))
		{
			return;
		}
		if (this.mGOW == null && FUtil.Valid(goTree))
		{
			FGOTreeInstance fGOTreeInstance = FGOTreeManager.Build(goTree, this);
			if (fGOTreeInstance != null)
			{
				this.mGOW = new FGameObjectWrapper(fGOTreeInstance.Base, false, fGOTreeInstance.BasePrefab);
				this.mGOW.GO.name = this.LogName;
				this.mGOW.Unit = this;
				this.mGOW.AnimDef = fGOTreeInstance.AnimDef;
				Animation component = this.mGOW.GO.GetComponent<Animation>();
				if (component != null)
				{
					component.cullingType = AnimationCullingType.AlwaysAnimate;
				}
				this.mGOW.GO.transform.parent = FApp.World.gameObject.transform;
				if (this.mType.RandomlyRotateOnCreation)
				{
					// Random starting heading between 0 and 2 pi radians, the unit Rotate expects.
					this.Rotate(FRandom.Generic.RangeFloat(0f, 6.28318548f));
				}
				if (this.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
				{
					this.mBuildingDamageBones = new List<Transform>();
					this.mBuildingDamageEffects = new List<FGameObjectWrapper>();
					FUtil.FindDamageBonesRecursive(this.GO.transform, ref this.mBuildingDamageBones);
					if (this.mBuildingDamageBones.Count > 0)
					{
						this.mShuffledBuildingDamageBones = new List<int>();
						for (int i = 0; i < this.mBuildingDamageBones.Count; i++)
						{
							this.mShuffledBuildingDamageBones.Add(i);
						}
						FUtil.Shuffle<int>(this.mShuffledBuildingDamageBones, 0, -1);
						this.mCurrentBuildingDamageBone = this.mBuildingDamageBones[this.mShuffledBuildingDamageBones[0]];
					}
					else
					{
						this.mShuffledBuildingDamageBones = null;
						this.mCurrentBuildingDamageBone = null;
					}
				}
				else
				{
					this.mBuildingDamageBones = null;
					this.mShuffledBuildingDamageBones = null;
					this.mBuildingDamageEffects = null;
					this.mCurrentBuildingDamageBone = null;
				}
			}
		}
		if (this.mUINode == null)
		{
			this.mUINode = new FNode(this.LogName + "UINode");
			// 256 by 256 layout area for the node's children, such as the hitpoint bar and the
			// label.
			this.mUINode.AddSimpleConstraint(256f, 256f);
			FApp.World.RenderStage.AddChild(this.mUINode);
		}
		this.UpdateUINodePosition();
		// Forcing a deselect resets mSelected for the new visual; it runs before
		// CreateHitpointBar, so no bar exists yet to hide.
		this.Select(false, true);
		this.CreateHitpointBar();
	}

	public void StopUINodeActions()
	{
		if (this.mUINode != null)
		{
			this.mUINode.StopAllActions(false);
		}
	}

	public Color GetUIColor()
	{
		return (!(this.mUINode == null)) ? this.mUINode.Color : Color.white;
	}

	public void SetUIColor(Color color)
	{
		if (this.mUINode != null)
		{
			this.mUINode.Color = color;
		}
	}

	public Color GetUIAdditiveTint()
	{
		return (!(this.mUINode == null)) ? this.mUINode.AdditiveTintColor : FUtil.TransparentBlack;
	}

	public void SetUIAdditiveTint(Color tint)
	{
		if (this.mUINode != null)
		{
			this.mUINode.AdditiveTintColor = tint;
		}
	}

	/// <summary>
	/// Stops all AI actions, then the UI node's actions, then tears the visual down.
	/// </summary>
	public void ReleaseStuff()
	{
		this.mAI.DoStop(true, -1, false);
		this.StopUINodeActions();
		this.ReleaseVisual();
	}

	/// <summary>
	/// Tweens aimed at this unit, such as the Flash tint, are killed first so none writes to a
	/// disposed model. Each UI and model object is disposed and nulled so InitializeVisual can
	/// build them again.
	/// </summary>
	public void ReleaseVisual()
	{
		Go.killAllTweensWithTarget(this);
		this.RemoveAttachments(true);
		if (this.mGOW != null)
		{
			this.mGOW.Dispose();
			this.mGOW = null;
		}
		if (this.mUINode != null)
		{
			this.mUINode.RemoveFromContainer();
			this.mUINode.Dispose();
			this.mUINode = null;
		}
		if (this.mUIText != null)
		{
			(mUIText as FNode).Dispose();
			this.mUIText = null;
		}
		if (this.mHitpointBar != null)
		{
			this.mHitpointBar.Dispose();
			this.mHitpointBar = null;
		}
	}

	public FAnimDef GetAnimDef()
	{
		return (this.mGOW != null) ? this.mGOW.AnimDef : null;
	}

	public int GetCurrentAnimTypeID()
	{
		return (this.mGOW != null) ? this.mGOW.GetCurrentAnimTypeID() : -1;
	}

	public int GetCurrentAnimActionID()
	{
		return (this.mGOW != null) ? this.mGOW.GetCurrentAnimActionID() : -1;
	}

	public void SetCurrentAnimActionID(int actionID)
	{
		if (this.mGOW != null)
		{
			this.mGOW.SetCurrentAnimActionID(actionID);
		}
	}

	public bool IsPlayingAnimation(string animation, bool validateAnimDef = true)
	{
		if (!FUtil.Valid(animation))
		{
			return false;
		}
		int animTypeID = FAnimDefManager.GetAnimTypeID(animation);
		return this.IsPlayingAnimation(animTypeID, validateAnimDef);
	}

	public bool IsPlayingAnimation(AnimTypes animID, bool validateAnimDef = true)
	{
		return this.IsPlayingAnimation((int)animID, validateAnimDef);
	}

	/// <summary>
	/// When validateAnimDef is set, an animation the definition doesn't contain counts as not
	/// playing, even if the IDs match.
	/// </summary>
	public bool IsPlayingAnimation(int animID, bool validateAnimDef = true)
	{
		FAnimDef animDef = this.GetAnimDef();
		if (this.mGOW == null)
		{
			return false;
		}
		if (validateAnimDef && !animDef.HasAnim(animID))
		{
			return false;
		}
		int currentAnimTypeID = this.mGOW.GetCurrentAnimTypeID();
		return currentAnimTypeID == animID;
	}

	public bool HasAnim(string animation)
	{
		int animTypeID = FAnimDefManager.GetAnimTypeID(animation);
		return this.HasAnim(animTypeID);
	}

	/// <summary>
	/// Negative IDs, such as those for names the manager doesn't know, never count as present.
	/// </summary>
	public bool HasAnim(int animationType)
	{
		FAnimDef animDef = this.GetAnimDef();
		if (animDef == null)
		{
			return false;
		}
		if (animationType < 0)
		{
			return false;
		}
		return animDef.HasAnim(animationType);
	}

	public bool PlayAnimation(string animation, float animationSpeed, int actionID, bool stopActions)
	{
		FAnimDef animDef = this.GetAnimDef();
		if (animDef == null)
		{
			return false;
		}
		int animTypeID = FAnimDefManager.GetAnimTypeID(animation);
		return this.PlayAnimation(animTypeID, -1, animationSpeed, actionID, stopActions);
	}

	/// <summary>
	/// Fails when there is no model definition, the ID is negative, or the definition lacks the
	/// animation. Switching to a different animation type first drops attachments flagged
	/// RemoveOnAnimChange, while replaying the same type keeps them. This unit is passed as the tag
	/// responder.
	/// </summary>
	public bool PlayAnimation(int animationType, int optionalAnimEntryIndex, float animationSpeed, int actionID, bool stopActions)
	{
		FAnimDef animDef = this.GetAnimDef();
		if (animDef == null)
		{
			return false;
		}
		if (animationType < 0)
		{
			return false;
		}
		if (!animDef.HasAnim(animationType))
		{
			return false;
		}
		if (this.mGOW.GetCurrentAnimTypeID() != animationType)
		{
			this.RemoveAttachments(false);
		}
		FAnimState fAnimState = this.mGOW.PlayAnimType(animationType, optionalAnimEntryIndex, animationSpeed, actionID, true, this);
		return fAnimState != null;
	}

	public bool SetAnimationSpeed(float speed)
	{
		if (this.mGOW == null)
		{
			return false;
		}
		this.mGOW.SetAnimSpeed(speed, true);
		return true;
	}

	/// <summary>
	/// The speed comes from the AI, not from the model wrapper that SetAnimationSpeed writes to.
	/// </summary>
	public float GetAnimationSpeed()
	{
		return this.mAI.AnimationSpeed;
	}

	/// <summary>
	/// Does nothing without a UI node. The 24-point label is created on first use and added to the
	/// node only when it isn't already on stage.
	/// </summary>
	public void TurnOnText(string text)
	{
		if (this.mUINode == null)
		{
			return;
		}
		if (this.mUIText == null)
		{
			this.mUIText = new FLabel(FHUD.DefaultFontStyle, string.Empty, 24f);
		}
		if (!(mUIText as FNode).OnStage)
		{
			this.mUINode.AddChild(mUIText);
		}
		this.mUIText.Text = text;
	}

	public void TurnOffText()
	{
		if (this.mUINode != null && this.mUIText != null && (mUIText as FNode).OnStage)
		{
			this.mUINode.RemoveChild(mUIText);
		}
	}

	/// <summary>
	/// Shows "squadID:unitID", e.g. "3:17", or just the unit ID when there is no squad.
	/// </summary>
	public void RenderUnitID(bool v)
	{
		if (v)
		{
			if (this.mSquad != null)
			{
				this.TurnOnText(this.mSquad.ID.ToString() + ":" + this.ID.ToString());
			}
			else
			{
				this.TurnOnText(this.ID.ToString());
			}
		}
		else
		{
			this.TurnOffText();
		}
	}

	/// <summary>
	/// Dead or dying units ignore selection. force re-applies the state even when it hasn't
	/// changed. Selecting flashes the model and shows the bar with no timeout; deselecting removes
	/// the bar at once.
	/// </summary>
	public void Select(bool v, bool force)
	{
		if (!this.Alive || this.Dying)
		{
			return;
		}
		if (this.mSelected == v && !force)
		{
			return;
		}
		this.mSelected = v;
		if (this.mSelected)
		{
			this.Flash();
			this.UpdateUINodePosition();
			this.TurnOnHitpointBar(false);
		}
		else
		{
			this.TurnOffHitpointBar(true);
		}
	}

	/// <summary>
	/// Nothing runs while the world is paused or over, or after FinishDeath.
	/// </summary>
	public void Update(float deltaTime)
	{
		if (FApp.World.PausedOrOver)
		{
			return;
		}
		if (!this.Alive)
		{
			return;
		}
		// Catches hitpoints set to zero outside DoDamage, such as through
		// SetHitpointsToPercentage, and starts a death with no killer.
		if (FApp.World.Active && this.mHitpoints < FUtil.Epsilon && !this.mDying)
		{
			this.StartDeath(null, null, null, true, true, -1f);
			return;
		}
		// The bar timeout only runs while bars are not set to always on and a timed bar is
		// showing; when it expires the bar fades out and the timer goes back to -1.
		if (!FApp.PlayerData.HitpointBarsAlwaysOn && this.mHitpointBar != null && this.mHitpointBar.OnStage && this.mHitpointBarTimer > 0f)
		{
			this.mHitpointBarTimer -= deltaTime;
			if (this.mHitpointBarTimer <= 0f)
			{
				this.TurnOffHitpointBar(false);
				this.mHitpointBarTimer = -1f;
			}
		}
		if (this.mAI != null)
		{
			this.mAI.Update(deltaTime);
		}
		if (this.mModifiers != null)
		{
			// The squad's modifier UI is refreshed only when the collection reports a change.
			bool modifiersChanged = this.mModifiers.Update(deltaTime);
			if (modifiersChanged && this.Squad != null)
			{
				this.Squad.SyncUnitModifierUI();
			}
		}
	}

	/// <summary>
	/// Returns the first power entry, in type order, that can be applied to at least one unit of
	/// the target squad on behalf of this unit's owner; null for a null squad, a type with no
	/// powers, or no match.
	/// </summary>
	public FPowerEntry CanWork(FSquad target)
	{
		if (target == null)
		{
			return null;
		}
		if (this.mType.PowerEntries == null)
		{
			return null;
		}
		for (int i = 0; i < this.mType.PowerEntries.Count; i++)
		{
			FPowerEntry fPowerEntry = this.mType.PowerEntries[i];
			for (int j = 0; j < target.Units.Count; j++)
			{
				FUnit unit = target.Units[j].Unit;
				if (!unit.CanApplyPower(fPowerEntry, this.Player))
				{
					continue;
				}
				return fPowerEntry;
			}
		}
		return null;
	}

	/// <summary>
	/// The target type filter is checked first, then the alliance between this unit's owner and the
	/// acting player; None skips the alliance check. Last, the power's tool for that player must
	/// pass CanApplyTool, which rejects heal tools on units at full health.
	/// </summary>
	public bool CanApplyPower(FPowerEntry power, FPlayer player)
	{
		if (power == null || player == null)
		{
			return false;
		}
		if (FUtil.Valid(power.TargetType) && !this.IsType(power.TargetType))
		{
			return false;
		}
		if (power.TargetPlayerRelation != FPlayer.Alliances.None)
		{
			switch (power.TargetPlayerRelation)
			{
			case FPlayer.Alliances.Self:
				if (this.Player != player)
				{
					return false;
				}
				break;
			case FPlayer.Alliances.Ally:
				if (!this.Player.IsAlly(player.ID))
				{
					return false;
				}
				break;
			case FPlayer.Alliances.Enemy:
				if (!this.Player.IsEnemy(player.ID))
				{
					return false;
				}
				break;
			case FPlayer.Alliances.Neutral:
				if (!this.Player.IsNeutral(player.ID))
				{
					return false;
				}
				break;
			case FPlayer.Alliances.NonAlly:
				if (this.Player.IsAlly(player.ID))
				{
					return false;
				}
				break;
			}
		}
		FItemType toolType = power.GetToolType(player);
		if (toolType != null && !this.CanApplyTool(toolType, null, false))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Fails for dead, dying or ownerless targets. The range is checked only when checkRange is
	/// set, and then a source unit is required. Heal tools are refused at or above maximum
	/// hitpoints, e.g. a 100/100 unit; every other tool passes.
	/// </summary>
	public bool CanApplyTool(FItemType toolType, FUnit unit = null, bool checkRange = false)
	{
		if (toolType == null)
		{
			return false;
		}
		if (!this.Alive || this.mDying || this.Player == null)
		{
			return false;
		}
		if (checkRange)
		{
			if (unit == null)
			{
				return false;
			}
			float distance = this.DistanceToUnit(unit);
			if (distance > toolType.MaximumRange)
			{
				return false;
			}
		}
		return !toolType.DoesHeal || !(this.Hitpoints >= this.MaximumHitpoints);
	}

	/// <summary>
	/// Needs a squad, because damage is handed to the squad: to one unit, or to all units when the
	/// tool says so. After a hit lands, the attacking unit heals by HealOnAttackAmount, or by
	/// LeechLifeOnAttackAmount when the first is not positive. Heal tools heal this unit by Heal
	/// times workMultiplier, e.g. 20 x 1.5 = 30, and return true even if nothing was missing.
	/// </summary>
	public bool ApplyTool(FPlayer player, FUnit unit, FItemType toolType, float workMultiplier, Vector3 sourcePosition)
	{
		if (toolType == null || this.mSquad == null)
		{
			return false;
		}
		if (!this.CanApplyTool(toolType, null, false))
		{
			return false;
		}
		if (toolType.DoesDamage)
		{
			bool damaged = false;
			damaged = ((!toolType.DamageAllSquadUnits) ? this.mSquad.DoDamage(player, unit, toolType, toolType.Damage, workMultiplier, sourcePosition) : this.mSquad.DoDamageToAll(player, unit, toolType, toolType.Damage, workMultiplier, sourcePosition));
			if (damaged)
			{
				if (toolType.HealOnAttackAmount > 0f)
				{
					unit.DoHeal(toolType.HealOnAttackAmount);
				}
				else if (toolType.LeechLifeOnAttackAmount > 0f)
				{
					unit.DoHeal(toolType.LeechLifeOnAttackAmount);
				}
				return true;
			}
			if (player == this.Player)
			{
				return false;
			}
		}
		else if (toolType.DoesHeal)
		{
			this.DoHeal(toolType.Heal * workMultiplier);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The collection is created on first use, then overwritten with the given collection's
	/// contents through Copy.
	/// </summary>
	public void ReceiveModifiers(FUnitModifierCollection collection)
	{
		if (this.mModifiers == null)
		{
			this.mModifiers = new FUnitModifierCollection();
		}
		this.mModifiers.Copy(collection);
	}

	public void SendModifiers(FUnit unit)
	{
		unit.ReceiveModifiers(this.mModifiers);
	}

	public float DistanceToTarget(FUnitActionTarget target)
	{
		// A null target counts as distance zero.
		if (target == null)
		{
			return 0f;
		}
		if (target.Unit != null)
		{
			return this.DistanceToUnit(target.Unit);
		}
		return this.DistanceToPoint(target.Position);
	}

	/// <summary>
	/// Horizontal distance from a circle at this unit's position, sized by its obstruction width,
	/// to the other unit's obstruction rectangle; the closest point is computed but not returned.
	/// </summary>
	public float DistanceToUnit(FUnit item)
	{
		Vector3 closestPoint = default(Vector3);
		FRect rect = item.GetRect();
		float result = FUtil.DistanceCircleToRectangle(new Vector3(this.Position.x, 0f, this.Position.z), this.Type.ObstructionSize.x, rect, ref closestPoint);
		return result;
	}

	/// <summary>
	/// Height is ignored: (0,5,0) to (3,0,4) gives 5.
	/// </summary>
	public float DistanceToPoint(Vector3 point)
	{
		Vector3 offset = this.Position - point;
		offset.y = 0f;
		return offset.magnitude;
	}

	public float DistanceSqrToPoint(Vector3 point)
	{
		Vector3 offset = this.Position - point;
		offset.y = 0f;
		return offset.sqrMagnitude;
	}

	/// <summary>
	/// Rolls the loot table for the recipient and groups identical items. The first entry's
	/// duplicates are counted and removed, so [Gold, Wood, Gold] becomes Gold x2, then Wood x1.
	/// Resource items credit the player. Other item types are removed without any effect here. Null
	/// entries are skipped without using a flyoff slot.
	/// </summary>
	public void GenerateLoot(string lootTable, FPlayer recipientPlayer)
	{
		if (recipientPlayer == null)
		{
			return;
		}
		List<FItemType> items = FApp.ItemTypeManager.RollItems(recipientPlayer, FApp.LootTableManager.GetLootTable(lootTable), null, null);
		if (items == null)
		{
			return;
		}
		int flyoffIndex = 0;
		while (items.Count > 0)
		{
			if (items[0] == null)
			{
				items.RemoveAt(0);
			}
			else
			{
				int count = 1;
				for (int i = 1; i < items.Count; i++)
				{
					if (items[i] == items[0])
					{
						count++;
						items.RemoveAt(i);
						i--;
					}
				}
				if (items[0].IsResource)
				{
					int rid = FApp.ResourceManager.GetID(items[0].Resource);
					recipientPlayer.AdjustResourceAmount(rid, (float)count, true, true);
					// Only the controlling player sees flyoffs. Each group flies 96 pixels further
					// right than the one before, so +96, then +192. The displayed amount is the
					// count times ResourceHandicap, floored.
					if (recipientPlayer == FApp.World.ControlPlayer)
					{
						Vector2 screenPosition = this.GetScreenPosition();
						Vector2 targetPosition = screenPosition;
						targetPosition.x += 96 * (flyoffIndex + 1);
						FApp.HUD.PageGame.QueueFlyoffResource(rid, -1, Mathf.FloorToInt(count * recipientPlayer.ResourceHandicap), screenPosition, targetPosition, false, this.Position);
						FApp.HUD.PageGame.UpdateResources = true;
					}
				}
				items.RemoveAt(0);
				flyoffIndex++;
			}
		}
	}

	/// <summary>
	/// Looks up the named power, then, when a target is given, checks that the power applies to it
	/// and that the tool can be used on it. A power without a tool for this unit's owner yields
	/// null.
	/// </summary>
	public FPowerEntry GetPower(string powerName, FUnit target)
	{
		FPowerEntry power = this.mType.GetPower(powerName);
		if (power == null)
		{
			return null;
		}
		if (target != null && !target.CanApplyPower(power, this.Player))
		{
			return null;
		}
		FItemType toolType = power.GetToolType(this.Player);
		if (toolType == null)
		{
			return null;
		}
		if (target != null && !target.CanApplyTool(toolType, this, false))
		{
			return null;
		}
		return power;
	}

	/// <summary>
	/// A null name yields null, and an empty name falls back to the "Attack" power.
	/// </summary>
	public FItemType GetTool(string powerName, FUnit target)
	{
		if (powerName == null)
		{
			return null;
		}
		if (powerName == string.Empty)
		{
			powerName = "Attack";
		}
		FPowerEntry power = this.GetPower(powerName, target);
		if (power == null)
		{
			return null;
		}
		FItemType toolType = power.GetToolType(this.Player);
		if (toolType == null)
		{
			return null;
		}
		return toolType;
	}

	/// <summary>
	/// Matches by tool name against this type's power entries; with requireSpecificPlayer the tool
	/// must also belong to this unit's owner.
	/// </summary>
	public bool UsesTool(FItemType toolType, bool requireSpecificPlayer = true)
	{
		if (toolType == null || (requireSpecificPlayer && toolType.Player != this.Player))
		{
			return false;
		}
		List<FPowerEntry> powerEntries = this.mType.PowerEntries;
		if (powerEntries == null)
		{
			return false;
		}
		for (int i = 0; i < powerEntries.Count; i++)
		{
			if (powerEntries[i] != null && FUtil.Valid(powerEntries[i].ToolName))
			{
				if (powerEntries[i].ToolName == toolType.Name)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Zero unless the unit has a squad and the tool is a berzerk tool. Otherwise it is the type
	/// multiplier times the squad's open slots not in training, e.g. 0.25 x 3 = 0.75. StartDeath
	/// adds 1 to this for its on-death attack.
	/// </summary>
	public float BerzerkMultiplier(FItemType toolType)
	{
		float result = 0f;
		if (this.Squad != null && toolType.IsType(FApp.ItemTypeManager.AbstractTypeIDs.BerzerkTool))
		{
			result = this.Type.BerzerkMultiplier * (float)this.Squad.GetNumberAvailableSlotsExcludingTraining();
		}
		return result;
	}

	public float CalculateDamage(FItemType toolType, float bonusMultiplier)
	{
		bool didCrit = false;
		return this.CalculateDamage(toolType, bonusMultiplier, false, out didCrit);
	}

	/// <summary>
	/// Steps in order: base tool damage, a crit roll from the world's random stream, the bonus
	/// multiplier, a stun bonus (the tool owner's StunDamageMultiplier, or x2 with no owner), armor
	/// entries matching the damage type, then the type and modifier damage-taken multipliers.
	/// Example with no armor: 10, crit x2 = 20, bonus 1.5 = 30, stunned with no owner = 60, damage
	/// taken 0.5 = 30.
	/// </summary>
	public float CalculateDamage(FItemType toolType, float bonusMultiplier, bool critsOn, out bool didCrit)
	{
		didCrit = false;
		if (toolType == null)
		{
			return 0f;
		}
		float damage = toolType.Damage;
		if (critsOn && toolType.CritChance > FUtil.Epsilon && FApp.World.Random.RangeFloat(0f, 1f) < toolType.CritChance)
		{
			damage *= toolType.CritMultiplier;
			didCrit = true;
		}
		damage *= bonusMultiplier;
		if (this.Stunned)
		{
			if (toolType.Player != null)
			{
				damage *= toolType.Player.StunDamageMultiplier;
			}
			else
			{
				damage *= 2f;
			}
		}
		if (toolType.DamageType != null && this.Type.HasArmors())
		{
			// The armor strength is the type's multiplier times the modifiers' multiplier, and
			// each armor entry matching the damage type is applied in turn.
			float armorMultiplier = this.Type.ArmorMultiplier;
			if (this.mModifiers != null)
			{
				armorMultiplier *= this.mModifiers.ArmorMultiplier;
			}
			for (int i = 0; i < this.Type.Armors.Count; i++)
			{
				FArmorEntry fArmorEntry = this.Type.Armors[i];
				if (fArmorEntry.DamageType == toolType.DamageType)
				{
					damage = fArmorEntry.Apply(damage, armorMultiplier);
				}
			}
		}
		damage *= this.Type.DamageTakenMultiplier;
		if (this.mModifiers != null)
		{
			damage *= this.mModifiers.DamageTakenMultiplier;
		}
		return damage;
	}

	public bool DoDamage(FPlayer player, FUnit unit, FItemType toolType, float damageAmount, float workMultiplier, Vector3 sourcePosition)
	{
		// Types with a damage-taken multiplier of zero ignore all damage, including hitpoint
		// reductions from SetHitpoints.
		if (this.Type.DamageTakenMultiplier < FUtil.Epsilon)
		{
			return false;
		}
		// With no tool, or a tool that has zero damage and no damage over time, the call is
		// rejected only when the explicit amount is also zero.
		if (toolType == null || (Mathf.Abs(toolType.Damage) < FUtil.Epsilon && !toolType.DoesDOT))
		{
			if (Mathf.Abs(damageAmount) < FUtil.Epsilon)
			{
				return false;
			}
		}
		if (!this.mAlive || this.mDying || this.Player == null)
		{
			return false;
		}
		// Unless the type allows it, damage from the unit's own owner is refused, whether it comes
		// through the player or the attacking unit's owner.
		if (!this.mType.SamePlayerDamage && (this.Player == player || (unit != null && unit.Player == this.Player)))
		{
			return false;
		}
		bool spawnedBuildingEffect = false;
		// Buildings hit by a unit try a building impact effect first. Otherwise the modifiers'
		// damage effect is used, falling back to the type's.
		if (this.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building) && unit != null)
		{
			spawnedBuildingEffect = this.DoBuildingDamageImpactEffect(toolType, sourcePosition);
		}
		if (!spawnedBuildingEffect)
		{
			FImpactEffect fImpactEffect = null;
			if (this.mModifiers != null)
			{
				fImpactEffect = FImpactEffectManager.GetImpactEffect(this.mModifiers.DamageEffect);
			}
			if (fImpactEffect == null)
			{
				fImpactEffect = FImpactEffectManager.GetImpactEffect(this.mType.DamageEffect);
			}
			if (fImpactEffect != null)
			{
				fImpactEffect.SpawnOnTarget(this, null, false);
			}
		}
		float damage = 0f;
		float baseDamage = 0f;
		bool didCrit = false;
		// With a tool, the work multiplier acts as the bonus multiplier, crits are on, and the raw
		// tool damage is kept as the baseline for flyoff sizing; without a tool, the passed amount
		// is used unchanged.
		if (toolType != null)
		{
			damage = this.CalculateDamage(toolType, workMultiplier, true, out didCrit);
			baseDamage = toolType.Damage;
		}
		else
		{
			damage = damageAmount;
			baseDamage = damage;
		}
		if (toolType != null)
		{
			// The tool's leech amount is dealt on top of the computed damage.
			damage += toolType.LeechLifeOnAttackAmount;
		}
		float previousHitpoints = this.mHitpoints;
		this.mHitpoints -= damage;
		this.mLastDamageTime = FApp.World.GameTime;
		this.Player.LastDamagedTime = FApp.World.GameTime;
		float overflowDamage = 0f;
		// Overkill is recorded and hitpoints are floored at zero. For example, 10 hitpoints hit
		// for 25 leaves -15, so the overflow is 15, hitpoints become 0 and the flyoff baseline
		// becomes the 10 actually lost.
		if (this.mHitpoints < 0f)
		{
			overflowDamage = -this.mHitpoints;
			this.mHitpoints = 0f;
			baseDamage = previousHitpoints;
		}
		this.TurnOnHitpointBar(true);
		// Any hit from a squad power tool lifts the squad's requirement to be finished by a power.
		if (this.mSquad != null && this.mSquad.MustKillWithPower && toolType != null && toolType.SquadPowerTool)
		{
			this.mSquad.MustKillWithPower = false;
		}
		// Anything under 1 hitpoint is lethal here. A badged unit in a multi-unit squad, or a
		// squad that must be finished by a power and is hit by a normal tool, survives as long as
		// any squad unit still has at least 1 hitpoint.
		if (this.mHitpoints < 1f)
		{
			bool canDie = true;
			if (this.Type.Badged && this.mSquad != null && this.mSquad.Units.Count > 1)
			{
				canDie = false;
			}
			if (this.mSquad != null && this.mSquad.MustKillWithPower && toolType != null && !toolType.SquadPowerTool)
			{
				canDie = false;
			}
			if (!canDie)
			{
				bool otherUnitAlive = false;
				int count = this.mSquad.Units.Count;
				for (int i = 0; i < count; i++)
				{
					if (this.mSquad.Units[i].Unit.Hitpoints >= 1f)
					{
						otherUnitAlive = true;
						break;
					}
				}
				canDie = !otherUnitAlive;
			}
			if (!canDie)
			{
				// The survivor is kept at 1 hitpoint and the rest goes to the next unit: 10
				// hitpoints hit for 25 gives an overflow of 16, because the kept hitpoint is added
				// back. The unit is added to IgnoredUnits before the hand-off.
				this.mHitpoints = 1f;
				overflowDamage = -(previousHitpoints - damage) + 1f;
				if (overflowDamage > 0f)
				{
					this.mSquad.IgnoredUnits.Add(this);
					this.mSquad.DoDamageToNextUnit(player, unit, toolType, overflowDamage);
				}
			}
			else if (toolType != null && (toolType.DamageSpillover || toolType.DoesAOEDamage) && overflowDamage > 0f)
			{
				this.mSquad.IgnoredUnits.Add(this);
				this.mSquad.DoDamageToNextUnit(player, unit, toolType, overflowDamage);
			}
		}
		if (Mathf.Abs(previousHitpoints - this.mHitpoints) > FUtil.Epsilon)
		{
			// Hits from squad power tools show the floored loss in the attacking player's color.
			// Other hits use a size scaled by how far the damage strays from the raw tool damage.
			if (previousHitpoints > this.mHitpoints)
			{
				if (toolType != null && toolType.SquadPowerTool)
				{
					this.FlyoffDamagePower(Mathf.FloorToInt(previousHitpoints - this.mHitpoints).ToString(), player.Color);
				}
				else
				{
					this.FlyoffDamage(previousHitpoints - this.mHitpoints, baseDamage);
				}
			}
			else
			{
				this.FlyoffHeal("+" + Mathf.FloorToInt(previousHitpoints - this.mHitpoints).ToString());
			}
		}
		// The controlling player gets a minimap ping when one of their units is hit off-screen.
		if (this.Player.ID == FApp.World.ControlPlayer.ID && !FApp.World.IsPositionOnScreen(this.mPosition))
		{
			FMinimap minimap = FApp.HUD.PageGame.Minimap;
			if (minimap != null)
			{
				minimap.SpawnAttackNotification(this.Position);
			}
		}
		this.SyncHitpoints(false, false);
		// Survivors tell their squad AI which squad attacked, start the tool's damage over time,
		// and add building fires for the health lost. Otherwise death starts with full killer
		// details, and either way the hit counts as done.
		if (this.mHitpoints > 0f)
		{
			if (this.mSquad != null && unit != null && unit.Squad != null)
			{
				this.mSquad.AI.DamageTaken(unit.Squad);
			}
			if (this.mHitpoints > 0f && toolType != null && toolType.DoesDOT)
			{
				this.mAI.DoDOT(toolType);
			}
			if (this.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
			{
				this.SpawnBuildingFire(previousHitpoints, this.mHitpoints);
			}
			return true;
		}
		this.StartDeath(player, unit, toolType, true, true, -1f);
		return true;
	}

	/// <summary>
	/// Returns the damage bone nearest to the point by squared distance, skipping destroyed bones;
	/// null when the building has no bones.
	/// </summary>
	public Transform FindClosestBuildingDamageBone(Vector3 damagePosition)
	{
		if (this.mBuildingDamageBones == null)
		{
			return null;
		}
		if (this.mBuildingDamageBones.Count < 1)
		{
			return null;
		}
		Transform result = null;
		float closestDistanceSqr = 3.40282347E+38f;
		for (int i = 0; i < this.mBuildingDamageBones.Count; i++)
		{
			if (!(this.mBuildingDamageBones[i] == null) && !(this.mBuildingDamageBones[i].transform == null))
			{
				float sqrMagnitude = (this.mBuildingDamageBones[i].transform.position - damagePosition).sqrMagnitude;
				if (sqrMagnitude < closestDistanceSqr)
				{
					closestDistanceSqr = sqrMagnitude;
					result = this.mBuildingDamageBones[i].transform;
				}
			}
		}
		return result;
	}

	public Transform FindCurrentBuildingDamageBone()
	{
		return this.mCurrentBuildingDamageBone;
	}

	/// <summary>
	/// The effect is chosen from the building's effect set and the tool's impact type, then spawned
	/// at the nearest damage bone or on the unit. It returns false when the set has no matching
	/// effect, so DoDamage falls back to the generic damage effect.
	/// </summary>
	public bool DoBuildingDamageImpactEffect(FItemType toolType, Vector3 damagePosition)
	{
		FImpactEffect buildingImpactEffect = FImpactEffectManager.GetBuildingImpactEffect(this.Type.BuildingDamageEffectSet, toolType.BuildingImpactType);
		if (buildingImpactEffect == null)
		{
			return false;
		}
		Transform transform = null;
		transform = this.FindClosestBuildingDamageBone(damagePosition);
		if (transform != null)
		{
			buildingImpactEffect.SpawnAtPosition(transform.position);
		}
		else
		{
			buildingImpactEffect.SpawnOnTarget(this, null, false);
		}
		return true;
	}

	/// <summary>
	/// Adds one fire for each health band crossed on the way down. With a maximum of 300 and
	/// hitpoints falling from 270 to 90, the fraction goes from 0.9 to 0.3 and the flame count from
	/// 0 to 3, so fires go on shuffled bones 0, 1 and 2. The current bone then moves to shuffled
	/// entry 3 when one exists. Indices outside the lists fall back to bone 0.
	/// </summary>
	public void SpawnBuildingFire(float originalHitpoints, float currentHitpoints)
	{
		if (this.MaximumHitpoints < FUtil.Epsilon)
		{
			return;
		}
		if (this.mBuildingDamageBones == null || this.mBuildingDamageBones.Count <= 0)
		{
			return;
		}
		int previousFlameCount = this.GetBuildingDamageFlameCount(originalHitpoints);
		int currentFlameCount = this.GetBuildingDamageFlameCount(currentHitpoints);
		if (currentFlameCount > previousFlameCount)
		{
			for (int i = previousFlameCount; i < currentFlameCount; i++)
			{
				int index = 0;
				if (this.mShuffledBuildingDamageBones != null && this.mShuffledBuildingDamageBones.Count > i && i >= 0)
				{
					index = this.mShuffledBuildingDamageBones[i];
					if (index >= this.mBuildingDamageBones.Count)
					{
						index = 0;
					}
				}
				Transform transform = this.mBuildingDamageBones[index];
				if (transform != null)
				{
					FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect("BuildingFire");
					if (impactEffect != null)
					{
						FGameObjectWrapper fGameObjectWrapper = null;
						fGameObjectWrapper = impactEffect.SpawnOnTarget(this, transform.name, true);
						if (fGameObjectWrapper != null)
						{
							this.mBuildingDamageEffects.Add(fGameObjectWrapper);
						}
					}
				}
			}
			if (currentFlameCount < this.mShuffledBuildingDamageBones.Count && currentFlameCount >= 0)
			{
				int nextIndex = this.mShuffledBuildingDamageBones[currentFlameCount];
				if (nextIndex < this.mBuildingDamageBones.Count && nextIndex >= 0)
				{
					this.mCurrentBuildingDamageBone = this.mBuildingDamageBones[nextIndex];
				}
			}
		}
	}

	/// <summary>
	/// Removes fires newest first, one for each band regained, and moves the current bone back to
	/// the shuffled entry for the new flame count. Healing from 0.3 to 0.7 of the maximum drops
	/// from 3 flames to 1, so two fires are removed.
	/// </summary>
	public void RemoveBuildingFire(float originalHitpoints, float currentHitpoints)
	{
		if (this.MaximumHitpoints < FUtil.Epsilon)
		{
			return;
		}
		if (this.mBuildingDamageEffects == null || this.mBuildingDamageEffects.Count <= 0)
		{
			return;
		}
		int previousFlameCount = this.GetBuildingDamageFlameCount(originalHitpoints);
		int currentFlameCount = this.GetBuildingDamageFlameCount(currentHitpoints);
		if (currentFlameCount < previousFlameCount)
		{
			for (int i = currentFlameCount; i < previousFlameCount; i++)
			{
				if (this.mBuildingDamageEffects.Count > 0)
				{
					FGameObjectWrapper attachGOW = this.mBuildingDamageEffects[this.mBuildingDamageEffects.Count - 1];
					this.mBuildingDamageEffects.RemoveAt(this.mBuildingDamageEffects.Count - 1);
					this.RemoveAttachment(attachGOW, true);
				}
			}
			if (this.mShuffledBuildingDamageBones != null && currentFlameCount < this.mShuffledBuildingDamageBones.Count && currentFlameCount >= 0)
			{
				int index = this.mShuffledBuildingDamageBones[currentFlameCount];
				if (index < this.mBuildingDamageBones.Count && index >= 0)
				{
					this.mCurrentBuildingDamageBone = this.mBuildingDamageBones[index];
				}
			}
		}
	}

	/// <summary>
	/// Health bands: below 0.33 gives 3 flames, below 0.67 gives 2, below 0.85 gives 1, otherwise
	/// 0; e.g. 0.5 gives 2. Callers rule out a zero maximum before dividing.
	/// </summary>
	public int GetBuildingDamageFlameCount(float hitpoints)
	{
		float healthFraction = Mathf.Clamp01(hitpoints / this.MaximumHitpoints);
		if (healthFraction < 0.33f)
		{
			return 3;
		}
		if (healthFraction < 0.67f)
		{
			return 2;
		}
		if (healthFraction < 0.85f)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Runs once per unit. The killer gets score and a kill record, and loot goes to the killer;
	/// with no killer GenerateLoot returns early, yet the loot is still marked as spawned. The
	/// squad is told to remove and kill the unit, and the type's on-death attack fires from the
	/// owner. The unit is then marked dying and its bar fades out.
	/// </summary>
	public void StartDeath(FPlayer killingPlayer, FUnit killingUnit, FItemType killingTool, bool notifySquad, bool doFinish, float capParticleLifetime = -1f)
	{
		if (!this.mAlive || this.mDying)
		{
			return;
		}
		if (killingPlayer != null)
		{
			killingPlayer.Score += this.Type.Score;
			killingPlayer.TrackItemKill(this.mType, 1);
		}
		if (this.HasLoot && !this.mSpawnedLoot)
		{
			this.GenerateLoot(this.Type.LootTable, killingPlayer);
			this.mSpawnedLoot = true;
		}
		if (this.mSquad != null && notifySquad)
		{
			// The squad reference is taken before RemoveUnit, and KillUnit is called on that
			// reference.
			FSquad fSquad = this.mSquad;
			this.mSquad.RemoveUnit(this);
			fSquad.KillUnit(this, killingPlayer, killingUnit);
		}
		if (FUtil.Valid(this.Type.OnDeathAttack))
		{
			FItemType itemType = this.Player.GetItemType(this.Type.OnDeathAttack);
			if (itemType != null)
			{
				FApp.World.ApplyTool(itemType, null, this.Player, this, this.Position, 1f + this.BerzerkMultiplier(itemType));
			}
		}
		this.mDying = true;
		this.TurnOffHitpointBar(false);
		this.mHitpointBarTimer = -1f;
		// Without doFinish the unit stays dying and the caller must finish it. With an AI, the AI
		// plays the death, taking the killer's position and the tool's kill sequence; without one,
		// the unit finishes at once.
		if (doFinish)
		{
			string unitKillSequence = null;
			if (killingTool != null)
			{
				unitKillSequence = killingTool.UnitKillSequence;
			}
			if (this.mAI != null)
			{
				Vector3? killerPosition = null;
				if (killingUnit != null)
				{
					killerPosition = killingUnit.Position;
				}
				this.mAI.DoDeath(killerPosition, unitKillSequence, capParticleLifetime);
			}
			else
			{
				this.FinishDeath();
			}
		}
	}

	/// <summary>
	/// Runs once, since mAlive is cleared here. It spawns the type's death effect and queues the
	/// unit for removal by the world.
	/// </summary>
	public void FinishDeath()
	{
		if (!this.mAlive)
		{
			return;
		}
		FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(this.mType.DeathEffect);
		if (impactEffect != null)
		{
			impactEffect.SpawnOnTarget(this, null, false);
		}
		this.mAlive = false;
		FApp.World.QueueForDestroy(this);
	}

	/// <summary>
	/// Stops damage-over-time actions as soon as the amount is positive, even if nothing ends up
	/// healed. Healing is capped at the missing hitpoints: 90 of 100 healed by 25 gains 10, and
	/// that gain is returned. Numbers under 1 show no flyoff, and buildings lose fires for the
	/// bands regained.
	/// </summary>
	public float DoHeal(float amount)
	{
		if (amount <= 0f)
		{
			return 0f;
		}
		this.mAI.StopDOTActions();
		float previousHitpoints = this.mHitpoints;
		float healed = this.MaximumHitpoints - this.mHitpoints;
		if (healed > amount)
		{
			healed = amount;
		}
		if (healed < FUtil.Epsilon)
		{
			return 0f;
		}
		this.mHitpoints += healed;
		FApp.SoundManager.PlaySoundSetAtPoint(this.mType.HealSoundSet, this.mPosition, 1f, 1f, false, true);
		this.SyncHitpoints(true, false);
		this.TurnOnHitpointBar(true);
		int healedDisplay = Mathf.FloorToInt(healed);
		if (healedDisplay >= 1)
		{
			this.FlyoffHeal("+" + healedDisplay.ToString());
		}
		if (this.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
		{
			this.RemoveBuildingFire(previousHitpoints, this.mHitpoints);
		}
		return healed;
	}

	/// <summary>
	/// Only attackable units with a UI node get a bar. It uses the owner's color for the fill and
	/// 70% of it for the midground, starts full, and is anchored to the node's left and bottom
	/// edges with the configured offset.
	/// </summary>
	protected void CreateHitpointBar()
	{
		if (this.mUINode == null)
		{
			return;
		}
		if (!this.IsAttackableType())
		{
			return;
		}
		this.mHitpointBar = new FUIProgressBar(string.Empty);
		this.mHitpointBar.SetData("HitPointBack2.png", FUnit.cHitpointBarSize, "HitPointFront.png", FUnit.cHitpointBarInnerSize, "HitPointFront.png", FUnit.cHitpointBarInnerSize, "HitPointBack4.png");
		this.mHitpointBar.AddMidgroundPoint(1f, new Color(this.Player.Color.r * 0.7f, this.Player.Color.g * 0.7f, this.Player.Color.b * 0.7f));
		this.mHitpointBar.AddForegroundPoint(1f, this.Player.Color);
		this.mHitpointBar.SetPercentage(1f, true, false);
		this.mHitpointBar.AddSimpleConstraintX(FUnit.cHitpointBarSize.x, null, FNode.Sides.Left, FNode.Sides.Left, FUnit.cHitpointBarOffset.x, FNode.ScaleControls.AlwaysScale);
		this.mHitpointBar.AddSimpleConstraintY(FUnit.cHitpointBarSize.y, null, FNode.Sides.Bottom, FNode.Sides.Bottom, FUnit.cHitpointBarOffset.y, FNode.ScaleControls.AlwaysScale);
	}

	public void TurnOnHitpointBar(bool timesOut = true)
	{
		if (this.mUINode == null || this.mHitpointBar == null)
		{
			return;
		}
		// Alpha is reset because a previous fade-out leaves the bar transparent.
		if (!this.mHitpointBar.OnStage)
		{
			this.mHitpointBar.Alpha = 1f;
			this.mUINode.AddChild(this.mHitpointBar);
			this.mUINode.ResizeChildren();
		}
		// A timed bar hides after cHitpointBarTimeout seconds; -1 keeps it up until it is turned
		// off.
		if (timesOut)
		{
			this.mHitpointBarTimer = FUnit.cHitpointBarTimeout;
		}
		else
		{
			this.mHitpointBarTimer = -1f;
		}
	}

	public void TurnOffHitpointBar(bool instant = true)
	{
		if (this.mUINode == null || this.mHitpointBar == null)
		{
			return;
		}
		if (instant)
		{
			this.mUINode.RemoveChild(this.mHitpointBar);
		}
		else
		{
			// Fades alpha to 0 over 0.2 seconds and removes the bar from its container when the
			// fade completes.
			GoTween tween = new GoTween(this.mHitpointBar, 0.2f, new GoTweenConfig().floatProp("Alpha", 0f, false).onComplete(new Action<AbstractGoTween>(this.mHitpointBar.RemoveFromContainer)));
			GoTweenChain goTweenChain = new GoTweenChain();
			goTweenChain.append(tween);
			goTweenChain.play();
		}
	}

	/// <summary>
	/// Damaged units, or any unit when forced, show a timed bar. Units at full health keep a hidden
	/// bar hidden. The fill is updated only while the bar is on stage, and skipTween makes it jump
	/// instead of animating.
	/// </summary>
	public void SyncHitpoints(bool force, bool skipTween)
	{
		if (this.mHitpointBar != null)
		{
			if (!this.mMoved)
			{
				this.UpdateUINodePosition();
			}
			if (force || this.Hitpoints < this.mType.MaximumHitpoints)
			{
				this.TurnOnHitpointBar(true);
			}
			if (this.mHitpointBar.OnStage)
			{
				this.mHitpointBar.SetPercentage(this.Health, skipTween, skipTween);
			}
		}
	}

	/// <summary>
	/// Power damage text rises 160 units above the unit at a fixed 1.6 scale, in the damaging
	/// player's color.
	/// </summary>
	public void FlyoffDamagePower(string text, Color damagingPlayerColor)
	{
		Vector3 startOffset = Vector3.zero;
		Vector3 endOffset = new Vector3(startOffset.x, startOffset.y + 160f, startOffset.z);
		FApp.HUD.PageGame.AddWorldFlyoffString(this.Position, FHUD.DefaultStrokeFontStyle, 24f, 1.6f, text, damagingPlayerColor, startOffset, endOffset, null, damagingPlayerColor);
	}

	/// <summary>
	/// The size comes from damage divided by the baseline. Ratio minus 1, clamped to a magnitude of
	/// 1 and square-rooted, is added to or taken from 1.25. Examples: 40 against 10 gives 2.25, 10
	/// against 10 gives 1.25, and 5 against 10 gives about 0.54.
	/// </summary>
	public void FlyoffDamage(float damage, float baseDamage)
	{
		float sizeMod = 1f;
		if (baseDamage != 0f && damage > 0f)
		{
			sizeMod = damage / baseDamage;
		}
		sizeMod -= 1f;
		float t = Mathf.Clamp01(Mathf.Abs(sizeMod));
		t = Mathf.Sqrt(t);
		sizeMod = 1.25f + Mathf.Sign(sizeMod) * t;
		this.FlyoffDamage(Mathf.FloorToInt(damage).ToString(), sizeMod);
	}

	public void FlyoffDamage(string text, float sizeMod)
	{
		// sizeMod of 1 and above maps onto scales 1 to 1.6 and lower values onto 0.7 to 1, with
		// Lerp clamping its input. So 1.25 gives 1.15, 2.25 gives 1.6, and 0.54 gives about 0.86.
		float scale = (!(sizeMod < 1f)) ? Mathf.Lerp(1f, 1.6f, sizeMod - 1f) : Mathf.Lerp(0.7f, 1f, sizeMod);
		Vector3 startOffset = Vector3.zero;
		startOffset.y += 32f;
		Vector3 endOffset = new Vector3(startOffset.x, startOffset.y + 128f, startOffset.z);
		FApp.HUD.PageGame.AddWorldFlyoffString(this.Position, FHUD.DefaultStrokeTitleFontStyle, 24f, scale, text, FUnit.cDamageTextColor, startOffset, endOffset, null, Color.white);
	}

	public void FlyoffHeal(string text)
	{
		Vector3 startOffset = Vector3.zero;
		Vector3 endOffset = new Vector3(startOffset.x, startOffset.y + 128f, startOffset.z);
		FApp.HUD.PageGame.AddWorldFlyoffString(this.Position, FHUD.DefaultStrokeTitleFontStyle, 24f, 1f, text, FUnit.cHealTextColor, startOffset, endOffset, null, Color.white);
	}

	/// <summary>
	/// Unlike the world flyoffs above, this one moves in screen space from the unit's projected
	/// position.
	/// </summary>
	public void FlyoffText(string text, Color textColor)
	{
		Vector3 screenPosition = this.GetScreenPosition();
		Vector3 endPosition = new Vector3(screenPosition.x, screenPosition.y + 128f, screenPosition.z);
		FApp.HUD.PageGame.FlyoffString(FHUD.DefaultStrokeFontStyle, text, textColor, screenPosition, endPosition, 1f, 0.1f);
	}

	/// <summary>
	/// Lowering goes through DoDamage with no attacker or tool, so death checks and effects still
	/// run. Raising goes through DoHeal, which caps the result at the maximum.
	/// </summary>
	public void SetHitpoints(float amount)
	{
		if (amount < this.Hitpoints)
		{
			this.DoDamage(null, null, null, this.Hitpoints - amount, 1f, this.Position);
		}
		else
		{
			this.DoHeal(amount - this.Hitpoints);
		}
	}

	public void AdjustHitpoints(float amount)
	{
		if (amount < 0f)
		{
			this.DoDamage(null, null, null, -amount, 1f, this.Position);
		}
		else
		{
			this.DoHeal(amount);
		}
	}

	/// <summary>
	/// Writes hitpoints directly, with no effects or death check and no cap at the maximum, but
	/// with a floor: a maximum of 200 at p 0.25 with min 60 gives 60.
	/// </summary>
	public void SetHitpointsToPercentage(float p, float min)
	{
		this.mHitpoints = this.mType.MaximumHitpoints * p;
		if (this.mHitpoints < min)
		{
			this.mHitpoints = min;
		}
		this.SyncHitpoints(true, true);
	}

	/// <summary>
	/// Saved values are limited: negative becomes 1 and anything above the maximum becomes the
	/// maximum.
	/// </summary>
	public void SetHitpointsOnLoad(float amount)
	{
		this.mHitpoints = amount;
		if (this.mHitpoints < 0f)
		{
			this.mHitpoints = 1f;
		}
		else if (this.mHitpoints > this.MaximumHitpoints)
		{
			this.mHitpoints = this.MaximumHitpoints;
		}
		this.SyncHitpoints(true, true);
	}

	public void ProcessSoundTag(FAnimTagSound tag)
	{
		if (tag == null)
		{
			return;
		}
		// The AI may consume the tag itself; otherwise the sound set plays at the unit's position.
		if (this.mAI.ProcessSoundTag(tag))
		{
			return;
		}
		FApp.SoundManager.PlaySoundSetAtPoint(tag.SoundSetName, this.mPosition, 1f, 1f, false, true);
	}

	public void ProcessAttackTag()
	{
		this.mAI.ProcessAttackTag();
	}

	public void ProcessDataTag(FAnimTagData tag)
	{
		this.mAI.ProcessDataTag(tag);
	}

	public void ProcessEndTag(int actionID)
	{
		this.mAI.ProcessEndTag(actionID);
	}

	public void ProcessLoopTag(int actionID)
	{
		this.mAI.ProcessLoopTag(actionID);
	}

	public void ProcessFadeOutTag(int actionID)
	{
		this.mAI.ProcessFadeOutTag(actionID);
	}

	/// <summary>
	/// Pausing and resuming both just make the AI recompute the animation speed.
	/// </summary>
	public void PauseGame()
	{
		this.mAI.UpdateAnimationSpeed(true);
	}

	public void ResumeGame()
	{
		this.mAI.UpdateAnimationSpeed(true);
	}

	public void ProcessSpawnTag(FAnimTagSpawn spawnTag)
	{
		FImpactEffect.ProcessSpawnTag(spawnTag, this, null);
	}

	public void ProcessImpactEffectTag(FAnimTagImpactEffect tag)
	{
		FImpactEffect.ProcessImpactEffectTag(tag, this);
	}

	public void FireEndTag(int actionID)
	{
		this.ProcessEndTag(actionID);
	}

	public void FireLoopTag(int actionID)
	{
		this.ProcessLoopTag(actionID);
	}

	public void FireTag(FAnimTag tag)
	{
		switch (tag.TagType)
		{
		case AnimTagTypes.Sound:
			this.ProcessSoundTag(tag as FAnimTagSound);
			break;
		case AnimTagTypes.Attack:
			this.ProcessAttackTag();
			break;
		case AnimTagTypes.Spawn:
			this.ProcessSpawnTag(tag as FAnimTagSpawn);
			break;
		case AnimTagTypes.Data:
			this.ProcessDataTag(tag as FAnimTagData);
			break;
		case AnimTagTypes.CallMethod:
		{
			FAnimTagCallMethod fAnimTagCallMethod = tag as FAnimTagCallMethod;
			// The tag names a public method on the runtime type, invoked with the tag's
			// parameters. A missing method is ignored, and wrong argument counts or types are
			// swallowed, so bad tag data silently does nothing. GetMethod(string) throws
			// AmbiguousMatchException for overloaded names such as PlayAnimation, and that
			// exception is not caught here.
			MethodInfo method = base.GetType().GetMethod(fAnimTagCallMethod.MethodName);
			if (method == null)
			{
				return;
			}
			try
			{
				method.Invoke(this, fAnimTagCallMethod.Params);
			}
			catch (TargetParameterCountException)
			{
			}
			catch (ArgumentException)
			{
			}
			break;
		}
		case AnimTagTypes.ImpactEffect:
			this.ProcessImpactEffectTag(tag as FAnimTagImpactEffect);
			break;
		}
	}

	protected void HandleTapStart(FUICollider button, FTouch touch)
	{
	}

	public bool FadeOut(float time, int actionID)
	{
		return true;
	}

	/// <summary>
	/// Cancels running tweens on the unit, clears the tint, then pulses it to the selection tint
	/// and back: two 0.15-second ping-pong iterations on the AdditiveTintColor property by name.
	/// </summary>
	public void Flash()
	{
		Go.killAllTweensWithTarget(this);
		this.AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
		GoTween tween = new GoTween(this, 0.15f, new GoTweenConfig().colorProp("AdditiveTintColor", FWorld.SelectionTint, false).setIterations(2, GoLoopType.PingPong));
		Go.addTween(tween);
	}

	public void FlashInvalid()
	{
		Go.killAllTweensWithTarget(this);
		this.AdditiveTintColor = new Color(0f, 0f, 0f, 0f);
		GoTween tween = new GoTween(this, 0.15f, new GoTweenConfig().colorProp("AdditiveTintColor", FWorld.SelectionInvalidTint, false).setIterations(2, GoLoopType.PingPong));
		Go.addTween(tween);
	}

	/// <summary>
	/// The collection is created on first use; syncSquadUI lets callers that apply several
	/// modifiers refresh the squad UI once.
	/// </summary>
	public void ApplyModifier(FUnitModifier m, bool syncSquadUI)
	{
		if (this.mModifiers == null)
		{
			this.mModifiers = new FUnitModifierCollection();
		}
		this.mModifiers.Apply(m);
		if (syncSquadUI && this.Squad != null)
		{
			this.Squad.SyncUnitModifierUI();
		}
	}

	public void UnapplyModifier(FUnitModifier m, bool syncSquadUI)
	{
		if (this.mModifiers == null)
		{
			return;
		}
		this.mModifiers.Unapply(m);
		if (syncSquadUI && this.Squad != null)
		{
			this.Squad.SyncUnitModifierUI();
		}
	}

	public string GetModifierIcon()
	{
		return (this.mModifiers == null) ? null : this.mModifiers.Icon;
	}

	/// <summary>
	/// Attaches to the first child found by name anywhere in the model, or to the model root when
	/// no name is given; fails when neither exists. Successful attachments are tracked for later
	/// removal.
	/// </summary>
	public bool AddAttachment(FGameObjectWrapper attachGOW, string attachPt, bool maintainWorldSpaceRotation)
	{
		GameObject gameObject = this.GO;
		if (attachPt != null && this.GO != null)
		{
			gameObject = this.GO.FindFirstRecursive(attachPt);
		}
		if (gameObject == null)
		{
			return false;
		}
		gameObject.AddAttachment(attachGOW.GO, maintainWorldSpaceRotation);
		this.mAttachedGOWs.Add(attachGOW);
		return true;
	}

	/// <summary>
	/// Only attachments tracked by this unit are affected, and one whose game object is already
	/// gone is dropped without being disposed.
	/// </summary>
	public void RemoveAttachment(FGameObjectWrapper gow, bool dispose)
	{
		if (this.mAttachedGOWs.Contains(gow))
		{
			this.mAttachedGOWs.Remove(gow);
			if (dispose && gow.GO != null)
			{
				gow.Dispose();
			}
		}
	}

	public void RemoveAttachmentByPrefabType(GameObject basePrefab)
	{
		// Iterates backwards so RemoveAt doesn't shift entries that haven't been visited yet.
		for (int i = this.mAttachedGOWs.Count - 1; i >= 0; i--)
		{
			if (this.mAttachedGOWs[i].BasePrefab == basePrefab)
			{
				this.mAttachedGOWs[i].Dispose();
				this.mAttachedGOWs.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Null entries are always pruned. Otherwise entries go when removeAll is set or when they are
	/// flagged to go on animation change.
	/// </summary>
	public void RemoveAttachments(bool removeAll)
	{
		for (int i = this.mAttachedGOWs.Count - 1; i >= 0; i--)
		{
			if (this.mAttachedGOWs[i] == null)
			{
				this.mAttachedGOWs.RemoveAt(i);
			}
			else if (removeAll || this.mAttachedGOWs[i].RemoveOnAnimChange)
			{
				this.mAttachedGOWs[i].Dispose();
				this.mAttachedGOWs.RemoveAt(i);
			}
		}
	}

	public bool HasAttachment(GameObject basePrefab)
	{
		for (int i = 0; i < this.mAttachedGOWs.Count; i++)
		{
			if (this.mAttachedGOWs[i].BasePrefab == basePrefab)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Needs a squad; true only when the unit is within epsilon, horizontally, of the spot the
	/// squad wants it in.
	/// </summary>
	public bool IsAtSquadPosition()
	{
		Vector3 desiredPosition = this.Squad.GetDesiredPosition(this);
		float distance = this.DistanceToPoint(desiredPosition);
		return distance <= FUtil.Epsilon;
	}

	/// <summary>
	/// For buildings, shows or hides the child named by the type's ActiveBuilding path under the
	/// model root.
	/// </summary>
	public void EnableActiveBuilding(bool v)
	{
		if (!this.IsType(FApp.ItemTypeManager.AbstractTypeIDs.Building))
		{
			return;
		}
		if (this.GO == null)
		{
			return;
		}
		if (!FUtil.Valid(this.mType.ActiveBuilding))
		{
			return;
		}
		Transform transform = this.GO.transform.Find(this.mType.ActiveBuilding);
		if (transform == null || transform.gameObject == null)
		{
			return;
		}
		transform.gameObject.SetActive(v);
	}

	/// <summary>
	/// Because of the Conditional attribute, calls to Log are dropped unless the FALSE symbol is
	/// defined; the body only filters by the configured player and unit IDs.
	/// </summary>
	[Conditional("FALSE")]
	public void Log(string text)
	{
		if (FConfig.LogFilePlayerID != -1 && FConfig.LogFilePlayerID != this.PlayerID)
		{
			return;
		}
		if (FConfig.LogFileUnitID != -1 && FConfig.LogFileUnitID != this.ID)
		{
			return;
		}
	}

	/// <summary>
	/// A 50/50 roll, drawn from the world's random stream when a world exists and from the generic
	/// stream otherwise.
	/// </summary>
	protected void RollGender()
	{
		int roll = 0;
		if (FApp.World == null)
		{
			roll = FRandom.Generic.RangeIntExclusive(0, 2);
		}
		else
		{
			roll = FApp.World.Random.RangeIntExclusive(0, 2);
		}
		if (roll == 0)
		{
			this.mGender = FUnit.Genders.Male;
		}
		else
		{
			this.mGender = FUnit.Genders.Female;
		}
	}
}
