using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Valleza.Server.Data;

public partial class FCameraTouchableInterface : FSingleTouchableInterface
{
	protected Camera mCamera;
	
	// All positions are in world space, per the Unity manual: http://unity3d.com/support/documentation/ScriptReference/Input-mousePosition.html
	
	// These touch constants are for cross platform compatibility. This class could be generic, but if a platform other than
	// iphone comes along, it may be simpler to abstract FTouch to handle the comptibility on input, then expose touch 0 and touch 1, etc.
	protected int mFirstTouchID; // -1 means none
	protected Vector3 mFirstStartScreenPos;
	protected Vector3 mFirstScreenPos;
	protected bool mFirstTouchUpdated;
	protected Vector3 mStartWorldPos;
	
	protected int mSecondTouchID; // -1 means none
	protected Vector3 mSecondStartScreenPos;
	protected Vector3 mSecondScreenPos;
	
	protected float mStartFirstSecondPosDist;	// Distance b/w FirstTouchID and SecondTouchID at the time of the second touch's gesture start 
	protected float mStartZoomDistance;
	
	protected bool mCanDrag;
	protected bool mCanSelect;
	
	protected bool mDragging;
	protected FSquad mDraggingSquad;
	protected bool mGliding;
	protected bool mOutOfBounds;
	protected bool mZoomOutOfBounds;
	
	protected bool mUsingPowerHandler;
	protected bool mAllowCameraMovement;
	protected int mMoveLockCount;
	
	public float CameraHardMinDistance = 30.0f;
	public float CameraSoftMinDistance = 35.0f;
	public float CameraSoftMaxDistance = 55.0f;
	public float CameraHardMaxDistance = 65.0f;
	public float CameraHardMaxDistanceNoConstraints = 689.0f;

	protected Rect mLookAtPosBoundaries = new Rect(float.MinValue / 2.0f, float.MinValue / 2.0f, float.MaxValue, float.MaxValue);
	public Rect LookAtPosBoundaries
	{
		get { return mLookAtPosBoundaries; }
	}
	
	protected Rect mHardLookAtPosBoundaries = new Rect(float.MinValue / 2.0f, float.MinValue / 2.0f, float.MaxValue, float.MaxValue);
	public Rect HardLookAtPosBoundaries
	{
		get { return mHardLookAtPosBoundaries; }
	}
	
	protected float mLastHandleUpdateTime;
	protected Vector3 mLastDragLookAtPos;
	protected float mLastDragUpdateTime;
	protected float mDragStartTime;
	protected List<FCameraScrollVelocityEntry> mVelocityEntries = new List<FCameraScrollVelocityEntry>();
	protected Vector3 mVelocity;
	protected Vector3 mPrevGlideVelocity;
	
	// Position of squad with which we want to center the camera
	// Changed to allow for a list of camera moves to be processed.
	protected List<FCameraMoveData> mFlyingData = new List<FCameraMoveData>();
	protected Vector3 mFlyingStartPos;
	protected Vector3 mFlyingEndPos;
	protected float mFlyingCurrentTime;
	protected bool mFlyingShowingLetterbox;
	
	protected Vector2 mTerrainSizeOnScreen = new Vector2(20, 20);
	protected Vector2 mTerrainSafeZoneOffsetMin = new Vector2(-10, -10);
	protected Vector2 mTerrainSafeZoneOffsetMax = new Vector2(10, 10);
	
	protected const float cDefaultDragThreshold = 25.0f;
	protected const float cReducedDragPercent = 0.5f;
	protected const float cGlideCutoffSpeed = 30.0f;
	protected const float cGlideSetWindow = 0.25f;
	protected const float cGlideDrag = 4.0f;	// Velocity bleeds off at this rate. Faster bleed = lower constants.
	protected const float cPrevGlideDrag = 10.0f;
	protected const float cPrevGlideDragTimeout = 0.25f;
	protected const float cMaxGlideSpeed = 500.0f;
	protected const float cRestoreExponent = 1.5f;
	protected const float cMinRestoreFactor = 6.0f;
	protected const float cSoftBoundaryPercent = 0.25f;
	protected const float cHardBoundaryPercent = 1.0f; // Normally would be at 0.1, but we removed bounce back, so devs don't think they can actual reach that point
	protected const float cZoomRestoreExponent = 5.5f;
	protected const float cMinZoomRestoreFactor = 8.0f;
	protected const float cZoomTensionDistance = 2.0f;	// Closer this is to zero, the more the camera will want to stop on the boundary edges
	
	protected const float cFlyingDuration = 0.45f;		// Seconds
	
	protected Plane mIntersectionPlane = new Plane(new Vector3(0, 1, 0), Vector3.zero);
	
	protected FSingleTouchableInterface mTouchStartChildNode;
	
	// Make a camera with a projection
	public FCameraTouchableInterface( Camera camera )
	{
		mCamera = camera;
		
		mFirstTouchID = -1;
		mSecondTouchID = -1;
		mStartFirstSecondPosDist = 0.0f;
		mStartZoomDistance = 0.0f;
		
		mCanDrag = true;
		mCanSelect = true;
		mDragging = false;
		mDraggingSquad = null;
		mGliding = false;
		mOutOfBounds = false;
		mZoomOutOfBounds = false;
		
		mLastDragUpdateTime = 0.0f;
		mDragStartTime = 0.0f;
		mVelocity = Vector3.zero;
		mPrevGlideVelocity = Vector3.zero;
		
		mUsingPowerHandler = false;
		mAllowCameraMovement = true;
		
		mFlyingCurrentTime = 0f;
		mFlyingShowingLetterbox = false;
	}
	
	public Vector3 CameraPosition
	{
		get { return mCamera.transform.position; }
	}
	
	public Vector3 CameraForwardPosition
	{
		get { return mCamera.transform.forward; }
	}
	
	public void StartUpdating()
	{
		Futile.TouchManager.AddSingleTouchTarget(this);
		Futile.Instance.SignalEarlyUpdate -= HandleUpdate;
		Futile.Instance.SignalEarlyUpdate += HandleUpdate;
		
		CalculateLookAtPosBoundaries();
	}
	
	public void StopUpdating()
	{
		Futile.TouchManager.RemoveSingleTouchTarget(this);
		Futile.Instance.SignalEarlyUpdate -= HandleUpdate;
	}
	
	#region User Methods
	
	// Where is the only place dragging is calculated, regardless of how it started and how it ended
	protected bool UpdateStartWorldPosAtScreenPos( Vector3 screenPoint )
	{
		Vector3 collisionPoint = new Vector3(0,0,0);
		bool didHit = RaycastScreenPosToSurface( screenPoint, out collisionPoint );
		if (didHit)
		{
			mStartWorldPos = collisionPoint;
		}
		return didHit;
	}
	
