using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using UnityEngine;

public class FNode : System.IDisposable, IDelayedDispose
{
	// IDelayedDispose
	public virtual void DelayedDispose()
	{
		RemoveFromContainer();
	
		if (mStage != null)
		{
			mStage.RemoveChild(this);
			mStage = null;
		}
		
		Go.killAllAbstractTweensWithTarget(this);
	}
	
	public enum LayoutStyles
	{
		None,
		Landscape,
		Portrait,
		
		AbsoluteCenter = None,
		ALIGN_CENTER = None,
		AspectFill = None,
		BestFit = None,
		BottomCenter = None,
		Center = None,
		ConstrainedPositionOnly = None,
		CubicInOut = None,
		Delayed = None,
		Dialog = None,
		Everything = None,
		FillScreen = None,
		FullScreen = None,
		IgnoreAll = None,
		Manual = None,
		MonkeyUp = None,
		NoResize = None,
		OnScreenCenter = None,
		OparationBottom = None,
		PerspectiveReference = None,
		RESOLUTION_EXACT = None,
		SimpleConstraints = None,
		TopLeft = None,
		Unlocked = None,
		WholeScreen = None,
		WithinParent = None,
		WithinParentBounds = None,
		PORTRAIT = Portrait,
		PositionMenuBottomRight = Portrait,
		
		Horizontal,
		Vertical
	};
	
	public enum ScaleControls
	{
		None,
		
		SIZE = ScaleRelativeXY,
		Full = ScaleRelativeXY,
		AbsoluteScaled = ScaleRelativeXY,
		All = ScaleRelativeXY,
		ALL = ScaleRelativeXY,
		WidthAndHeight = ScaleRelativeXY,
		BOTH = ScaleRelativeXY,
		Both = ScaleRelativeXY,
		ScaleBoth = ScaleRelativeXY,
		BOTH_SIDES = ScaleRelativeXY,
		XY = ScaleRelativeXY,
		Scale = ScaleRelativeXY,
		Resize = ScaleRelativeXY,
		Fit = ScaleRelativeXY,
		FIT = ScaleRelativeXY,
		DownOnly = ScaleRelativeXY,
		PercentageEither = ScaleRelativeXY,
		Relative = ScaleRelativeXY,
		MaintainBoundedAR = ScaleRelativeXY,
		AverageBoundsAndFullPos = ScaleRelativeXY,
		ParentIfBigger = ScaleRelativeXY,
		USE_MINIMUM = ScaleRelativeXY,
		ContentOnlyBestFit = ScaleRelativeXY,
		InvertScale = ScaleRelativeXY,
		AlwaysScale = ScaleRelativeXY,
		Width = ScaleRelativeX,
		WIDTH = ScaleRelativeX,
		NONE = None,
		Absolute = None,
		ACTUAL = None,
		FIXED = None,
		Pixels = None,
		ConstantNative = None,
		Manual = None,
		Independent = None,
		Self = None,
		Internal = None,
		Desired = None,
		Center = None,
		POSITION = None,
		RELATIVE_DEPTH = None,
		SWITCHING_TO_WORLD_BASIS = None,
		
		ScaleRelativeX,
		ScaleRelativeY,
		ScaleRelativeXY
	};
	
	public enum Sides
	{
		Left,
		Right,
		Top,
		Bottom,
		CenterX,
		CenterY,
		
		LEFT = Left,
		RIGHT = Right,
		TOP = Top,
		BOTTOM = Bottom,
		Center = CenterX,
		CENTER = CenterX,
		CENTER_X = CenterX,
		CENTERX = CenterX,
		HORIZONTAL_CENTER = CenterX,
		Middle = CenterY,
		MIDDLE = CenterY,
		CENTER_Y = CenterY,
		CENTERY = CenterY,
		VERTICAL_CENTER = CenterY,
		VCENTER = CenterY,
		Inner = CenterY,
		
		None
	};
	
	protected Vector2 mPosition;
	protected float mScaleX;
	protected float mScaleY;
	protected float mRotation;
	protected float mSkewX;
	protected float mSkewY;
	protected float mRotationSin;
	protected float mRotationCos;
	protected float mSkewXTan;
	protected float mSkewYTan;
	protected float mSortZ;
	
	protected FNode mContainer;
	
	protected bool mMatrixIsDirty;
	protected FMatrix mMatrix;
	protected FMatrix mConcatenatedMatrix;
	protected FMatrix mInverseConcatenatedMatrix;
	protected FMatrix mScreenConcatenatedMatrix;
	protected FMatrix mScreenInverseConcatenatedMatrix;
	protected bool mNeedSpecialMatrices;
	
	protected float mAlpha;
	protected float mConcatenatedAlpha;
	protected bool mAlphaIsDirty;
	protected Color mColor;
	protected Color mConcatenatedColor;
	
	protected bool mOnStage;
	protected int mDepth;
	protected FStage mStage;
	
	protected List<FConstraint> mConstraints;
	protected Rect mExtents;
	protected bool mHasExtents;
	
	protected int mOldChildNodesHash;
	protected bool mShouldSortByZ;
	protected bool mUseChildExtents;
	
	public object mData;
	
	protected List<FNodeAction> mDeferredRemoveActions;
	protected int mDeferringActionsRefCount;
	
	protected bool mVisible = true;
	protected float mVisibleAlpha = 1f;
	protected List<FNode> mChildNodes = new List<FNode>();
	public Color mAdditiveTintColor = new Color(0f, 0f, 0f, 0f);
	protected List<FNodeAction> mActions = new List<FNodeAction>();
	protected bool mSnapPosition = true;
	
	public FNode ()
	{
		InitializeDefaults();	
	}
	
	public FNode (string name)
	{		
		Name = name;
		
		InitializeDefaults();	
	}
	
	// Width/Height are virtual so they can be overriden by FContainer & other classes
	virtual public float Width
	{
		get {return 0f;}
		set {}
	}
	
	virtual public float Height
	{
		get {return 0f;}
		set {}
	}
	
	public bool UseChildExtents
	{
		get {return mUseChildExtents;}
		set {mUseChildExtents = value;}
	}
	
	public string Name
	{
		get; set; 
	}
	
	public bool Visible {
		get { return mVisible; }
		set { 
			if (mVisible != value) {
				mVisible = value;
				mVisibleAlpha = mVisible ? 1.0f : 0.0f;
				mAlphaIsDirty = true;
			}
		}
	}
	
	public Vector2 Position {
		get { return mPosition; }
		set { mPosition = value; mMatrixIsDirty = true; }
	}
	
	public float x {
		get { return mPosition.x; }
		set { mPosition.x = value; mMatrixIsDirty = true; }
	}
	
	public float y {
		get { return mPosition.y; }
		set { mPosition.y = value; mMatrixIsDirty = true; }
	}
	
	virtual public float sortZ {
		get { return mSortZ; }
		set { mSortZ = value; }
	}

	public float ScaleX {
		get { return mScaleX; }
		set { mScaleX = value; mMatrixIsDirty = true; }
	}
	
	public float ScaleY {
		get { return mScaleY; }
		set { mScaleY = value; mMatrixIsDirty = true; }
	}
	
	public float Scale {
		get { return ScaleX; }
		set { mScaleX = value; ScaleY = value; mMatrixIsDirty = true; }
	}
	
