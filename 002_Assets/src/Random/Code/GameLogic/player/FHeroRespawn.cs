/*
 * Tracks one pending hero spawn for a player. Start validates the hero type and begins in the
 * Waiting state. Update then counts a timer down each frame, once the player has reached the
 * required age, and trains the hero squad at a spawn position. Reset rearms the timer for heroes
 * that respawn, and GetProgress reports the elapsed fraction of the respawn time. Each attempt
 * ends as Done or Fail, which Complete reports.
 */
using UnityEngine;

public class FHeroRespawn
{
	public enum States { None = 0, Waiting = 1, Done = 2, Fail = 3 }
	
	public FPlayer Player { get; set; }
	public States State { get; set; }
	public bool Complete { get { return State == States.Done || State == States.Fail; } }
	public FItemType HeroType { get; set; }
	public int SpawnOrder { get; set; }
	public int Age { get; set; }
	public float Timer { get; set; }
	public Vector3? InitialSpawnPosition { get; set; }
	public bool Spawned { get; set; }
	
	protected float mHeroRespawnTime;
	
	public FHeroRespawn()
	{
	}
	
	public bool Start(FPlayer player, FItemType heroType, int spawnOrder, int age)
	{
		if (player == null)
			return false;
		heroType = player.GetLocalItemType(heroType);
		if (heroType == null)
			return false;
		
		Player = player;
		HeroType = heroType;
		SpawnOrder = spawnOrder;
		Age = age;
		// A negative timer makes the first eligible Update spawn at once instead of waiting a full
		// respawn time.
		Timer = -1;
		State = States.Waiting;
		Spawned = false;
		InitialSpawnPosition = null;
		mHeroRespawnTime = heroType.RespawnTime;
		return true;
	}
	
	public void Reset()
	{
		if (!HeroType.Respawns)
			return;
		// With no active castle the hero is not rearmed; only Spawned is cleared and State is left
		// unchanged.
		if (Player != null && Player.GetAbstractItemActiveCount("Castles") <= 0)
		{
			Spawned = false;
			return;
		}
		
		Timer = HeroType.RespawnTime;
		mHeroRespawnTime = HeroType.RespawnTime;
		State = States.Waiting;
	}
	
	public void Update(float deltaTime)
	{
		if (FApp.World == null || Player == null)
			return;
		if (Player.Age < Age)
			return;

		if (State != States.Waiting)
			return;
		
		// Only while time remains does losing every castle end the wait as Done, without spawning.
		if (Timer > 0)
		{
			if (Player.GetAbstractItemActiveCount("Castles") <= 0)
			{
				State = States.Done;
				Spawned = false;
				Timer = 0;
				return;
			}
		}
				
		// Keeps the same remaining fraction when RespawnTime changes mid-wait, e.g. 5 of 10
		// seconds left becomes 10 of 20.
		if (mHeroRespawnTime != HeroType.RespawnTime)
		{
            if (mHeroRespawnTime > 0.0f)
            {
                float n = Timer/mHeroRespawnTime;
				Timer = HeroType.RespawnTime*n;
            }
            else
                Timer = 0.0f;
			mHeroRespawnTime = HeroType.RespawnTime;
		}
		
		Timer -= deltaTime;
		if (Timer > 0)
			return;
				
		if (!InitialSpawnPosition.HasValue && Player.InitialSpawnPointSquad == null)
		{
			State = States.Fail;
			return;
		}
		
		var position = InitialSpawnPosition ?? Player.InitialSpawnPointSquad.Position;
			
		// An explicit position is used once; later spawns fall back to the player's initial squad
		// position.
		InitialSpawnPosition = null;
		FApp.World.FindSpawnLocationInWorld(position, HeroType, out position);
		
		Spawned = true;
		var resultBucket = new FResourceBucket();
		string unitRestriction;
		FSquad squad = null;
		if (HeroType.ForceToWorld)
			squad = FApp.World.WorldPlayer.TrainSquad(HeroType, position, 0, null, resultBucket, true, false, -1, out unitRestriction);
		else 
			squad = Player.TrainSquad(HeroType, position, 0, null, resultBucket, true, false, -1, out unitRestriction);
		if (squad == null)
		{
			State = States.Fail;
			return;
		}
		
		if (HeroType.Respawns)
			squad.BadgeID = SpawnOrder;
		State = States.Done;
	}
	
	/// <summary>
	/// Return a normalized (0..1) progress
	/// </summary>
	public float GetProgress()
	{
        if (Player == null || HeroType == null)
            return 0;
        
        // A zero respawn time counts as finished and avoids dividing by zero.
        if (mHeroRespawnTime < FUtil.Epsilon)
            return 1;
        
		// For example, 10 seconds total with 4 left gives 0.6.
		float n = mHeroRespawnTime - Timer;
		return n/mHeroRespawnTime;
	}
}