	public bool IsDragging()
	{
		if (IsCameraMovementAllowed())
			return mDragging;
		else
			return false;
	}
	
	public bool IsGliding()
	{
		if (IsCameraMovementAllowed())
			return mGliding;
		else
			return false;
	}
	
	public FSquad DraggingSquad
	{
		get { return mDraggingSquad;  }
	}
	
	public bool CanSelect()
	{
		return mCanSelect;
	}
	
	#endregion
	
	/// <summary>
	/// Added params to give the ability to pass a smooth move to the camera.
	/// List<FCameraMoveData> points is a series of points with wait options parse from the FTC_Moment
	/// bool showLetterbox determines if the letterbox should be shown.
	/// </summary>
	public void CenterCameraOnPoint( List<FCameraMoveData> cameraMoves, bool showLetterbox )
	{
		//Clean up previous moves
		ClearFlyingData();
		
		if( null != cameraMoves && cameraMoves.Count > 0 )
		{
			//Parse and store data into list
			for( int i=0; i < cameraMoves.Count; ++i )
			{
				FCameraMoveData tmpData = new FCameraMoveData(cameraMoves[i]);
				mFlyingData.Add( tmpData );
			}
		}
		//If we have moves and data...
		if( mFlyingData.Count > 0 )
		{
			StartCenterCameraOnPoint( mFlyingData[0] );
		}
		else
		{
			return;
		}
		//Don't allow player interaction during these moves.
		LockCameraMovement();
		//Show letterbox if flag is true.
		if( true == showLetterbox )
		{
			if( null != FApp.HUD.PageGame )
			{
				ShowLetterBoxHandler();
				mFlyingShowingLetterbox = true;
			}
		}
	}
	
	public void CenterCameraOnPoint( Vector3 pt, float duration = cFlyingDuration, bool calculateStartPercent = true, bool allowCameraZoom = false )
	{
		ClearFlyingData();
		
		FCameraMoveData firstCameraMoveData = new FCameraMoveData();
		firstCameraMoveData.TargetPosition = pt;
		firstCameraMoveData.TargetTriggerName = string.Empty;
		firstCameraMoveData.Duration = duration;
		firstCameraMoveData.WaitAtStartDuration = 0.0f;
		firstCameraMoveData.WaitAtEndDuration = 0.0f;
		firstCameraMoveData.CalculateStartPercent = calculateStartPercent;
		firstCameraMoveData.ZoomDirectlyToPoint = allowCameraZoom;
		mFlyingData.Add( firstCameraMoveData );

		StartCenterCameraOnPoint( firstCameraMoveData );
	}
	
	protected void StartCenterCameraOnPoint( FCameraMoveData data )
	{
		// Grab the position data
		Vector3 posToCenterAt = data.TargetPosition;
		
		// If a squad is specified, grab it's position - doesn't do anything until after wait
		if ( false == string.IsNullOrEmpty( data.TargetTriggerName ) )
		{
			FSquad squad = null;
			
			// Don't pull squad if world is null... happens during post battle scoreboard
			if(FApp.World != null)
			{
				squad = FApp.World.GetSquadByTriggerName( data.TargetTriggerName );
			}
			
			if (squad != null)
			{
				posToCenterAt = squad.Position;
			}
		}
		
			Vector3 lookAtPos;
			float distanceCameraToTerrain;
			if ( false == GetLookAtTerrainPoint( out lookAtPos, out distanceCameraToTerrain ) )
			{
				return;
			}
		
			Vector3 cameraPos = mCamera.transform.position;
			
			// Constrain to terrain
			posToCenterAt.x = Mathf.Clamp( posToCenterAt.x, mLookAtPosBoundaries.xMin, mLookAtPosBoundaries.xMax );
			posToCenterAt.z = Mathf.Clamp( posToCenterAt.z, mLookAtPosBoundaries.yMin, mLookAtPosBoundaries.yMax );
			
			// Need to calculate where the camera needs to be to stare at the point
			Vector3 camForward = mCamera.transform.forward;
			camForward.Normalize();
			Vector3 endPoint = posToCenterAt;
			if( false == data.ZoomDirectlyToPoint )
			{
				Vector3 camDelta = camForward;
				if( data.Zoom > 0.0f )
				{
					camDelta.Scale(new Vector3( -1.0f * data.Zoom, -1.0f * data.Zoom, -1.0f * data.Zoom ));
				}
				else
				{
					camDelta.Scale(new Vector3( -1.0f * distanceCameraToTerrain, -1.0f * distanceCameraToTerrain, -1.0f * distanceCameraToTerrain ));
				}
				endPoint += camDelta;
			}
			
			
			float startPercent = 0.7f;
			if ( data.CalculateStartPercent )
			{
				float distance = Vector3.SqrMagnitude(endPoint - cameraPos);
				if ( distance < mTerrainSizeOnScreen.x * mTerrainSizeOnScreen.x || mFlyingData.Count >= 2)
				{
					startPercent = 0.0f;
				}
			}
			else
			{
				startPercent = 0.0f;
			}
			
			startPercent = Mathf.Clamp(startPercent, 0.0f, 1.0f);
			
			if (Mathf.Abs(startPercent) > FUtil.Epsilon)
			{
				SetCameraPos(Vector3.Lerp(cameraPos, endPoint, startPercent));
			}
			if (Mathf.Abs(startPercent - 1.0f) < FUtil.Epsilon)
			{
				EndCurrentCameraMove();
				return;
			}
			
			mFlyingStartPos = Vector3.Lerp(cameraPos, endPoint, startPercent);
			mFlyingEndPos = endPoint;
			mFlyingCurrentTime = 0.0f;

		mGliding = false;
		mDragging = false;
		mDraggingSquad = null;
		mCanSelect = false;
	}
	
	// Called from HandleUpdate() if we are flying.
	protected void EndCurrentCameraMove()
	{
		//Can now select again.
		mCanSelect = true;
		
		if ( mFlyingData.Count <= 0 )
		{
			return;
		}
		
		//Remove completed data...
		mFlyingData.RemoveAt(0);
		
		if( mFlyingData.Count <= 0 )
		{
			if ( false == IsCameraMovementAllowed() )
			{
				UnlockCameraMovement();
			}
			
			//If we finished the camera move, hide the letterbox.
			if(mFlyingShowingLetterbox)
			{
				if( null != FApp.HUD.PageGame )
				{
					//Hide player ui
					FApp.HUD.PageGame.ShowSquadPowerUI(false);
					mFlyingShowingLetterbox = false;
				}
			}
		}
		else
		{
			StartCenterCameraOnPoint( mFlyingData[0] );
		}
	}
	