	public float Rotation {
		get { return mRotation; }
		set {
			mRotation = value;
			if (mRotation > 360f) {
				mRotation -= 360f;
			}
			if (mRotation < -360f) {
				mRotation += 360f;
			}
			mRotationSin = (float)Math.Sin(-mRotation * Mathf.Deg2Rad);
			mRotationCos = (float)Math.Cos(-mRotation * Mathf.Deg2Rad);
			mMatrixIsDirty = true;
		}
	}
	
	public float SkewX {
		get { return mSkewX; }
		set { 
			mSkewX = value;
			mSkewXTan = (float)Math.Tan(mSkewX * Mathf.Deg2Rad);
			mMatrixIsDirty = true;
		}
	}
	
	public float SkewY {
		get { return mSkewY; }
		set {
			mSkewY = value;
			mSkewYTan = (float)Math.Tan(mSkewY * Mathf.Deg2Rad);
			mMatrixIsDirty = true;
		}
	}
	
	public bool MatrixIsDirty {
		get { return mMatrixIsDirty; }
	}
	
	public FNode Container {
		get { return mContainer; }
	}
	
	public int Depth {
		get { return mDepth; }
	}
	
	public bool OnStage {
		get { return mOnStage; }
	}
	
	virtual public int TouchPriority {
		get { return mDepth; }
		set {
		}
	}
		
	virtual public FMatrix Matrix{
		get { return mMatrix; }
	}
	
	virtual public FMatrix ConcatenatedMatrix {
		get { return mConcatenatedMatrix; }
	}
	
	virtual public FMatrix InverseConcatenatedMatrix {
		get {
			if(!mNeedSpecialMatrices) CreateSpecialMatrices();
			return mInverseConcatenatedMatrix;
		}
	}
	
	virtual public FMatrix ScreenConcatenatedMatrix {
		get {
			if(!mNeedSpecialMatrices) CreateSpecialMatrices();
			return mScreenConcatenatedMatrix;
		}
	}
	
	virtual public FMatrix ScreenInverseConcatenatedMatrix {
		get {
			if(!mNeedSpecialMatrices) CreateSpecialMatrices();
			return mScreenInverseConcatenatedMatrix;
		}
	}
	
	public float Alpha {
		get { return mAlpha; }
		set { float newAlpha = Math.Max(0.0f, Math.Min(1.0f, value)); if(mAlpha != newAlpha){ mAlpha = newAlpha; mAlphaIsDirty = true; } }
	}
	
	public float ConcatenatedAlpha
	{
		get { return mConcatenatedAlpha; }
	}
	
	virtual public Color Color {
		get { return mColor; } 
		set { if(mColor != value){ mColor = value; mAlphaIsDirty = true; } }
	}
	
	public Color ConcatenatedColor {
		get { return mConcatenatedColor; }
	}
	
	public FStage Stage {
		get { return mStage; }
		set { mStage = value; }
	}
	
	public Rect Extents
	{
		get {return mExtents;}
	}
	
	public bool HasExtents
	{
		get {return mHasExtents;}
	}
	
	public bool ShouldSortByZ {
		get { return mShouldSortByZ; }
		set {
			if(mShouldSortByZ != value) {
				mShouldSortByZ = value;
				if(mShouldSortByZ) {
					if(mOnStage) {
						Futile.Instance.SignalUpdate -= HandleUpdate;
						Futile.Instance.SignalUpdate += HandleUpdate;
					}
				}
				else if(mOnStage) {
					Futile.Instance.SignalUpdate -= HandleUpdate;
				}
			}
		}
	}
	
	virtual public Color AdditiveTintColor
	{
		get {return mAdditiveTintColor;}
		set { if(mAdditiveTintColor != value) {
				mAdditiveTintColor = value;
				mAlphaIsDirty = true;
			}
		}
	}
	
	virtual public Color ConcatenatedAdditiveTintColor
	{
		get {
			if (mContainer == null) {
				return AdditiveTintColor;	
			} else {
				return AdditiveTintColor + mContainer.ConcatenatedAdditiveTintColor;
			}
		}
	}
	
	public List<FNodeAction> Actions
	{
		get {return mActions;}
	}
	
	public bool ClipToExtents
	{
		get;
		set;
	}
	
	public bool SnapPosition {
		get{ return mSnapPosition; }
		set {
			bool oldValue = mSnapPosition;
			mSnapPosition = value;
			if(!mSnapPosition) {
				if(oldValue) {
					//we need to dirty the matrix if the old value was on!
					mMatrixIsDirty = true;
				}
				for(int i = 0; i<mChildNodes.Count; i++) {
					mChildNodes[i].SnapPosition = false;
				}
			}
		}
	}
	
	protected void InitializeDefaults()
	{
		mDepth = 0;
		
		x = 0;
		y = 0;
		
		ScaleX = 1;
		ScaleY = 1;
		
		Rotation = 0;
		
		SkewX = 0;
		SkewY = 0;
		
		mSortZ = 0.0f;
		
		mAlpha = 1.0f;
		mConcatenatedAlpha = 1.0f;
		
		mAlphaIsDirty = false;
		
		mColor = Color.white;
		mConcatenatedColor = Color.white;
		mAdditiveTintColor = FUtil.TransparentBlack;
		
		mMatrix = new FMatrix();
		mConcatenatedMatrix = new FMatrix();
		mMatrixIsDirty = false;
		
		mConstraints = new List<FConstraint>();
		mHasExtents = false;
	}
	
