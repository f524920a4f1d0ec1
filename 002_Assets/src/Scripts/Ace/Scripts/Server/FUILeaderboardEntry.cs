/*
 * Fills a reusable scroll-list row for one leaderboard player. Initialize creates the background
 * and the three labels on first use only; later calls just reset their text and constraints, so a
 * row can be reused for another player. The value's width and formatting come from the parent
 * page's current rank mode.
 */
using UnityEngine;
using Valleza.Server;
using Valleza.Server.Data;

// One row of the leaderboard: rank, player name and value (as the page's rank mode formats it); the player's own row is tinted.
public class FUILeaderboardEntry : FUIScrollListItem
{
    protected const float cRankPointSize = 36.0f;
    protected const float cNamePointSize = 36.0f;
    protected const float cValuePointSize = 32.0f;
    protected const float cRankWidth = 90.0f;
    protected const float cGap = 10.0f;

    protected FPageLeaderboards mParent;
    protected FLeaderboardPlayer mLeaderboardPlayer;
    protected FSlicedSprite mBackground;
    protected FLabel mRank;
    protected FLabel mName;
    protected FLabel mValue;

    public FUILeaderboardEntry(FPageLeaderboards parent)
    {
        mParent = parent;
    }

    public FLeaderboardPlayer LeaderboardPlayer
    {
        get { return mLeaderboardPlayer; }
    }

    public void Initialize(FLeaderboardPlayer leaderboardPlayer)
    {
        Initialize();

        mLeaderboardPlayer = leaderboardPlayer;
        // The current user's row is found by comparing account IDs with FServer.Auth.
        bool isCurrentUser = leaderboardPlayer.Player.AccountId == FServer.Auth.AccountId;
        float valueWidth = mParent.CurrentRankMode.GetValueFieldWidth();
        float border = mParent.EntryBorderSize;

        if (mBackground == null)
        {
            mBackground = new FSlicedSprite("VectorBox04.png");
        }
        mBackground.Color = isCurrentUser ? FUtil.ColorFromHex("8ad4ff") : Color.white;
        mBackground.AddSimpleConstraintX(mParent.BackgroundSize.x);
        mBackground.AddSimpleConstraintY(mParent.BackgroundSize.y);
        AddChild(mBackground);

        if (mRank == null)
        {
            mRank = new FLabel(FHUD.DefaultStrokeFontStyle, string.Empty, cRankPointSize);
            mRank.Justify(FNode.Sides.Right, FNode.Sides.Middle);
        }
        // Ranks are stored from zero, so rank 0 shows as 1.
        mRank.Text = (leaderboardPlayer.Rank + 1).ToString();
        // Rank is a fixed 90-wide column, inset from the left by the border.
        mRank.AddSimpleConstraintX(cRankWidth, mBackground, FNode.Sides.Left, FNode.Sides.Left, border);
        mRank.AddSimpleConstraintY(mParent.BackgroundSize.y, mBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mRank);

        if (mValue == null)
        {
            mValue = new FLabel(FHUD.DefaultStrokeFontStyle, string.Empty, cValuePointSize);
            mValue.Justify(FNode.Sides.Right, FNode.Sides.Middle);
        }
        mValue.Text = mParent.CurrentRankMode.FormatValue(leaderboardPlayer.Value);
        // The value sits against the background's right edge, inside the border.
        mValue.AddSimpleConstraintX(valueWidth, mBackground, FNode.Sides.Right, FNode.Sides.Right, -border);
        mValue.AddSimpleConstraintY(mParent.BackgroundSize.y, mBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mValue);

        if (mName == null)
        {
            mName = new FLabel(FHUD.DefaultFontStyle, string.Empty, cNamePointSize);
            mName.Justify(FNode.Sides.Left, FNode.Sides.Middle);
        }
        string name = leaderboardPlayer.Player.UserName;
        // An invalid user name shows the localized Anonymous string.
        mName.Text = FUtil.Valid(name) ? name : FLoc.GetString("Anonymous");
        // The name fills the remaining width. With background width 800, value width 200 and
        // border 10, it gets 800 - 90 - 200 - 20 - 20 = 470, starting cGap to the right of the
        // rank.
        mName.AddSimpleConstraintX(mParent.BackgroundSize.x - cRankWidth - valueWidth - border * 2.0f - cGap * 2.0f, mRank, FNode.Sides.Right, FNode.Sides.Left, cGap);
        mName.AddSimpleConstraintY(mParent.BackgroundSize.y, mBackground, FNode.Sides.Middle, FNode.Sides.Middle, 0.0f);
        AddChild(mName);
    }
}