	// Clears all data in list AND resets all variables related to camera moves.
	protected void ClearFlyingData()
	{
		mFlyingData.Clear();
		mCanSelect = true;
		
		if ( false == IsCameraMovementAllowed() )
		{
			UnlockCameraMovement();
		}
		
		//If we finished the camera move, hide the letterbox.
		if(mFlyingShowingLetterbox)
		{
			if( null != FApp.HUD.PageGame )
			{
				FApp.HUD.PageGame.ShowSquadPowerUI(false);
				mFlyingShowingLetterbox = false;
			}
		}
	}
	
	#region FSingleTouchableInterface
	
	// Camera always gets first crack, because it should be an ortho cam you can't visibly see, so the touch should always hit it
	public virtual int TouchPriority
	{
		get { return -1; }
	}
	
	// We aren't a FNode, so we don't have anything to pass up
	public FNode SingleTouchableNode
	{
		get { return null; }
	}
	
	// Needed to get the secondary touch
	public bool WantAdditionalTouches
	{
		get { return true; }
	}
	
	// Began, Moved and Ended/Cancelled are called when touches are handled by FTouchManager
	// Camera gets first priority.
	public bool HandleSingleTouchBegan(FTouch touch)
	{
		if ( mFirstTouchID >= 0 )
		{
			return true;
		}
		mFirstTouchID = 0; // SwapTouches() assumes touch at index 0 is the first.
		return HandleFirstTouchBegan( touch );
	}
	
	public void HandleSingleTouchMoved(FTouch touch)
	{
		HandleFirstTouchUpdate( touch );
	}
	
	public void HandleSingleTouchEnded(FTouch touch)
	{
		HandleFirstTouchEnded( touch );
		mFirstTouchID = -1;
		mSecondTouchID = -1;
	}
	
	public void HandleSingleTouchCanceled(FTouch touch)
	{
		HandleFirstTouchCanceled( touch );
		mFirstTouchID = -1;
		mSecondTouchID = -1;
	}
	
	// Second priority
	// Called when a touch has been handled by another FNode higher in the tree
	public void HandleAdditionalTouch(FTouch touch)
	{
		// Assume it is the secondary touch. I can change this if necessary, but it would require datastructures since touch phase changes only occur once.
		if (touch.FingerId != 1) 
		{
			return;
		}
		if ( false == IsCameraMovementAllowed() )
		{
			return;
		}
		if (touch.Phase == TouchPhase.Began)
		{
			mSecondTouchID = 1;
			HandleSecondTouchBegan( touch );
		}
		else if (touch.Phase == TouchPhase.Moved)
		{
			HandleSecondTouchUpdate( touch );
		}
		else if (touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled)
		{
			HandleSecondTouchEnded( touch );
			mSecondTouchID = -1;
		}
	}
	
	#endregion
	
	protected void SwapTouches()
	{
		FUtil.Swap(ref mFirstTouchID, ref mSecondTouchID);
		FUtil.Swap(ref mFirstStartScreenPos, ref mSecondStartScreenPos);
		FUtil.Swap(ref mFirstScreenPos, ref mSecondScreenPos);
	}
	