	//used only when we need them, because they are expensive and use additional memory for each instance
	protected void CreateSpecialMatrices()
	{
		mNeedSpecialMatrices = true;
		
		mInverseConcatenatedMatrix = new FMatrix();
		mScreenConcatenatedMatrix = new FMatrix();
		mScreenInverseConcatenatedMatrix = new FMatrix();
		
		mInverseConcatenatedMatrix.InvertAndCopyValues(mConcatenatedMatrix);
		
		if(mStage == null)
		{
			mScreenConcatenatedMatrix.CopyValues(mConcatenatedMatrix);
		}
		else
		{
			mScreenConcatenatedMatrix.ConcatAndCopyValues(mConcatenatedMatrix,mStage.ScreenConcatenatedMatrix);
		}
		
		mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mScreenConcatenatedMatrix);
	}
	
	public Vector2 ScreenToLocal (Vector2 screenVector)
	{
		//this is like global to local, but localizes to the scale window
		
		// Make it so the touch passed in is in GAME PIXELS. We are assuming the origin of the touch is lower left.
		float invScale = 1/Futile.DisplayScale;
	    float offsetX = -Futile.Screen.OriginX * Futile.Screen.PixelWidth;
		float offsetY = -Futile.Screen.OriginY * Futile.Screen.PixelHeight;
		screenVector = new Vector2((screenVector.x+offsetX) * invScale, (screenVector.y+offsetY) * invScale);
		
		return ScreenInverseConcatenatedMatrix.GetNewTransformedVector(screenVector);
	}
	
	public Vector2 LocalToStage(Vector2 localVector)
	{
		return mConcatenatedMatrix.GetNewTransformedVector(localVector);
	}
	
	public Vector2 StageToLocal(Vector2 globalVector)
	{
		return InverseConcatenatedMatrix.GetNewTransformedVector(globalVector);
	}
	
	public Vector2 LocalToGlobal(Vector2 localVector)
	{
		return ScreenConcatenatedMatrix.GetNewTransformedVector(localVector);
	}
	
	public Vector2 GlobalToLocal(Vector2 globalVector)
	{
		return ScreenInverseConcatenatedMatrix.GetNewTransformedVector(globalVector);
	}
	
	public Vector2 LocalToLocal(FNode otherNode, Vector2 otherVector)
	{
		return GlobalToLocal(otherNode.LocalToGlobal(otherVector));
	}
	
	public void UpdateMatrix ()
	{
		if (!mMatrixIsDirty) {
			return;
		}
		
		mMatrixIsDirty = false;
		mMatrix.SetScaleSkewRotateT(mPosition.x, mPosition.y, mScaleX, mScaleY, mSkewXTan, mSkewYTan, mRotationSin, mRotationCos);
		
		if (mContainer != null) {
			mConcatenatedMatrix.ConcatAndCopyValues(mMatrix, mContainer.ConcatenatedMatrix);
		} else {
			mConcatenatedMatrix.CopyValues(mMatrix);
		}
		
		//snap the position to the closest pixel, but only if it is an ancestor of an option that isn't normally snapping to pixels
		if(SnapPosition)
		{
			mConcatenatedMatrix.tx = Mathf.Floor(mConcatenatedMatrix.tx);
			mConcatenatedMatrix.ty = Mathf.Floor(mConcatenatedMatrix.ty);
		}
		
		if (mNeedSpecialMatrices) {
			mInverseConcatenatedMatrix.InvertAndCopyValues(mConcatenatedMatrix);		
			mScreenConcatenatedMatrix.ConcatAndCopyValues(mConcatenatedMatrix,mStage.ScreenConcatenatedMatrix);
			mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mScreenConcatenatedMatrix);
		}
		
		UpdateLocalMatrix();
	}
	
	virtual protected void UpdateDepthMatrixAlpha(bool shouldForceDirty, bool shouldUpdateDepth)
	{		
		if(shouldUpdateDepth)
		{
			mDepth = mStage.NextNodeDepth++;
		}
		
		// Update matrix dirtiness, but only if it needs to
		if (mMatrixIsDirty || shouldForceDirty) {
			mMatrixIsDirty = false;
			mMatrix.SetScaleSkewRotateT(mPosition.x, mPosition.y, mScaleX, mScaleY, mSkewXTan, mSkewYTan, mRotationSin, mRotationCos);
			if (mContainer != null) {
				mConcatenatedMatrix.ConcatAndCopyValues(mMatrix, mContainer.ConcatenatedMatrix);
			} else {
				mConcatenatedMatrix.CopyValues(mMatrix);
			}
			
			//snap the position to the closest pixel, but only if it is an ancestor of an option that isn't normally snapping to pixels
			if(SnapPosition)
			{
				mConcatenatedMatrix.tx = Mathf.Floor(mConcatenatedMatrix.tx);
				mConcatenatedMatrix.ty = Mathf.Floor(mConcatenatedMatrix.ty);
			}
			
			UpdateLocalMatrix();
		}
		
		if (mNeedSpecialMatrices) {
			mInverseConcatenatedMatrix.InvertAndCopyValues(mConcatenatedMatrix);		
			mScreenConcatenatedMatrix.ConcatAndCopyValues(mConcatenatedMatrix,mStage.ScreenConcatenatedMatrix);
			mScreenInverseConcatenatedMatrix.InvertAndCopyValues(mScreenConcatenatedMatrix);
		}
		
		// Update alpha, but only if it needs to
		if (mAlphaIsDirty || shouldForceDirty) {
			mAlphaIsDirty = false;
			
			if (mContainer != null) {
				mConcatenatedAlpha = mContainer.ConcatenatedAlpha * mAlpha * mVisibleAlpha;
				mConcatenatedColor = mContainer.ConcatenatedColor * mColor;
			} else {
				mConcatenatedAlpha = mAlpha * mVisibleAlpha;
				mConcatenatedColor = mColor;
			}
		}
	}
	
	virtual protected void RecursiveUpdateDepthMatrixAlphaAndForceDirty(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		UpdateDepthMatrixAlpha(shouldForceDirty, shouldUpdateDepth);
		
		//make sure future changes up the chain will force a dirty in the children
		mMatrixIsDirty = true;
		mAlphaIsDirty = true;
		
		int numberOfChildren = mChildNodes.Count;
		
		for (int i = 0; i < numberOfChildren; i++) {
			mChildNodes[i].RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty,shouldUpdateDepth);
		}
	}
	
	virtual protected void UpdateLocalMatrix()
	{
		//Do nothing
	}
	
	virtual public bool CanCull()
	{
		for(int i = 0; i < mChildNodes.Count; i++)
		{
			if (!mChildNodes[i].CanCull())
			{
				return false;	
			}
		}
		
		return true;	
	}
	
	virtual public void Redraw (bool shouldForceDirty, bool shouldUpdateDepth)
	{
		//defined here, it's a single global rect, it's returned as a bool of out it's value
		Rect topClippingRect;
		bool hasClippingRect = Futile.GetTopClippingRect(out topClippingRect);
		
		bool wasMatrixDirty = mMatrixIsDirty;
		bool wasAlphaDirty = mAlphaIsDirty;
		
		RedrawPrep(shouldForceDirty, shouldUpdateDepth, wasMatrixDirty, wasAlphaDirty);
		
		//performance optimization - if the todraw rect and the clipping rect don't overlap, cull them and let the child nodes know they are no longer in view
		Vector2 localizedStart = new Vector2();
		Vector2 localizedEnd = new Vector2();
		if(ClipToExtents || hasClippingRect)
		{
			CalculateExtentsInScreenSpace(out localizedStart, out localizedEnd);
		}
		
		//check if the parent is clipping
		if(hasClippingRect && HasExtents)
		{
			//these values are in landscape resolution pixels
			//check if the rect is empty
			if((topClippingRect.width < FUtil.Epsilon) || (topClippingRect.height < FUtil.Epsilon))
			{
				//early out - part of the performance optimization
				
				//but we have to make sure all of our children aren't clipped - it is possible that they have a rotation, etc
				if(CanCull())
				{
					RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty,shouldUpdateDepth);
					return;
				}
			}
			
			//if not, see if the rect overlaps, we check the range, this works if they are rotated or un-rotated
			if(topClippingRect.xMax < localizedStart.x || topClippingRect.xMin > localizedEnd.x ||
				topClippingRect.yMax < localizedStart.y || topClippingRect.yMin > localizedEnd.y)
			{
				//early out - part of the performance optimization
				//but we have to make sure all of our children aren't clipped - it is possible that they have a rotation, etc
				if(CanCull())
				{
					RecursiveUpdateDepthMatrixAlphaAndForceDirty(shouldForceDirty,shouldUpdateDepth);
					return;
				}
			}
			
		}
		
		if(ClipToExtents)
		{
			Futile.StartRedraw(localizedStart.x, localizedStart.y, localizedEnd.x, localizedEnd.y);
		}
		else
		{
			Futile.StartRedraw();
		}
		
		//update the depth matrix alpha - needs to happen after the early out check
		UpdateDepthMatrixAlpha(shouldForceDirty, shouldUpdateDepth);
		RedrawInternal(shouldForceDirty, shouldUpdateDepth, wasMatrixDirty, wasAlphaDirty);
		
		//descend
		for (int i = 0, length = mChildNodes.Count; i < length; i++) {
			mChildNodes[i].Redraw(shouldForceDirty || wasMatrixDirty || wasAlphaDirty, shouldUpdateDepth);
		}
		
		Futile.StopRedraw(ClipToExtents);
	}
	
	//the extents (which are in the container's space) as the min and max corners in screen space
	public void CalculateExtentsInScreenSpace(out Vector2 start, out Vector2 end)
	{
		FMatrix toScreen = null;
		if(mContainer != null)
		{
			toScreen = mContainer.ScreenConcatenatedMatrix;
		}
		else if(mStage != null && mStage != this)
		{
			toScreen = mStage.ScreenConcatenatedMatrix;
		}
		
		start = new Vector2(float.MaxValue, float.MaxValue);
		end = new Vector2(float.MinValue, float.MinValue);
		
		for(int i = 0; i < 4; i++)
		{
			Vector2 corner = new Vector2((i & 1) == 0 ? mExtents.xMin : mExtents.xMax, (i & 2) == 0 ? mExtents.yMin : mExtents.yMax);
			if(toScreen != null)
			{
				corner = toScreen.GetNewTransformedVector(corner);
			}
			
			start = new Vector2(Mathf.Min(start.x, corner.x), Mathf.Min(start.y, corner.y));
			end = new Vector2(Mathf.Max(end.x, corner.x), Mathf.Max(end.y, corner.y));
		}
	}
	
	virtual public void RedrawPrep (bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		//do nothing
	}
	
	virtual public void RedrawInternal (bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		//do nothing
	}
	
	// Allows the system to request that the object adds its layers to the given stage
	virtual public void PopulateRenderLayer ()
	{
		// Empty default implementation
	}
	
	virtual public void HandleAddedToStage()
	{
		if(!mOnStage)
		{
			mOnStage = true;
			
			int childCount = mChildNodes.Count;
			for(int i = 0; i < childCount; i++)
			{
				FNode childNode = mChildNodes[i];
				childNode.Stage = mStage;
				childNode.HandleAddedToStage();
			}
			
			if(mShouldSortByZ)
			{
				Futile.Instance.SignalUpdate -= HandleUpdate;
				Futile.Instance.SignalUpdate += HandleUpdate;
			}
		}
	}
	
	virtual public void HandleRemovedFromStage()
	{
		//if we are on the stage ourselves, remove ourself
		if(mOnStage)
		{		
			mOnStage = false;
			
			for(int i = 0; i<mChildNodes.Count; i++)
			{
				FNode childNode = mChildNodes[i];
				childNode.HandleRemovedFromStage();
				childNode.Stage = null;
			}
		}
		//regardless unregister ourself from the update if need be
		Futile.Instance.SignalUpdate -= HandleUpdate;
		
		//don't need to null out our stage, that is handled by our parent since we know we are being removed
	}
	
	virtual protected void HandleUpdate()
	{
		//On update, if we are sorting, sort the nodes if a node changes, and tell the stage we need to recalculate emission
		if(SortByZ() && mStage != null)
		{
			mStage.HandleFacetsChanged();
		}
	}
	
	virtual public void HandleAddedToContainer(FNode container)
	{
		//only allow changes in container that don't involve the stage (in which case we call RemoveFromStage first
		if(mContainer != container)
		{
			if(mContainer != null)
			{
				mContainer.RemoveChild(this);
			}
			
			mContainer = container;
			if(AnyParentHasSnapOff())
			{
				SnapPosition = false;
			}
		}
	}
	
	public bool AnyParentHasSnapOff()
	{
		FNode curNode = mContainer;
		while (curNode != null) {
			if(!curNode.SnapPosition) {
				return true;
			}
			curNode = curNode.mContainer;
		}
		
		return false;
	}
	
	virtual public void HandleRemovedFromContainer()
	{
		mContainer = null;
	}
	
	public virtual void ResizeChildren()
	{
		for(int i = 0; i < mChildNodes.Count; i++)
		{
			mChildNodes[i].HandleResize();	
		}	
	}
	
	public virtual void HandleResize()
	{
		if(HasConstraints())
		{
			CalculateExtents();
			Position = mExtents.center;
		}
		
		ResizeChildren();
	}
	
	public void RemoveFromStage()
	{
		if(mStage != null)
		{
			mStage.RemoveChild(this);
		}
	}
	
	//NOTE - I'm not sure looping back to the container is a great idea, because the container reference may not be correct at a given time
	public void RemoveFromContainer()
	{
		if(mContainer != null)
		{
			mContainer.RemoveChild(this);
		}
	}
	
	// Returns this node to the top of the draw order
	public void MoveToTop()
	{
		if (mContainer != null) {
			mContainer.AddChild(this);
		}
	}
	
	// Returns this node to the bottom of the draw order
	public void MoveToBottom()
	{
		if (mContainer != null) {
			// Move to 0, the lowest position in the draw order
			mContainer.AddChildAtIndex(this, 0);
		}
	}
	
	public void RemoveFromContainer(AbstractGoTween tween)
	{
		if (mContainer != null) {
			mContainer.RemoveChild(this);
		}
	}

	//a node in another container is taken out of it first, then added to this one
	virtual public void AddChild(FNode node)
	{
		//check if child has a container already
		if(node.mContainer != null && node.mContainer != this)
		{
			//if so, remove it from that container
			node.RemoveFromContainer();
		}
		
		int childIndex = mChildNodes.IndexOf(node);
		
		//if we don't have the child already..
		if(childIndex == -1)
		{
			//tell it we're it's new parent
			node.HandleAddedToContainer(this);
			
			//move it to the top of the render order
			mChildNodes.Add(node);
			
			//if we are on the stage
			if(mOnStage)
			{
				//then our child nodes are also on the stage
				node.Stage = mStage;
				node.HandleAddedToStage();
			}
		}
		else //otherwise, move the child to the top of the render order (except if already there)
		{
			if(childIndex != mChildNodes.Count-1)
			{
				mChildNodes.RemoveAt(childIndex);
				mChildNodes.Add(node);
				
				//the child changed its order - a render needs to happen
				if(mOnStage)
				{
					mStage.HandleFacetsChanged();
				}
			}
		}
	}
	
	public bool AddChildBefore(FNode node, FNode referenceNode)
	{
		int referenceIndex = mChildNodes.IndexOf(referenceNode);
		if(referenceIndex < 0)
		{
			return false;
		}
		
		AddChildAtIndex(node, referenceIndex);
		return true;
	}

	public void AddChildAtIndex(FNode node, int newIndex)
	{
		//check if child has a container already
		if(node.mContainer != null && node.mContainer != this)
		{
			//if so, remove it from that container first
			node.RemoveFromContainer();
		}
		
		int childIndex = mChildNodes.IndexOf(node);
		
		if(newIndex > mChildNodes.Count)
		{
			newIndex = mChildNodes.Count;
		}
		
		if(childIndex == newIndex)
		{
			return;
		}
		
		//if we don't have the child already..
		if(childIndex == -1)
		{
			//tell it we're it's new parent
			node.HandleAddedToContainer(this);
			
			//move it to the top of the render order
			mChildNodes.Insert(newIndex,node);
			
			//if we are on the stage
			if(mOnStage)
			{
				//then our child nodes are also on the stage
				node.Stage = mStage;
				node.HandleAddedToStage();
			}
		}
		else //otherwise, move the child to the top of the render order (except if already there)
		{
			mChildNodes.RemoveAt(childIndex);
			
			if(childIndex < newIndex)
			{
				mChildNodes.Insert(newIndex-1,node);
			}
			else {
				mChildNodes.Insert(newIndex, node);
			}
			
			//the child changed its order - a render needs to happen
			if(mOnStage)
			{
				mStage.HandleFacetsChanged();
			}
		}
	}
	
	public void RemoveChild(FNode node)
	{
		//check if the node is not our child
		if(node.mContainer != null && node.mContainer != this)
		{
			//get out
			return;
		}
		
		node.HandleRemovedFromContainer();
		
		//remove it from the stage if it's still on the stage
		if(node.Stage != null)
		{
			node.Stage.mChildNodes.Remove(node);
		}
		
		//if we're on the stage, tell it that
		if(mOnStage)
		{
			node.HandleRemovedFromStage();
			node.Stage = null;
		}
		
		mChildNodes.Remove(node);
	}
	
	//WARNING - thsi only removes the immediate children of the instance - it does not recurse
	public void RemoveChildren()
	{
		while(mChildNodes.Count > 0)
		{
			RemoveChild(mChildNodes[0]);
		}
	}
	
	public int GetChildCount()
	{
		return mChildNodes.Count;
	}
	
	public FNode GetChildAt(int childIndex)
	{
		return mChildNodes[childIndex];
	}
	
	//sort by z utility
	//returns -1 if a is lantetix
	//returns 1 if b is lantetix
	//returns 0 if they are equal
	protected static int ZComparison(FNode a, FNode b)
	{
		float comparison = a.sortZ - b.sortZ;
		if(comparison < 0)
		{
			return -1; //a is lantetix
		}
		else if (comparison > 0)
		{
			return 1; //b is lantetix
		}
		else
		{
			return 0; //same	
		}
	}
	
	//returns true if it changed the order
	protected bool SortByZ()
	{
		ListExtensions.InsertionSort(mChildNodes,ZComparison);
		
		//arbitrary hash start
		int newChildNodesHash = 269;
		
		for(int i = 0, length = mChildNodes.Count; i < length; i++)
		{
			//semi-arbitrary hash algorithm
			newChildNodesHash = newChildNodesHash * 17 + mChildNodes[i].GetHashCode();	
		}
		
		if(newChildNodesHash != mOldChildNodesHash)
		{
			mOldChildNodesHash = newChildNodesHash;
			return true;
		}
		
		return false;
	}

		
	virtual public void Invalidate()
	{
	}
	
	public void AddConstraint(Sides side, FNode constraint, Sides constraintSide, float constraintOffset=0.0f, ScaleControls scaleControl=ScaleControls.ScaleRelativeXY)
	{
		Invalidate();
		
		// First see if we already have a constraint on this side, and if so, update it
		for(int i = 0; i < mConstraints.Count; ++i)
		{
			if(mConstraints[i].Side == side)
			{
				mConstraints[i].Constraint = constraint;
				mConstraints[i].ConstraintSide = constraintSide;
				mConstraints[i].ConstraintOffset = constraintOffset;
				mConstraints[i].ScaleControl = scaleControl;
				return;
			}
		}
		
		// There wasn't already a constraint on this side, so make a new constraint
		FConstraint newConstraint = new FConstraint();
		newConstraint.Side = side;
		newConstraint.Constraint = constraint;
		newConstraint.ConstraintSide = constraintSide;
		newConstraint.ConstraintOffset = constraintOffset;
		newConstraint.ScaleControl = scaleControl;
		mConstraints.Add(newConstraint);
	}
	
	// AddConstraint no-constraint methods
	
	public bool AddSimpleConstraint(Vector2 size)
	{
		return AddSimpleConstraint(size.x, size.y);
	}
	
	public bool AddSimpleConstraint(float sizeX, float sizeY)
	{
		if (AddSimpleConstraintX(sizeX, null, FNode.Sides.CenterX, FNode.Sides.CenterX) == false) {
			return false;
		}
		return AddSimpleConstraintY(sizeY, null, FNode.Sides.CenterY, FNode.Sides.CenterY);
	}
	
	public bool AddSimpleConstraint(Vector2 size, Vector2 offset)
	{
		return AddSimpleConstraint(size.x, size.y, offset.x, offset.y);
	}
	
	public bool AddSimpleConstraint(float sizeX, float sizeY, float offsetX, float offsetY)
	{
		if (AddSimpleConstraintX(sizeX, null, FNode.Sides.CenterX, FNode.Sides.CenterX, offsetX) == false) {
			return false;
		}
		return AddSimpleConstraintY(sizeY, null, FNode.Sides.CenterY, FNode.Sides.CenterY, offsetY);
	}
	
	public bool AddSimpleConstraintX(float size, FNode.Sides side, FNode.Sides justification, float offset=0.0f, ScaleControls scaleControl=ScaleControls.ScaleRelativeXY) {
		return AddSimpleConstraintX(size, null, side, justification, offset, scaleControl);
	}
	
	public bool AddSimpleConstraintX(float size, ScaleControls scale=ScaleControls.ScaleRelativeXY) {
		return AddSimpleConstraintX(size, null, FNode.Sides.CenterX, FNode.Sides.CenterX, 0.0f, scale);
	}

	public bool AddSimpleConstraintX(float size, FNode constraint, FNode.Sides side, FNode.Sides justification, float offset=0.0f, ScaleControls scaleControl=ScaleControls.ScaleRelativeXY)
	{
		float constraintOffsetL;
		float constraintOffsetR;
		
		//a center given for the other axis means the center of this one
		if(side == FNode.Sides.CenterY) side = FNode.Sides.CenterX;
		if(justification == FNode.Sides.CenterY) justification = FNode.Sides.CenterX;
		
		if(justification == FNode.Sides.Left)
		{
			constraintOffsetL = 0.0f;
			constraintOffsetR = size;
		}
		else if(justification == FNode.Sides.Right)
		{
			constraintOffsetL = -size;
			constraintOffsetR = 0.0f;
		}
		else if(justification == FNode.Sides.CenterX)
		{
			constraintOffsetL = -(size/2.0f);
			constraintOffsetR = -constraintOffsetL;
		}
		else
		{
			return false;
		}
		
		if(side == FNode.Sides.Left)
		{
			AddConstraint(FNode.Sides.Left, constraint, FNode.Sides.Left, constraintOffsetL + offset, scaleControl);
			AddConstraint(FNode.Sides.Right, constraint, FNode.Sides.Left, constraintOffsetR + offset, scaleControl);
			return true;
		}
		else if(side == FNode.Sides.Right)
		{
			AddConstraint(FNode.Sides.Left, constraint, FNode.Sides.Right, constraintOffsetL + offset, scaleControl);
			AddConstraint(FNode.Sides.Right, constraint, FNode.Sides.Right, constraintOffsetR + offset, scaleControl);
			return true;
		}
		else if(side == FNode.Sides.CenterX)
		{
			AddConstraint(FNode.Sides.Left, constraint, FNode.Sides.CenterX, constraintOffsetL + offset, scaleControl);
			AddConstraint(FNode.Sides.Right, constraint, FNode.Sides.CenterX, constraintOffsetR + offset, scaleControl);
			return true;
		}

		return false;
	}
	
	public bool AddSimpleConstraintY(float size, FNode.Sides side, FNode.Sides justification, float offset=0.0f, ScaleControls scaleControl=ScaleControls.ScaleRelativeXY) {
		return AddSimpleConstraintY(size, null, side, justification, offset, scaleControl);
	}
	
	public bool AddSimpleConstraintY(float size, ScaleControls scale=ScaleControls.ScaleRelativeXY) {
		return AddSimpleConstraintY(size, null, FNode.Sides.CenterY, FNode.Sides.CenterY, 0.0f, scale);
	}

	public bool AddSimpleConstraintY(float size, FNode constraint, FNode.Sides side, FNode.Sides justification, float offset=0.0f, ScaleControls scaleControl=ScaleControls.ScaleRelativeXY)
	{
		float constraintOffsetT;
		float constraintOffsetB;
		
		//a center given for the other axis means the center of this one
		if(side == FNode.Sides.CenterX) side = FNode.Sides.CenterY;
		if(justification == FNode.Sides.CenterX) justification = FNode.Sides.CenterY;
		
		if(justification == FNode.Sides.Top)
		{
			constraintOffsetT = -size;
			constraintOffsetB = 0.0f;
		}
		else if(justification == FNode.Sides.Bottom)
		{
			constraintOffsetT = 0.0f;
			constraintOffsetB = size;
		}
		else if(justification == FNode.Sides.CenterY)
		{
			constraintOffsetT = -(size/2.0f);
			constraintOffsetB = -constraintOffsetT;
		}
		else
		{
			return false;
		}
		
		if(side == FNode.Sides.Bottom)
		{
			AddConstraint(FNode.Sides.Bottom, constraint, FNode.Sides.Bottom, constraintOffsetT + offset, scaleControl);
			AddConstraint(FNode.Sides.Top, constraint, FNode.Sides.Bottom, constraintOffsetB + offset, scaleControl);
			return true;
		}
		else if(side == FNode.Sides.Top)
		{
			AddConstraint(FNode.Sides.Bottom, constraint, FNode.Sides.Top, constraintOffsetT + offset, scaleControl);
			AddConstraint(FNode.Sides.Top, constraint, FNode.Sides.Top, constraintOffsetB + offset, scaleControl);
			return true;
		}
		else if(side == FNode.Sides.CenterY)
		{
			AddConstraint(FNode.Sides.Bottom, constraint, FNode.Sides.CenterY, constraintOffsetT + offset, scaleControl);
			AddConstraint(FNode.Sides.Top, constraint, FNode.Sides.CenterY, constraintOffsetB + offset, scaleControl);
			return true;
		}
		
		return false;
	}
	
	public void AdjustConstraintOffset(Vector2 o)
	{
		for(int i=0;i<mConstraints.Count;i++)
		{
			switch(mConstraints[i].Side)
			{
				case Sides.Left : case Sides.Right: case Sides.CenterX :
					mConstraints[i].ConstraintOffset += o.x;
					break;
				
				case Sides.Top: case Sides.Bottom: case Sides.CenterY:
					mConstraints[i].ConstraintOffset += o.y;
					break;
			}
		}
	}

	public bool HasConstraints()
	{
		if(mConstraints == null) return false;
		
		return mConstraints.Count > 0;
	}
	
	public void RemoveConstraints()
	{
		mConstraints.Clear();	
	}
	
	public float GetExtent(FNode.Sides side)
	{
		if(!HasExtents)	return 0.0f;
		
		switch(side)
		{
		case Sides.Left:
			return mExtents.xMin;
		case Sides.Right:
			return mExtents.xMax;
		case Sides.Top:
			return mExtents.yMax;
		case Sides.Bottom:
			return mExtents.yMin;
		case Sides.CenterX:
			return mExtents.center.x;
		case Sides.CenterY:
			return mExtents.center.y;
		}
		
		return 0.0f;
	}
	
	//calculate a rect that is the dimensions of this node based on the constraints and the cameras
	//if we are missing constraints, use what we have to calc a rect - then recurse the children who use this rect in their calculation
	virtual public bool CalculateExtents()
	{
		float left = 0.0f;
		float right = 0.0f;
		float top = 0.0f;
		float bottom = 0.0f;
		
		bool allConstraintsCalculated = true;
		
		//add / subtract the components
		for(int i = 0; i < mConstraints.Count; i++)
		{
			FConstraint constraint = mConstraints[i];
			FNode constraintNode = constraint.Constraint; 
			
			//if we don't have a specified constraint, we'll use the container
			if(constraintNode == null)
			{
				constraintNode = mContainer; //can be null - in which case we just use the offset
			}

			//if we don't have an a container or our container doesn't have be calculated this will cause the calculation to be false
			if(constraintNode == null || !constraintNode.HasExtents)
			{
				allConstraintsCalculated = false;
				continue;
			}
			
			switch(constraint.Side)
			{
			case Sides.Left:
				left = constraintNode.GetExtent(constraint.ConstraintSide);
				
				//if we are constrained to our container, which could be off-center, we have to add the different between its center and actual origin
				//becomes to account for center anchored transformations
				if(constraintNode == mContainer)
				{
					left -= constraintNode.Position.x;
					float offsetFromParentCenter = constraintNode.Position.x - constraintNode.GetExtent(Sides.CenterX);
					left += offsetFromParentCenter;
				}
				
				left += constraint.ConstraintOffset;
				break;
				
			case Sides.Right:
				right = constraintNode.GetExtent(constraint.ConstraintSide);
				if(constraintNode == mContainer)
				{
					right -= constraintNode.Position.x;
					float offsetFromParentCenter = constraintNode.Position.x - constraintNode.GetExtent(Sides.CenterX);
					right += offsetFromParentCenter;
				}
				right += constraint.ConstraintOffset;
				break;
				
			case Sides.Bottom:
				bottom = constraintNode.GetExtent(constraint.ConstraintSide);
				if(constraintNode == mContainer)
				{
					bottom -= constraintNode.Position.y;
					float offsetFromParentCenter = constraintNode.Position.y - constraintNode.GetExtent(Sides.CenterY);
					bottom += offsetFromParentCenter;
				}
				bottom += constraint.ConstraintOffset;
				break;
				
			case Sides.Top:
				top = constraintNode.GetExtent(constraint.ConstraintSide);
				if(constraintNode == mContainer)
				{
					top -= constraintNode.Position.y;
					float offsetFromParentCenter = constraintNode.Position.y - constraintNode.GetExtent(Sides.CenterY);
					top += offsetFromParentCenter;
				}
				top += constraint.ConstraintOffset;
				break;
			}
		}
		
		//set the rect
		mExtents.Set(left,bottom,right-left,top-bottom);
		
		mHasExtents = true;
		
		//return wheter or not we could calculate our rect based on the current constraints
		return allConstraintsCalculated;
	}
	
	//handy for making a cameras window object that takes up the current renderable area
	public void SetExtentsToScreen()
	{
		mExtents.Set(-Futile.Screen.HalfWidth,-Futile.Screen.HalfHeight,Futile.Screen.Width,Futile.Screen.Height);
		mHasExtents = true;
	}
	
	///handy for setting extents for things like backgounrds that we don't want on the same display
	public void SetExtents(float left, float top, float width, float height)
	{
		mExtents.Set(left, top, width, height);
		mHasExtents = true;
	}
	
	~FNode()
	{
		Dispose(false);
	}
	
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	
	virtual public void Dispose(bool disposing)
	{
		for (int i = 0; i < mChildNodes.Count; i++) {
			mChildNodes[i].Dispose(disposing);
		}
		
		FDelayedDestroyQueue.RequestDelayedDispose(this,false);
	}
	
	virtual public float PlayAnim(string name, bool recursive)
	{
		//default implementation returns 0, meaning no anim played
		float animLength = 0;
		if(recursive)
		{
			for(int i = 0; i < mChildNodes.Count; i++)
			{
				float childAnimLength = mChildNodes[i].PlayAnim(name, recursive);
				animLength = Mathf.Max(childAnimLength, animLength);
			}
		}
		return animLength;
	}

	
	virtual public float GetAnimLength(string name, bool recursive)
	{
		//default implementation returns 0, meaning no anim played
		float animLength = 0;
		if(recursive)
		{
			for(int i = 0; i < mChildNodes.Count; i++)
			{
				float childAnimLength = mChildNodes[i].GetAnimLength(name, recursive);
				animLength = Mathf.Max(childAnimLength, animLength);
			}
		}
		return animLength;
	}
	
	virtual public void SetAnimSpeed(float speed, bool recursive)
	{
		if(recursive)
		{
			for(int i = 0; i < mChildNodes.Count; i++)
			{
				mChildNodes[i].SetAnimSpeed(speed, recursive);
			}
		}
	}
	
	public virtual FAnimState PlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder)
	{
		FAnimState animState = null;
		if(recursive)
		{
			for(int i = 0; i < mChildNodes.Count; i++)
			{
				FAnimState childAnimState = mChildNodes[i].PlayAnimType(animType, animSpeed, recursive, responder);
				if (childAnimState != null) {
					if (animState == null || childAnimState.Duration > animState.Duration) {
						animState = childAnimState;	
					}
				}
			}
		}
		return animState;
	}
	
	public Coroutine StartCoroutine (IEnumerator routine)
	{
		return Futile.Instance.StartCoroutine(routine);
	}
	
	public void BeginLifespan(float timeInSeconds)
	{
		StartCoroutine(DoLifespan(timeInSeconds));
	}
	
	protected IEnumerator DoLifespan(float timeInSeconds)
	{
		yield return new WaitForSeconds(timeInSeconds);
		Dispose();
	}
	
	virtual protected void StartDeferringActionRemoval()
	{
		mDeferringActionsRefCount++;
		
		if(mDeferredRemoveActions == null)
			mDeferredRemoveActions = new List<FNodeAction>();
	}
	
	virtual protected void StopDeferringActionRemoval()
	{
		mDeferringActionsRefCount--;
		if(mDeferringActionsRefCount > 0)
			return;
		
		if(mDeferredRemoveActions == null)
			return;
		
		List<FNodeAction> deferredRemoveActions = mDeferredRemoveActions;
		mDeferredRemoveActions = null;
		
		for(int i = 0; i < deferredRemoveActions.Count; i++)
			RemoveAction(deferredRemoveActions[i]);
	}
	
	virtual protected void UpdateActions()
	{ 
		float deltaTime = Time.deltaTime;
		
		StartDeferringActionRemoval();
		for(int i = 0; i < mActions.Count; i++)
		{
			mActions[i].Update(deltaTime); //update the action
		}
		
		StopDeferringActionRemoval();
	}
	
	public void AddAction(FNodeAction action)
	{ 
		if(mActions.Contains(action)) 
			return;
		
		if(mActions.Count == 0)
		{
			Futile.Instance.SignalUpdate -= UpdateActions;
			Futile.Instance.SignalUpdate += UpdateActions;
		}
		
		action.SetTarget(this);
		
		mActions.Add(action);
		action.Start();
	}
	
	public void RemoveAction(FNodeAction action)
	{ 
		if(mDeferredRemoveActions != null)
		{
			mDeferredRemoveActions.Add(action);
			return;
		}
		
		mActions.Remove(action);
		
		if(mActions.Count <= 0)
			Futile.Instance.SignalUpdate -= UpdateActions;
	}
	
	//if we want to not stop an action on a hit, we have to subclass node action and set the IgnoreStopOnDamage = true
	public void StopAllActions (bool fromDamage = false)
	{
		StartDeferringActionRemoval();
		for(int i = 0; i < mActions.Count; i++)
		{
			if(!fromDamage || !mActions[i].IgnoreStopOnDamage)
				mActions[i].Stop();
		}
		
		StopDeferringActionRemoval();
	}
	
	public void StopTweenActionsOfProperty(string propertyName)
	{
		StartDeferringActionRemoval();
		for(int i = 0; i < mActions.Count; i++)
		{
			FNodeActionTweenPropertyBase action = mActions[i] as FNodeActionTweenPropertyBase;
			if(action == null) continue;
			if(action.PropertyName != propertyName) continue;
			
			action.Stop();
		}
		StopDeferringActionRemoval();
	}
	
	virtual public void SetAnimatorBool(string paramName, bool paramValue, bool recursive = true)
	{
		if(recursive)
		{
			for(int i = 0; i < mChildNodes.Count; i++)
			{
				mChildNodes[i].SetAnimatorBool(paramName, paramValue, recursive);
			}
		}
	}
	
	virtual public void SetAnimatorFloat(string paramName, float paramValue, bool recursive = true)
	{
		if(recursive)
		{
			for(int i = 0; i < mChildNodes.Count; i++)
			{
				mChildNodes[i].SetAnimatorFloat(paramName, paramValue, recursive);
			}
		}
	}
	
	virtual public void SetAnimatorInt(string paramName, int paramValue, bool recursive = true)
	{
		if(recursive)
		{
			for(int i = 0; i < mChildNodes.Count; i++)
			{
				mChildNodes[i].SetAnimatorInt(paramName, paramValue, recursive);
			}
		}
	}
	
	
	/// <summary>
	/// Static transform for node support
	/// </summary>
	
	public static FNode AllocateForXmlNode(XmlElement root)
	{
		string typeName = root.GetAttrib("Type");
		if(typeName == null) return null;
		
		ConstructorInfo constructor;
		if(!mNodeConstructors.TryGetValue(typeName, out constructor)) return null;
		
		FNode newNode = constructor.Invoke(null) as FNode;
		return newNode;
	}
	
	protected static Dictionary<string, ConstructorInfo> mNodeConstructors = new Dictionary<string, ConstructorInfo>();
	
	public static void AddConstructorInfo(string name, Type type)
	{
		ConstructorInfo info = type.GetConstructor(new Type[]{});
		if(info == null) return;
		
		mNodeConstructors.Add(name, info);
	}
	
	static FNode()
	{
		AddConstructorInfo("Node", typeof(FNode));
		AddConstructorInfo("Sprite", typeof(FSprite));
		AddConstructorInfo("Gradient", typeof(FGradientNode));
		AddConstructorInfo("Button", typeof(FUIButton));
		AddConstructorInfo("Scroll", typeof(FScrollNode));
	}
	
	public static FNode CreateFromXmlNode(FNode parent, XmlElement root)
	{		
		FNode newNode = AllocateForXmlNode(root);
		if(newNode == null) return null;
		
		bool wasSuccessfulLoading = newNode.LoadXml(parent, root);
		if(!wasSuccessfulLoading) return null;
		
		return newNode;
	}
	
	public static FNode CreateFromXmlFile(FNode parent, string filename)
	{		
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if(root == null) return null;
		
		FNode newNode = CreateFromXmlNode(parent, root);
		
		return newNode;
	}
	
	public bool LoadXml(FNode parent, XmlElement root)
	{
		bool wasSuccessful = ParseXmlAttributes(parent, root);
		if(!wasSuccessful) return false;
		
		foreach(XmlNode node in root.ChildNodes)
		{
			if(node.NodeType != XmlNodeType.Element) continue;
			
			wasSuccessful = ParseXmlElement(parent, node as XmlElement);
			if(!wasSuccessful) continue;
		}

		return true;
	}
	
	protected virtual bool ParseXmlAttributes(FNode parent, XmlElement xmlNode)
	{
		float val = 1f;
		if(xmlNode.GetAttrib("Scale", ref val)) Scale = val;
		if(xmlNode.GetAttrib("ScaleX", ref val)) ScaleX = val;
		if(xmlNode.GetAttrib("ScaleY", ref val)) ScaleY = val;
		
		float fval = 0f;
		if(xmlNode.GetAttrib("Width", ref fval)) Width = fval;
		fval = 0f;
		if(xmlNode.GetAttrib("Height", ref fval)) Height = fval;
		fval = 0f;
		if(xmlNode.GetAttrib("SortZ", ref fval)) sortZ = fval;
		Rotation = xmlNode.GetAttrib("Rotation", 0f);
		
		string colorString = xmlNode.GetAttrib("Color", String.Empty);
		if(FUtil.Valid(colorString)) mColor = FUtil.FromHex(Color, colorString);
		
		Name = xmlNode.GetAttrib("Name");
		
		return true;
	}
	
	public static bool IsSideHorizontal(Sides side)
	{
		return side == Sides.Left || side == Sides.Right || side == Sides.CenterX;
	}
	
	public static bool IsSideVertical(Sides side)
	{
		return side == Sides.Top || side == Sides.Bottom || side == Sides.CenterY;
	}

	protected virtual bool ParseXmlElement(FNode parent, XmlElement element)
	{	
		if(element.Name == "Node")
		{
			FNode childNode = CreateFromXmlNode(this, element);
			if(childNode != null) AddChild(childNode);
			return true;
		}
		else
		{
			Sides side = Sides.None;
			FUtil.EnumTryParse<FNode.Sides>(element.Name, ref side);
			
			if(IsSideHorizontal(side))
			{
				float fval = 0f;
				if(element.GetAttrib("FromParentLeft", ref fval)) AddSimpleConstraintX(Width, mContainer, FNode.Sides.Left, side, fval);
				else if(element.GetAttrib("FromParentRight", ref fval)) AddSimpleConstraintX(Width, mContainer, Sides.Right, side, fval);
				else if(element.GetAttrib("FromParentCenter", ref fval)) AddSimpleConstraintX(Width, mContainer, Sides.CenterX, side, fval);

				return true;
			}
			else if(IsSideVertical(side))
			{
				float fval = 0f;
				if(element.GetAttrib("FromParentTop", ref fval)) AddSimpleConstraintY(Height, mContainer, Sides.Top, side, fval);
				else if(element.GetAttrib("FromParentBottom", ref fval)) AddSimpleConstraintY(Height, mContainer, Sides.Bottom, side, fval);
				else if(element.GetAttrib("FromParentCenter", ref fval)) AddSimpleConstraintY(Height, mContainer, Sides.CenterY, side, fval);

				return true;
			}
		}
		
		return false;
	}

	public override string ToString()
	{
		string details = GetStringDetails();
		
		string namePrefix = (string.IsNullOrEmpty(Name))? "(" : Name + " (";
		
		string descriptionString = (string.IsNullOrEmpty(details))? namePrefix + base.GetType().ToString() : namePrefix + base.GetType().ToString() + ": " + details;
		
		return descriptionString + " " + GetRecursiveChildCount() + ")";
	}
	
	virtual public string GetStringDetails()
	{
		return string.Empty;	
	}
	
	// FIND METHODS
	
	public T FindNodeOfType<T>() where T : FNode
	{
		// This returns as-is
		if (typeof(T).IsAssignableFrom(this.GetType())) {
			return this as T;
		}
		
		// Check recusively for matches
		for(int i = 0; i < mChildNodes.Count; ++i) {
			T recurcedMatch = mChildNodes[i].FindNodeOfType<T>() as T;
			if (recurcedMatch != null) {
				return recurcedMatch as T;
			}
		}
		
		// No match or subclass match
		return null;
	}
	
	public FNode FindChildWithName(string name, bool recurse) {
		for(int i = 0; i < mChildNodes.Count; ++i)
		{
			if(mChildNodes[i].Name == name)
			{
				return mChildNodes[i];
			}
			
			if (recurse) {
				FNode childMatch = mChildNodes[i].FindChildWithName(name, recurse);
				if (childMatch != null) {
					return childMatch;
				}
			}
		}
		
		return null;
	}
	
	//Return the number of childs, in the child tree
	//Excludes self from the count
	public int  GetRecursiveChildCount(){
		int count = GetChildCount();
        for(int i = 0; i < mChildNodes.Count; ++i)
		{
			count+= mChildNodes[i].GetRecursiveChildCount();
        }
        return count;
	}
	
	
    public bool HasParentInHierarchy(FNode parentToCheck)
    {
		FNode currNode = mContainer;
		while (currNode != null) {
			if (currNode == parentToCheck) {
				return true;	
			}
			currNode = currNode.mContainer;
		}
		
		return false;
    }
    
    public bool HasChild(FNode node)
    {
    	for(int i=0; i<mChildNodes.Count; i++)
    	{
    		if(mChildNodes[i] == node)
    		{
    			return true;
    		}
    		
    		if(mChildNodes[i].HasChild(node))
    		{
    			return true;
    		}
    	}
    	
    	return false;
    }
    
    virtual public void Refresh()
    {
    	//meant to be overriden by subclasses
    }
    
    public void KillTweens(bool recursive)
    {
    	Go.killAllTweensWithTarget(this);
		Go.killAllAbstractTweensWithTarget(this);
		
		if(recursive)
		{
			for(int i = 0; i < mChildNodes.Count; i++)
			{
				mChildNodes[i].KillTweens(recursive);
			}
		}
    }
	
	//this does a complete cleanup on a node. don't use if the node will be resused, it is meant just before the node with be abandonned and removed
	static public void Cleanup(FNode node)
	{
		if(node != null)
		{
			node.RemoveFromContainer();
			node.Dispose();
			node = null;
		}
	}
	
	public void Bounce()
	{
		StopAllActions(false);
		
		// Cubic 
		FNodeActionSequence seq = new FNodeActionSequence(new FNodeAction[]
		{   
			// Phase 1
			new FNodeActionSpawn(new FNodeAction[]{
				new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1.2f, GoEaseType.Linear),
				new FNodeActionTweenPropertyToColor(0.1f, "AdditiveTintColor", new Color(0.4f, 0.4f, 0.4f, 0), GoEaseType.Linear)
			}),
			// Phase 2
			new FNodeActionSpawn(new FNodeAction[]{
				new FNodeActionTweenPropertyToFloat(0.05f, "Scale", 1.1f, GoEaseType.Linear),
				new FNodeActionTweenPropertyToColor(0.05f, "AdditiveTintColor", new Color(0.2f, 0.2f, 0.2f, 0), GoEaseType.Linear)
			}),
			// Phase 3
			new FNodeActionSpawn(new FNodeAction[]{
				new FNodeActionTweenPropertyToFloat(0.1f, "Scale", 1f, GoEaseType.Linear),
				new FNodeActionTweenPropertyToColor(0.1f, "AdditiveTintColor", new Color(0, 0, 0, 0), GoEaseType.Linear)
			})
		});
		AddAction(seq);
	}
}
