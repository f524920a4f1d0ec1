/*
 * Declares an attribute with no members, and a holder that keeps a caller-supplied delegate taking
 * an FUnit and exposes it read-only.
 */
using System;

public class GOTreeInit : System.Attribute {
}

public class FGOTreeBuilder {
	public delegate void BuildMethodDelegate(FUnit item);

	protected BuildMethodDelegate mBuildMethod;

	public FGOTreeBuilder(BuildMethodDelegate buildMethod) {
		mBuildMethod = buildMethod;
	}

	public BuildMethodDelegate BuildMethod { get { return mBuildMethod; } }
}