	protected bool HandleFirstTouchBegan( FTouch touch )
	{
		FApp.HUD.ClearPopups( null );
		
		Vector3 screenPos = Futile.ConvertTouchToScreenPos( touch );

		Vector3 worldPoint = Vector3.zero;
		if(FApp.World != null)
		{
			bool hit = FApp.World.RaycastScreenPosToTerrain(screenPos, out worldPoint);
			if(!hit)
			{	
				//If we failed the raycast calc plane intersection
				FApp.World.ConvertScreenPosToTerrainPos(screenPos, out worldPoint);	
			}
		}

		LastTouchScreenPos = screenPos;
		LastTouchTerrainPos = worldPoint;
		
		mFirstStartScreenPos = screenPos;
		mFirstScreenPos = screenPos;
		mDragging = false;
		mDraggingSquad = null;
		
		mUsingPowerHandler = false;
		
		mFirstTouchUpdated = false;
		GetLookAtTerrainPoint( out mLastDragLookAtPos );
		mLastDragUpdateTime = Time.realtimeSinceStartup;
		mDragStartTime = mLastDragUpdateTime;
		
		mVelocityEntries.Clear();

		mDraggingSquad = GetDragSquad(screenPos);
		if(FApp.World != null && !FApp.World.IsBattleGroundPlacement(mDraggingSquad))
			mDraggingSquad = null;

		if(FApp.World != null && FApp.World.GetBattleGroundPlacementForSquad(mDraggingSquad) !=null && !FApp.World.GetBattleGroundPlacementForSquad(mDraggingSquad).IsMovable)
			mDraggingSquad = null;
		
		// Color tinting support. This may need to be optimized
		if(mDraggingSquad != null)
		{
			// Check if the tile can be set with a squad placed on it.
			bool canPlaceOnTile = FApp.World.GetTileFromWorldPoint(mDraggingSquad.Position).IsPassableFor(mDraggingSquad, mDraggingSquad, null, false, FApp.World.BattlegroundAvoidSquads);
			mDraggingSquad.AdditiveTintColor = canPlaceOnTile ? Color.black : Color.red;
		}

		if ( mGliding || (mFlyingData.Count > 0 && IsCameraMovementAllowed()) ) // Stop current movement
		{
			if ( mVelocity.sqrMagnitude > 30.0f * 30.0f && UpdateStartWorldPosAtScreenPos( screenPos ) ) // Immediately start dragging if the user touches while gliding and the velocity is fast
			{
				mDragging = true;
			}
			mVelocity = Vector3.zero;
			mGliding = false;
			ClearFlyingData();
		}
		
		if ( false == IsCameraMovementAllowed() ) // No dragging if camera movement is off
		{
			mDragging = false;
			mDraggingSquad = null;
		}
		
		// Pass it down the tree
		if (mDragging == false && mCanSelect)
		{
			// Save in case the first touch is below the dragging value
			mTouchStartChildNode = Futile.TouchManager.ProcessSingleTouch( touch, this, null );
		}
		
		return true; // I don't know if we need to receive an ended msg anymore, now that tiles really respond to Single Taps

	}

	
	protected FSquad GetDragSquad(Vector3 screenPoint)
	{
		// only on map editor
		if(!FApp.HUD.PageBattlegroundEditor.On)
			return null;
		
		// can't drag colliders or already selected squads
		if(FApp.World == null)
			return null;
		
		if(FApp.World.SelectedSquads.Count < 1)
			return null;
		
		// try unit colliders first then do a more expensive intersect iteration
		FSquad newSquad = FApp.World.TouchInterface.GetSquadAtScreenPos(screenPoint);
		
		// iterate over all units.  not super expensive since we should have odd 40 units to iterate over here
		float lastDist = float.MaxValue;
		if(newSquad == null)
		{
			Ray ray = FApp.World.Camera.ScreenPointToRay(screenPoint);
			foreach(FUnit unit in FApp.World.Units)
			{	
				if(unit == null)
					continue;
				if(unit.GO == null)
					continue;
				
				if(unit.GO.GetComponent<Collider>() != null)
					continue;
				
				Bounds bounds = new Bounds();
				FUtil.GetBoundsRecursive(unit.GO, ref bounds);
				
				bool intersectBounds = bounds.IntersectRay(ray);
				if(intersectBounds)
				{
					float dist = float.MaxValue;
					bool intersectMesh = FUtil.IntersectMeshRecursive(unit.GO, ray, ref dist);
					if(intersectMesh)
					{
						if(dist < lastDist)
						{
							//best fit so far
							lastDist = dist;
							newSquad = unit.Squad;
						}
					}
				}
			}
		}	
	
		if(FApp.World.SelectedSquads.Contains(newSquad))
			return newSquad;
		
		return null;	
	}
		
		
	protected void HandleFirstTouchUpdate( FTouch touch )
	{
		mFirstTouchUpdated = true;
		
		Vector3 screenPos = Futile.ConvertTouchToScreenPos( touch );

		Vector3 worldPoint = Vector3.zero;
		if(FApp.World != null)
		{
			bool hit = FApp.World.RaycastScreenPosToTerrain(screenPos, out worldPoint);
			if(!hit)
			{	
				//If we failed the raycast calc plane intersection
				FApp.World.ConvertScreenPosToTerrainPos(screenPos, out worldPoint);	
			}
		}

		LastTouchScreenPos = screenPos;
		LastTouchTerrainPos = worldPoint;
		
		if ( false == IsCameraMovementAllowed() )
		{
			mDragging = false;
			mGliding = false;
		}
		
		if (mDragging == false && mGliding == false && mCanDrag && Vector3.Distance( screenPos, mFirstStartScreenPos ) > ConvertPixelsToCurrentPPI(cDefaultDragThreshold))
		{
			// No more gesture detection with the Y axis as the radius
			
			mFirstScreenPos = screenPos;
			
			// Can compute start world pos since current start screen position is not at center of tile anymore.
			if (UpdateStartWorldPosAtScreenPos(screenPos))
			{
				// If we're dragging, stop the touch processing...
				mDragging = true;

				FTouch fakeTouch = touch;
				fakeTouch.Phase = TouchPhase.Canceled;
				Futile.TouchManager.TheSingleTouchable = mTouchStartChildNode;
				Futile.TouchManager.ProcessSingleTouch( fakeTouch, this, null, true);
				Futile.TouchManager.TheSingleTouchable = this; // Revert back after we told the children to stop

			}
		}
		
		// Note: This is done a second time because dragging changes depending on the state of mDragging and distance traveled.
		if (mDragging || mGliding)	// Always track the first touch while we are gliding so we can cancel the glide
		{
			mFirstScreenPos = screenPos;
			ProcessMove( screenPos );
			if (HaveSecondTouch)
			{
				ProcessZoom();
			}
			
			Vector3 lookAtPos;
			if(GetLookAtTerrainPoint( out lookAtPos ))
			{
				if(mDraggingSquad == null)
				{
					Vector3 delta = lookAtPos - mLastDragLookAtPos;
					float curTime = Time.realtimeSinceStartup;
					float dt = curTime - mLastDragUpdateTime;
					if (dt > FUtil.Epsilon)
					{
						FCameraScrollVelocityEntry entry = new FCameraScrollVelocityEntry();
						entry.Time = curTime;
						entry.Velocity = delta/dt;
						mVelocityEntries.Add( entry );
					}
					RemoveOldVelocityEntries();
					mLastDragLookAtPos = lookAtPos;
					mLastDragUpdateTime = curTime;
				}
			}
		}
	}
	
	protected void HandleFirstTouchEnded( FTouch touch )
	{
		HandleFirstTouchUpdate( touch );
		
		Vector3 screenPos = Futile.ConvertTouchToScreenPos( touch );
		
		bool isDistant = Vector3.Distance( screenPos, mFirstStartScreenPos ) > ConvertPixelsToCurrentPPI(cDefaultDragThreshold);
		bool wasDragging = mDragging;
		
		mCanDrag = true;
		mDragging = false;
		mDraggingSquad = null;

		if ( false == IsCameraMovementAllowed() )
		{
			wasDragging = false;
			isDistant = false;
		}
		
		// Do it here before updating ala HandleflingVelocity because we want to turn off glide just after touch release
		if (wasDragging == false && isDistant == false && mCanSelect) // Passup message if we didn't drag or glide
		{
			mVelocity = Vector3.zero;
			mPrevGlideVelocity = Vector3.zero;
			
			if(mTouchStartChildNode != null)
			{
				Futile.TouchManager.TheSingleTouchable = mTouchStartChildNode;
				
				// Adding match touch so that FTouchManager can see if we have had the touch to long
				Futile.TouchManager.ProcessSingleTouch(touch, this, null, true);
			}
			else
			{
				TapHandler(screenPos);
			}
		}
		
		// Init camera gliding, which will be updated in the HandleUpdate step
		if (wasDragging)
		{
			mGliding = true;
			
			// Determine velocity at release point
			if (mVelocityEntries.Count > 0)
			{
				float curTime = Time.realtimeSinceStartup;
				float totalPercent = 0.0f;
				Vector3 totalVelocity = Vector3.zero;
				for(int i = 0; i < mVelocityEntries.Count; ++i)
				{
					// Find the weight to apply to the velocity. Velocity is weighted more recent timestamps.
					float percent = 1.0f - ((curTime - mVelocityEntries[i].Time)/cGlideSetWindow);	// the max the percent should be is 1
					percent = Mathf.Max(percent, 0.0f);	// The min percent should be 0
					percent*=percent;	// This gives an Ease(T^2) function applied
					float newPercent = Mathf.Lerp( 0.1f, 1f, percent );
					totalPercent += newPercent;
					
					// Apply the weight to the velocity.
					totalVelocity += newPercent*mVelocityEntries[i].Velocity;
				}
				
				mVelocity += totalVelocity/totalPercent;
				mVelocity.y = 0; // Zero out y in case terrain is altitudinous for maintained velocity
				
				if (mVelocity.sqrMagnitude > FUtil.Epsilon)
				{
					// Add velocity beyond glide end if you end your previous glide and start a new glide immediately
					float dot = Vector3.Dot(mVelocity, mPrevGlideVelocity);
					dot = Mathf.Max(dot, 0.0f);
				
					float velFactor = 1.0f + dot/mVelocity.sqrMagnitude;	// Dividing vectors is bad, but we use the squared vel to do that
					velFactor = Mathf.Clamp(velFactor, 1.0f, cPrevGlideDrag);
					
					mVelocity *= velFactor;
				}
				
				mPrevGlideVelocity = mVelocity;
			}
		}

		mVelocityEntries.Clear();
	}
	
	protected void HandleFirstTouchCanceled( FTouch touch )
	{
		mCanDrag = true;
		mDragging = false;
		mDraggingSquad = null;
		mUsingPowerHandler = false;
	}
	
	protected void HandleSecondTouchBegan( FTouch touch )
	{
		if (!IsCameraMovementAllowed())
		{
			return;
		}
		
		mDragging = true; // Super important! Clears selected squad.
		mVelocity = Vector3.zero;
		mPrevGlideVelocity = Vector3.zero;
		
		mGliding = false;
		ClearFlyingData();
		
		Vector3 screenPos = Futile.ConvertTouchToScreenPos( touch );
		mSecondStartScreenPos = screenPos;
		mSecondScreenPos = screenPos;
		
		// Center drag on zoom point
		Vector3 center = mFirstScreenPos + mSecondScreenPos;
		center *= 0.5f;
		
		UpdateStartWorldPosAtScreenPos( center );
		mStartFirstSecondPosDist = Vector3.Distance( mFirstScreenPos, mSecondScreenPos );
		
		// Setting the start screen dist based on the current camera zoom will clamp it immediately back to the required range if necessary, and adjust the event dynamically
		mStartZoomDistance = GetCameraDistance();
	}
	
	protected void HandleSecondTouchUpdate( FTouch touch )
	{
		Vector3 screenPos = Futile.ConvertTouchToScreenPos( touch );
		mSecondScreenPos = screenPos;
		
		// Center drag on zoom point
		ProcessMove( screenPos );
		ProcessZoom();
	}
	
	protected void HandleSecondTouchEnded( FTouch touch )
	{
		// Recloc, using first touch
		UpdateStartWorldPosAtScreenPos( mFirstScreenPos );
	}
	
	protected void DecelVelocity( ref Vector3 vel, float decelConstant, float dt )
	{
		Vector3 delta = dt*decelConstant*vel;
		vel = vel - delta;
		if (delta.x > 0.0f && vel.x < 0.0f)
		{
			vel.x = 0.0f;
		}
		if (delta.x < 0.0f && vel.x > 0.0f)
		{
			vel.x = 0.0f;
		}
		if (delta.z > 0.0f && vel.z < 0.0f)
		{
			vel.z = 0.0f;
		}
		if (delta.z < 0.0f && vel.z > 0.0f)
		{
			vel.z = 0.0f;
		}
	}
	
	
	// Game wants this to be called after all other updates, but we need it to be called before all others during the early update, per below
	// Beware if we start having other failure cases, we will need to also request a move back from those places here.
	protected void HandleUpdate()
	{
		if ( FConfig.CameraConstraintsOff )
		{
			return;
		}
		
		float curTime = Time.realtimeSinceStartup;
		float dt = curTime - mLastHandleUpdateTime;
		mLastHandleUpdateTime = curTime;
		if (dt > 0.1f)
		{
			dt = 0.1f;
		}
		
		// When dragging, to kill pre-drag glide if current drag exceeds a timeout
		if (mDragging)
		{
			DecelVelocity( ref mPrevGlideVelocity, cPrevGlideDrag, dt );
			
			// Previous glide velocity influence fades over a small time period while dragging
			if (curTime - mDragStartTime > cPrevGlideDragTimeout)
			{
				mPrevGlideVelocity = Vector3.zero;
			}
		}
		// Transition camera to desired look at position before any user input interrupts the camera
		// What a pain
		if ( mFlyingData.Count > 0 )
		{
			// To allow for wait at start.
			bool bAtEnd = false;
			mFlyingCurrentTime += dt;
			if (mFlyingCurrentTime > mFlyingData[0].Duration)
			{
				bAtEnd = true;
				mFlyingCurrentTime = mFlyingData[0].Duration;
			}
			
			float percent = 1.0f;
			if ( mFlyingData[0].Duration > FUtil.Epsilon )
			{
				if (mFlyingCurrentTime <= mFlyingData[0].WaitAtStartDuration)
				{
					percent = 0.0f;
				}
				else if ( mFlyingCurrentTime > (mFlyingData[0].Duration - mFlyingData[0].WaitAtEndDuration))
				{
					percent = 1.0f;
				}
				else
				{
					percent = GoEaseQuintic.EaseOut(mFlyingCurrentTime - mFlyingData[0].WaitAtStartDuration, 0.0f, 1.0f ,
												mFlyingData[0].Duration - mFlyingData[0].WaitAtStartDuration - mFlyingData[0].WaitAtEndDuration);
				}
				
				percent = Mathf.Clamp( percent, 0.0f, 1.0f );				
			}

			Vector3 cameraPos = Vector3.Lerp( mFlyingStartPos, mFlyingEndPos, percent);
			SetCameraPos(cameraPos);
			
			if ( bAtEnd )
			{
				EndCurrentCameraMove();
			}
		}
		
		// Can't set a collection of zoom velocities the way the positions can work. Force it back to allowed range from two points
		if ( mZoomOutOfBounds && mSecondTouchID == -1 && FApp.World != null)
		{
			float restoreFactor = 0.0f;
			
			float camDistance = GetCameraDistance();
			float midPoint = 0.0f;
			if (camDistance < CameraSoftMinDistance)
			{
				midPoint = CameraSoftMinDistance - camDistance;
			}
			else if (camDistance > CameraSoftMaxDistance)
			{
				midPoint = CameraSoftMaxDistance - camDistance;
			}
			restoreFactor = Mathf.Abs(midPoint)/2.0f;
			
			// Exponential decay so the movement is slower as we approach the destination
			restoreFactor = 1.0f - Mathf.Exp( -restoreFactor*cZoomRestoreExponent );
			if (restoreFactor < cMinZoomRestoreFactor)
			{
				restoreFactor = cMinZoomRestoreFactor;	// Don't let it get too slow
			}
			
			// Convert to movement direction, including time elapsed
			midPoint *= dt*restoreFactor;
			
			float newCamDistance = camDistance + midPoint;
			SetCameraDistance(newCamDistance);
			
			mZoomOutOfBounds = false;
			if (newCamDistance < CameraSoftMinDistance - FUtil.Epsilon || newCamDistance > CameraSoftMaxDistance + FUtil.Epsilon)
			{
				mZoomOutOfBounds = true;
			}
			
			if (HaveFirstTouch)
			{
				UpdateStartWorldPosAtScreenPos(mFirstScreenPos);	// Look at first touch, forcing it into the normal range
			}
		}
		
		// If flying out of bounds (from pinch zoom or momentum), don't let bounce past our boundary, so you can't swipe up and hold to pan all the
		if (mOutOfBounds && (mDragging == false) )
		{
			Vector3 lookAtPos;
			float distToTerrain;
			GetLookAtTerrainPoint( out lookAtPos, out distToTerrain );
			
			float xRestoreFactor = 0.0f;
			float zRestoreFactor = 0.0f;
			
			Vector3 midPoint = Vector3.zero;
			
			float restoreThresholdX = mLookAtPosBoundaries.xMin; // Min X
			float restoreThresholdX2 = mLookAtPosBoundaries.xMax; // Max X
			if (lookAtPos.x < restoreThresholdX)
			{
				midPoint.x = restoreThresholdX - lookAtPos.x;
			}
			else if (lookAtPos.x > restoreThresholdX2)
			{
				midPoint.x = restoreThresholdX2 - lookAtPos.x;
			}
			
			float restoreThresholdZ = mLookAtPosBoundaries.yMin; // Min Z
			float restoreThresholdZ2 = mLookAtPosBoundaries.yMax; // Max Z
			if (lookAtPos.z < restoreThresholdZ)
			{
				midPoint.z = restoreThresholdZ - lookAtPos.z;
			}
			else if (lookAtPos.z > restoreThresholdZ2)
			{
				midPoint.z = restoreThresholdZ2 - lookAtPos.z;
			}
			
			xRestoreFactor = Mathf.Abs(midPoint.x);
			zRestoreFactor = Mathf.Abs(midPoint.z);
			
			// Exponential decay so the movement is slower as we approach the destination
			xRestoreFactor = 1.0f - Mathf.Exp( -xRestoreFactor*cRestoreExponent );
			zRestoreFactor = 1.0f - Mathf.Exp( -zRestoreFactor*cRestoreExponent );
			if (xRestoreFactor < cMinRestoreFactor)
			{
				xRestoreFactor = cMinRestoreFactor;	// Don't let it get too slow
			}
			if (zRestoreFactor < cMinRestoreFactor)
			{
				zRestoreFactor = cMinRestoreFactor;	// Don't let it get too slow
			}
			
			// Convert to movement direction, including time elapsed
			midPoint.x *= dt*xRestoreFactor;
			midPoint.z *= dt*zRestoreFactor;
			
			if (mGliding)
			{
				Vector3 newVelocityDir = 1.0f/dt*midPoint;
				
				// We're out of bounds while gliding - need to dampen both axes somewhat
				if (mVelocity.x < 0.0f && newVelocityDir.x > 0.0f)
				{
					mVelocity.x += newVelocityDir.x;
					if (mVelocity.x > 0.0f)
					{
						mVelocity.x = 0.0f;
					}
				}
				else if (mVelocity.x > 0.0f && newVelocityDir.x < 0.0f)
				{
					mVelocity.x += newVelocityDir.x;
					if (mVelocity.x < 0.0f)
					{
						mVelocity.x = 0.0f;
					}
				}
				else if (mVelocity.z < 0.0f && newVelocityDir.z > 0.0f)
				{
					mVelocity.z += newVelocityDir.z;
					if (mVelocity.z > 0.0f)
					{
						mVelocity.z = 0.0f;
					}
				}
				else if (mVelocity.z > 0.0f && newVelocityDir.z < 0.0f)
				{
					mVelocity.z += newVelocityDir.z;
					if (mVelocity.z < 0.0f)
					{
						mVelocity.z = 0.0f;
					}
				}
			}
			
			SetCameraPosFromLookAtPos( lookAtPos + midPoint, distToTerrain );
			if (midPoint.magnitude < FUtil.Epsilon)
			{
				mOutOfBounds = false;
			}
		}
		
		if (mGliding && (mDragging == false) )	// If we're dragging we don't want momentum to follow us
		{	
			Vector3 lookAtPos;
			float distToTerrain;
			if (GetLookAtTerrainPoint(out lookAtPos, out distToTerrain))
			{
				lookAtPos += dt*mVelocity;
				DecelVelocity( ref mVelocity, cGlideDrag, dt );
				
				// Keep above or below momentum cap
				mVelocity.x = Mathf.Clamp( mVelocity.x, -cMaxGlideSpeed, cMaxGlideSpeed );
				mVelocity.y = 0;
				mVelocity.z = Mathf.Clamp( mVelocity.z, -cMaxGlideSpeed, cMaxGlideSpeed );
				
				SetCameraPosFromLookAtPos( lookAtPos, distToTerrain );
			}
			else // No velocity if we can't intersect the terrain
			{
				mVelocity = Vector3.zero;
			}
			
			if (mVelocity.magnitude < cGlideCutoffSpeed / 300f)
			{
				mGliding = false;
			}
		}
	}
	
	protected void ProcessMove( Vector3 screenPoint )
	{
		
		// Always going to use first screen pos, to do the two point constraints
		screenPoint = mFirstScreenPos;
		if ( HaveSecondTouch )
		{
			// Find midpoint of two touches
			screenPoint = mFirstScreenPos + mSecondScreenPos;
			screenPoint *= 0.5f;
		}

		// var start screen pos here is for battlegroud, for communication with server (26290).
		if(FApp.World != null)
		{
			Vector3 worldPoint = Vector3.zero;
			bool hit = FApp.World.RaycastScreenPosToTerrain(screenPoint, out worldPoint);
			if(!hit)
			{	
				//If we failed the raycast calc plane intersection
				FApp.World.ConvertScreenPosToTerrainPos(screenPoint, out worldPoint);	
			}
			
			if(mDraggingSquad != null)
			{	
				Vector3 moveToPoint = Vector3.zero;
				bool canPlaceOnPoint = FApp.World.GetTileFromWorldPoint(LastTouchTerrainPos).IsPassableFor(mDraggingSquad, mDraggingSquad, null, false, FApp.World.BattlegroundAvoidSquads);
				if(canPlaceOnPoint)
				{
					moveToPoint = LastTouchTerrainPos;
					mDraggingSquad.AdditiveTintColor = Color.black;
				}
				else
				{
					mDraggingSquad.AdditiveTintColor = Color.red;
					moveToPoint = LastTouchTerrainPos;	
				}
				
				mDraggingSquad.SetPositionAndForceUnits( moveToPoint );
				
				if(canPlaceOnPoint)
				{
					FBattlegroundPlacement bgPlacement = FApp.World.GetBattleGroundPlacementForSquad(mDraggingSquad);
					if(bgPlacement != null)
					{
						FTerrainTile tileAtPoint = FApp.World.GetTileFromWorldPoint(moveToPoint);
						bgPlacement.SetPosition(tileAtPoint.Position.x, tileAtPoint.Position.z);
					}
				}				
			}
		}
		
		// Intersect a plane through mStartWorldPos w/ normal to look direction, so that we can zoom in/out w/o changing the center point
		Ray startPointRay = mCamera.ScreenPointToRay( screenPoint );
		float normalDotRay = Vector3.Dot( startPointRay.direction.normalized, new Vector3( 0.0f, -1.0f, 0.0f ) );		// This shouldn't happen, but if it does we don't want a div by 0
		if (normalDotRay < FUtil.Epsilon)
		{
			return;
		}
		Vector3 endPt = startPointRay.GetPoint( startPointRay.origin.y/normalDotRay );
		
		float offsetHeight = 0.0f;
		if (mStartWorldPos.y > 0.0f)
		{
			offsetHeight = mStartWorldPos.y/normalDotRay;
		}
		Ray startWorldPosRay = new Ray( mStartWorldPos, new Vector3( -1.0f*startPointRay.direction.x, -1.0f*startPointRay.direction.y, -1.0f*startPointRay.direction.z ) );	// Invert the direction
		float distToIntersected = Vector3.Distance( endPt, mCamera.transform.position );
		distToIntersected -= offsetHeight;
		Vector3 start = startWorldPosRay.GetPoint( distToIntersected );
		
		Vector3 currentLookAtPos;
		float distanceCameraToTerrain;
		if ( false == GetLookAtTerrainPoint( out currentLookAtPos, out distanceCameraToTerrain ) )
		{
			return;
		}
		
		Ray lookRay = new Ray( start, mCamera.transform.forward );
		Vector3 intersectPoint = lookRay.GetPoint( distanceCameraToTerrain );
		
		if ( FConfig.CameraConstraintsOff == false )
		{
			// Zoom expands movement area along the x and z axis
			// Constrain within constraints rect
			intersectPoint.x += (mLookAtPosBoundaries.xMin - Mathf.Min(intersectPoint.x, mLookAtPosBoundaries.xMin))*0.5f;
			intersectPoint.x += (mLookAtPosBoundaries.xMax - Mathf.Max(intersectPoint.x, mLookAtPosBoundaries.xMax))*0.5f;
			intersectPoint.z += (mLookAtPosBoundaries.yMin - Mathf.Min(intersectPoint.z, mLookAtPosBoundaries.yMin))*0.5f;
			intersectPoint.z += (mLookAtPosBoundaries.yMax - Mathf.Max(intersectPoint.z, mLookAtPosBoundaries.yMax))*0.5f;
			
			// CLAMP
			intersectPoint.x = Mathf.Clamp( intersectPoint.x, mHardLookAtPosBoundaries.xMin, mHardLookAtPosBoundaries.xMax );
			intersectPoint.z = Mathf.Clamp( intersectPoint.z, mHardLookAtPosBoundaries.yMin, mHardLookAtPosBoundaries.yMax );
		}
		
		// Set camera position
		if (FApp.World == null || (FApp.World != null && FApp.World.TouchInterface.DraggingSquad == null))
		{
			// move camera
			SetCameraPosFromLookAtPos(intersectPoint, distanceCameraToTerrain);	// Reset position
			
		}
	}
	
	// Same as ProcessMove except we are changing tile/camera distance ratio by pinching, not moving the camera
	protected void ProcessZoom()
	{
		if ( false == IsCameraMovementAllowed() )
		{
			return;
		}
		
		// Zoom is computed based on the distance ratio to res
		float newDist = Vector3.Distance( mFirstScreenPos, mSecondScreenPos ); // Use these to get relative w/o checking rows
		
		float camDistance = mStartZoomDistance/Mathf.Max( newDist, 1.0f )*mStartFirstSecondPosDist;
		
		if ( FConfig.CameraConstraintsOff == false )
		{
			float camZonePercent = 0.0f;
			float restoreDist = camDistance;
			float restoreRange = 0.0f;
			if (camDistance < CameraSoftMinDistance)	// Min is closest to ground/closest zoom
			{
				camZonePercent = (CameraSoftMinDistance - camDistance)/(CameraSoftMinDistance - CameraHardMinDistance);
				restoreDist = CameraSoftMinDistance;
				restoreRange = CameraHardMinDistance - CameraSoftMinDistance;
			}
			else if (camDistance > CameraSoftMaxDistance)
			{
				camZonePercent = (camDistance - CameraSoftMaxDistance)/(CameraHardMaxDistance - CameraSoftMaxDistance);
				restoreDist = CameraSoftMaxDistance;
				restoreRange = CameraHardMaxDistance - CameraSoftMaxDistance;
			}
			camDistance = restoreDist + (1.0f - Mathf.Exp( -camZonePercent ))*restoreRange;
		}

		SetCameraDistance( camDistance );
		
		mZoomOutOfBounds = false;
		if(camDistance < CameraSoftMinDistance - FUtil.Epsilon ||
			camDistance > CameraSoftMaxDistance + FUtil.Epsilon)
		{
			mZoomOutOfBounds = true;
		}
	}
	
	//
	// Ray caster to terrain
	//
	
	
	// This call was being used extensively, forcing a dual raycast in the old code. Only use the shortened version or just pass in distanceCameraToTerrain if possible
	protected bool GetLookAtTerrainPoint( out Vector3 terrainPoint )
	{
		float distanceCameraToTerrain;
		return GetLookAtTerrainPoint( out terrainPoint, out distanceCameraToTerrain );
	}
	
	
	public void SetCameraPosFromLookAtPos( Vector3 lookAtPos, float distanceCameraToTerrain)
	{
		Vector3 camForward = mCamera.transform.forward;
		camForward.Normalize();
		camForward.Scale(new Vector3( -1, -1, -1 ));
		// Need to calculate where the camera needs to be to stare at the point
		Ray posRay = new Ray( lookAtPos, camForward );
		SetCameraPos( posRay.GetPoint(distanceCameraToTerrain) );
		
		mOutOfBounds = false;
		
		// Set the out of bounds check to true regardless of whether dragging or gliding. If you're at the edge and you press a button nothing changes
		if ( lookAtPos.x < mLookAtPosBoundaries.xMin || lookAtPos.x > mLookAtPosBoundaries.xMax )
		{
			mOutOfBounds = true;
		}
		if ( lookAtPos.z < mLookAtPosBoundaries.yMin || lookAtPos.z > mLookAtPosBoundaries.yMax )
		{
			mOutOfBounds = true;
		}
	}
	
	protected void RemoveOldVelocityEntries()
	{
		float curTime = Time.realtimeSinceStartup;
		
		for (int i = mVelocityEntries.Count - 1; i >= 0; --i)
		{
			if (curTime - mVelocityEntries[i].Time > cGlideSetWindow)
			{
				mVelocityEntries.RemoveAt(i);
			}
		}
	}
	
	protected virtual void CalculateLookAtPosBoundaries()
	{
	}
	
	public void ClearMovementFlags()
	{
		mDragging = false;
		mDraggingSquad = null;
		mGliding = false;
		mOutOfBounds = false;
		mZoomOutOfBounds = false;
		ClearFlyingData();
	}
	
	//http://developer.android.com/guide/practices/compatibility.html
	public static float ConvertPixelsToCurrentPPI( float pixelSize )
	{	
		float screenDpi = Screen.dpi;
		if (screenDpi < FUtil.Epsilon)
		{
			return pixelSize;
		}
		return pixelSize/160.0f*screenDpi;
	}
	
	public bool IsCameraMovementAllowed()
	{
		return mAllowCameraMovement;
	}
	
	public void LockCameraMovement()
	{
		mMoveLockCount++;
		mAllowCameraMovement = false;
	}
	
	public void UnlockCameraMovement()
	{
		mMoveLockCount--;
		if (mMoveLockCount < 0)
		{
			mMoveLockCount = 0;
		}
		
		if (mMoveLockCount == 0)
		{
			mAllowCameraMovement = true;
		}
	}
	
	
	
	
	#region ChildMethods
	
	public Vector3 LastTouchTerrainPos
	{
		get;
		protected set;
	}
	
	public Vector3 LastTouchScreenPos
	{
		get;
		protected set;
	}

	protected bool TouchStarted
	{
		get { return mFirstTouchID != -1 || mSecondTouchID != -1; }
	}
	
	protected bool HaveFirstTouch
	{
		get { return mFirstTouchID != -1; }
	}
	
	protected bool HaveSecondTouch
	{
		get { return mSecondTouchID != -1; }
	}

	// We need to wait for child node to finish the tap ended. We could send in 
	// Match touch to this function, but it will complicate mTwoPointStarted. Instead we will just
	// get around it by save TouchStartChildNode.
	public FNode TouchStartChildNode
	{
		get
		{
			if (mTouchStartChildNode!=null)
			{
				return mTouchStartChildNode.SingleTouchableNode;
			}
			else
			{
				return null;
			}
		}
	}
	
	protected virtual void TapHandler( Vector3 screenPos )
	{
		// Empty method, override to use it
	}
	
	protected virtual void ShowLetterBoxHandler()
	{
		
	}
	
	#endregion
	
	#region Abstract
	
	public virtual void SetCameraPos( Vector3 pos )
	{
		mCamera.transform.position = pos;
	}
	
	public virtual Vector3 GetCameraFacing()
	{
		return mCamera.transform.forward;
	}
	
	public virtual float GetCameraDistance()
	{
		float angleDeg = mCamera.transform.rotation.eulerAngles.x;
		float ctrSin = Mathf.Sin( angleDeg * Mathf.Deg2Rad );
		if (ctrSin < FUtil.Epsilon)
		{
			return 0.0f;
		}
		return mCamera.transform.position.y/ctrSin; // Y is always up
	}
	
	public virtual void SetCameraDistance( float distance )
	{
		float clampedDistance = Mathf.Clamp( distance, CameraHardMinDistance, CameraHardMaxDistance );
		float camDistance = GetCameraDistance();
		
		// Scale distance move by the distance required to travel for a unit of change in the z axis, which is a function of angle.
		// Could calculate it as follows:
		//				Y
		// starts as _____,  then apply an angle, whose sine need to divide by, which is
		// total = sqrt(y^2 + (y/sin(camFacingAngle))^2)
		// dist = total - y
		// or
		// dist = sqrt(y^2 + (y/sin(camFacingAngle))^2) - y
		// but simplicity allow us to do
		float delta = camDistance - clampedDistance;
		Vector3 newPos = delta*mCamera.transform.forward + mCamera.transform.position;
		
		SetCameraPos( newPos );
	}
	
	protected virtual bool RaycastScreenPosToSurface( Vector3 screenPoint, out Vector3 collisionPoint )
	{		
		Ray ray = mCamera.ScreenPointToRay( screenPoint );
		float enter;
		bool didHit = mIntersectionPlane.Raycast( ray, out enter);
		if (didHit == false)
		{
			collisionPoint = ray.origin;
			return false;
		}
		
		collisionPoint = ray.GetPoint(enter);
		return true;
	}
	
	#endregion	
	
	#region PinchZoomConversions
	
	public float GetZoomScale() // Returns on a scale of 0 to 1
	{	
		if (FConfig.CameraConstraintsOff)
		{
			return (GetCameraDistance() - CameraHardMinDistance) / (CameraHardMaxDistanceNoConstraints - CameraHardMinDistance);
		}
		
		return (GetCameraDistance() - CameraHardMinDistance) / (CameraHardMaxDistance - CameraHardMinDistance);
	}
	
	public void SetZoomScale(float scale)
	{
		scale = Mathf.Clamp(scale, 0f, 1f);
		
		float camDistance;
		if (FConfig.CameraConstraintsOff)
		{
			camDistance = Mathf.Lerp(CameraHardMinDistance, CameraHardMaxDistanceNoConstraints, scale);
		}
		else
		{
			camDistance = Mathf.Lerp(CameraHardMinDistance, CameraHardMaxDistance, scale);	
		}
		
		
		SetCameraDistance(camDistance);
	}
	
	#endregion

	public void SetLookAtPosBoundaries(Rect r)
	{
		mLookAtPosBoundaries = r;
	}
	
	public void SetHardLookAtPosBoundaries(Rect r)
	{
		mHardLookAtPosBoundaries = r;
	}
}
