/*
 * Calls Define once per name inside InitUnits, which carries the GOTreeInit attribute, passing a
 * delegate that takes an FUnit. Each delegate body is a fixed run of helper calls with literal
 * arguments: AnimDef, Base, Anchor, CanonicalSize, CanonicalRotation, the HeroPicker and MetaMap
 * rotation and scale calls, and PlayerColor. The Base paths sit under the Units, FX, Buildings,
 * World, Metamap, Objects and PreGame folders. None of the helpers is given the name or the FUnit,
 * so which entry they affect is set by state outside their arguments. VillagerWater is the one
 * body that branches, choosing its Base path from Gender().
 */
using UnityEngine;
using ValviLix;

/**	Generation manager for unit trees.
 */
public partial class FGOTreeManager {
		/**	Initialize the tree objects.
		 *
		 *	All situations in the game that involve unit properties are defined in this method.
		 */
		[GOTreeInit]
		public static void InitUnits() {
			// Regular soldier layout, repeated with small changes down to Kauldron: an AnimDef
			// name, a Base path under Prefabs/Units, Anchor(0, -0.50), a 13 by 13 CanonicalSize
			// and PlayerColor(true). SwordsmanWater, BruteWater, ArcherWater, KnightLadyKat,
			// KnightWater and HealerWater add the MetaMapRotation(90, 90, 90) and
			// MetaMapScale(0.9, 0.9, 0.9) pair. The Earth, Fire and Bandit variants leave both
			// calls out rather than passing other values.
			Define("SwordsmanWater", delegate(FUnit item){
				// The AnimDef name and the Base path are separate strings. Here both match the
				// Define name, but SwordsmanEarth passes TempSwordsman, so renaming an animation
				// definition means searching every AnimDef argument, not just the entry of the
				// same name.
				AnimDef("SwordsmanWater");
				Base("Prefabs/Units/SwordsmanWater");
				// Anchor takes two values, here x 0 and y -0.50. Every soldier without a
				// CanonicalRotation call uses -0.50, while every entry that passes
				// CanonicalRotation(15, 0, 0) pairs it with -0.25. Moving a unit from one group to
				// the other means changing both calls together.
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				// MetaMapRotation and MetaMapScale each take three components, and the scale here
				// is 0.9 on every axis. Entries that omit these calls pass no metamap values at
				// all.
				MetaMapRotation(90f, 90f, 90f);
				MetaMapScale(0.9f, 0.9f, 0.9f);
				// Every PlayerColor call in this method passes true and false is never passed;
				// entries such as the projectiles and scenery simply leave the call out.
				PlayerColor(true);
			});
			
			// The three element swordsmen differ only in AnimDef name, Base path and whether the
			// metamap pair is present. TempSwordsman, passed here, is also passed by
			// SwordsmanWaterHero, SwordsmanEarthHero, Deathsinger, SwordsmanChef, Paladin,
			// SwordsmanDeathKnight, Quinn and Hector. An edit to that definition therefore reaches
			// nine entries.
			Define("SwordsmanEarth", delegate(FUnit item){
				AnimDef("TempSwordsman");
				Base("Prefabs/Units/SwordsmanEarth");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// SwordsmanFire is the first of three entries passing the SwordsmanFire animation
			// name; SwordsmanBandit and SwordsmanFireHero pass it too, each with its own Base
			// path.
			Define("SwordsmanFire", delegate(FUnit item){
				AnimDef("SwordsmanFire");
				Base("Prefabs/Units/SwordsmanFire");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// SwordsmanBandit borrows the SwordsmanFire animation name and repeats that entry's
			// anchor, size and colour calls, so the two differ only in their Base path.
			Define("SwordsmanBandit", delegate(FUnit item){
				AnimDef("SwordsmanFire");
				Base("Prefabs/Units/SwordsmanBandit");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// Brute entries follow the soldier layout. BruteWater and BruteEarth both pass
			// TempBrute, and the Water one alone adds the metamap pair.
			Define("BruteWater", delegate(FUnit item){
				AnimDef("TempBrute");
				Base("Prefabs/Units/BruteWater");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(90f, 90f, 90f);
				MetaMapScale(0.9f, 0.9f, 0.9f);
				PlayerColor(true);
			});
			
			// BruteEarth differs from BruteWater only in its Base path and in having no metamap
			// pair.
			Define("BruteEarth", delegate(FUnit item){
				AnimDef("TempBrute");
				Base("Prefabs/Units/BruteEarth");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			Define("BruteFire", delegate(FUnit item){
				AnimDef("BruteFire");
				Base("Prefabs/Units/BruteFire");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// BruteBandit reuses the BruteFire animation name, mirroring the swordsman pair above:
			// BruteFire and BruteBandit differ only in their Base paths.
			Define("BruteBandit", delegate(FUnit item){
				AnimDef("BruteFire");
				Base("Prefabs/Units/BruteBandit");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// Lita uses the regular soldier values with its own AnimDef and Base names and no
			// metamap pair, the same shape as the Earth and Fire soldiers.
			Define("Lita", delegate(FUnit item){
				AnimDef("Lita");
				Base("Prefabs/Units/Lita");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// TempArcher is passed by ArcherWater, ArcherEarth and Roderick, so those three share
			// one animation name, while ArcherFire and ArcherBandit each pass a different one.
			Define("ArcherWater", delegate(FUnit item){
				AnimDef("TempArcher");
				Base("Prefabs/Units/ArcherWater");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(90f, 90f, 90f);
				MetaMapScale(0.9f, 0.9f, 0.9f);
				PlayerColor(true);
			});
			
			// ArcherEarth is ArcherWater without the metamap pair, apart from its Base path.
			Define("ArcherEarth", delegate(FUnit item){
				AnimDef("TempArcher");
				Base("Prefabs/Units/ArcherEarth");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// ArcherFire passes an animation name equal to its own Define name, unlike the Water
			// and Earth archers.
			Define("ArcherFire", delegate(FUnit item){
				AnimDef("ArcherFire");
				Base("Prefabs/Units/ArcherFire");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// ArcherBandit passes ArcherWaterHero as its animation name, the same string the
			// ArcherWaterHero entry passes further down. The two entries share that name, so
			// renaming it for one changes what the other refers to.
			Define("ArcherBandit", delegate(FUnit item) {
				AnimDef("ArcherWaterHero");
				Base("Prefabs/Units/ArcherBandit");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// Roderick takes the archer values unchanged, including the TempArcher animation name,
			// and differs only in its Base path.
			Define("Roderick", delegate(FUnit item){
				AnimDef("TempArcher");
				Base("Prefabs/Units/Roderick");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// Projectile layout, shared by the arrow entries here and by CatapultRock,
			// CatapultSuperRock, IceProjectile, Axe, Grenade and SuperGrenade below. Each passes a
			// Base path, Anchor(0, 0) and a 30 by 30 CanonicalSize, with no AnimDef and no
			// PlayerColor. No other entry in the method passes 30 to CanonicalSize.
			Define("ArcherArrow", delegate(FUnit item){
				Base("Prefabs/FX/FXArrow");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			// The three ArcherArrowPower entries differ from ArcherArrow and from one another only
			// in their Base path, one per element suffix.
			Define("ArcherArrowPowerWater", delegate(FUnit item){
				Base("Prefabs/FX/FXArrowPowerWater");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			Define("ArcherArrowPowerEarth", delegate(FUnit item){
				Base("Prefabs/FX/FXArrowPowerEarth");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			Define("ArcherArrowPowerFire", delegate(FUnit item){
				Base("Prefabs/FX/FXArrowPowerFire");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			// The Define name and the last part of the Base path differ here, ArcherFireArrow
			// against FXCorruptedArrow, so neither can be derived from the other.
			Define("ArcherFireArrow", delegate(FUnit item){
				Base("Prefabs/FX/FXCorruptedArrow");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			// KnightLadyKat's Base path ends in KnightWhite, not its own name. TempKnight is
			// passed by the four regular knights here and by KnightWaterHero, Catherine,
			// KnightEarthHero and KnightFireHero, eight entries on one animation name.
			Define("KnightLadyKat", delegate(FUnit item){
				AnimDef("TempKnight");
				Base("Prefabs/Units/KnightWhite");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(90f, 90f, 90f);
				MetaMapScale(0.9f, 0.9f, 0.9f);
				PlayerColor(true);
			});
			
			// KnightWater keeps the metamap pair that KnightLadyKat has. KnightEarth and
			// KnightFire drop it, following the same Water and non-Water split as the other
			// soldiers.
			Define("KnightWater", delegate(FUnit item){
				AnimDef("TempKnight");
				Base("Prefabs/Units/KnightWater");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(90f, 90f, 90f);
				MetaMapScale(0.9f, 0.9f, 0.9f);
				PlayerColor(true);
			});
			
			// KnightEarth and KnightFire differ from each other only in their Base path.
			Define("KnightEarth", delegate(FUnit item){
				AnimDef("TempKnight");
				Base("Prefabs/Units/KnightEarth");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			Define("KnightFire", delegate(FUnit item){
				AnimDef("TempKnight");
				Base("Prefabs/Units/KnightFire");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// HunterEarth passes the Hunter animation name, which HunterEarthHero also passes.
			Define("HunterEarth", delegate(FUnit item){
				AnimDef("Hunter");
				Base("Prefabs/Units/HunterEarth");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// The catapult rocks and IceProjectile use the projectile layout with paths under
			// Prefabs/FX.
			Define("CatapultRock", delegate(FUnit item){
				Base("Prefabs/FX/FXCatapultRock");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			Define("CatapultSuperRock", delegate(FUnit item){
				Base("Prefabs/FX/FXCatapultSuperRock");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			Define("IceProjectile", delegate(FUnit item){
				Base("Prefabs/FX/FXBuildingIceTowerProjectile");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			// Axe, Grenade and SuperGrenade keep the projectile layout even though their Base
			// paths are under Prefabs/World rather than Prefabs/FX, so the folder is not what
			// groups entries by layout.
			Define("Axe", delegate(FUnit item){
				Base("Prefabs/World/Axe");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			Define("Grenade", delegate(FUnit item){
				Base("Prefabs/World/Grenade");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});

			Define("SuperGrenade", delegate(FUnit item){
				Base("Prefabs/World/SuperGrenade");
				Anchor(0f, 0f);
				CanonicalSize(30f, 30f);
			});
			
			// HealerWater's Base path is the plain Healer name with no element suffix, and this
			// entry carries the metamap pair. The Healer animation name is shared with
			// HealerWaterHero.
			Define("HealerWater", delegate(FUnit item){
				AnimDef("Healer");
				Base("Prefabs/Units/Healer");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(90f, 90f, 90f);
				MetaMapScale(0.9f, 0.9f, 0.9f);
				PlayerColor(true);
			});
			
			// AxeThrowerEarth and GrenadierFire use the hero layout, Anchor(0, -0.25) with
			// CanonicalRotation(15, 0, 0), although their names have no Hero suffix. Layout
			// follows the calls, not the name.
			Define("AxeThrowerEarth", delegate(FUnit item){
				AnimDef("AxeThrowerEarth");
				Base("Prefabs/Units/AxeThrowerEarth");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				// CanonicalRotation takes three components. This entry sets 15 on the first and
				// zero on the other two, the same triple that every hero-style entry with the
				// -0.25 anchor passes.
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// GrenadierFire shares its animation name with GrenadierFireHero further down.
			Define("GrenadierFire", delegate(FUnit item){
				AnimDef("GrenadierFire");
				Base("Prefabs/Units/GrenadierFire");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// TempCart is the only entry with a non-square CanonicalSize, 2 by 9, so swapping its
			// two arguments changes the call, unlike anywhere else in the method. It also uses a
			// zero anchor rather than the soldiers' -0.50.
			Define("TempCart", delegate(FUnit item){
				AnimDef("TempCart");
				Base("Prefabs/Units/TempCart");
				Anchor(0f, 0f);
				CanonicalSize(2f, 9f);
				PlayerColor(true);
			});
			
			// Whichever branch runs, AnimDef, Anchor(0, -0.25), the 12 by 12 size and PlayerColor
			// stay the same; only the Base path comes from the branch.
			Define("VillagerWater", delegate(FUnit item){
				AnimDef("VillagerWater");
				// Only FUnit.Genders.Male selects the VillagerWater path, and any other value
				// Gender() returns falls to the else branch. The test runs when the delegate body
				// executes, so one Define name can give two different paths.
				if (Gender() == FUnit.Genders.Male){
					Base("Prefabs/Units/VillagerWater");
				}else{
					// This else path equals the one the VillagerWater2 entry passes, and the other
					// calls match it too. A non-male VillagerWater therefore ends with exactly the
					// same arguments as VillagerWater2.
					Base("Prefabs/Units/VillagerWater2");
				}
				Anchor(0f, -0.25f);
				// The 12 by 12 size is used only by the two water villager entries. VillagerFire
				// instead uses the 13 by 13 soldier size and the -0.50 anchor.
				CanonicalSize(12f, 12f);
				PlayerColor(true);
			});
			
			// VillagerWater2 has no branch and always passes the second path, whatever Gender()
			// would return.
			Define("VillagerWater2", delegate(FUnit item){
				AnimDef("VillagerWater");
				Base("Prefabs/Units/VillagerWater2");
				Anchor(0f, -0.25f);
				CanonicalSize(12f, 12f);
				PlayerColor(true);
			});
			
			Define("VillagerFire", delegate(FUnit item){
				AnimDef("VillagerFire");
				Base("Prefabs/Units/VillagerFire");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// Hero layout begins here: Anchor(0, -0.25), a 13 by 13 size, CanonicalRotation(15, 0,
			// 0) and PlayerColor, with no metamap pair except on ArcherWaterHero.
			// SwordsmanWaterHero and SwordsmanEarthHero pass TempSwordsman, while
			// SwordsmanFireHero passes SwordsmanFire.
			Define("SwordsmanWaterHero", delegate(FUnit item){
				AnimDef("TempSwordsman");
				Base("Prefabs/Units/SwordsmanWaterHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// SwordsmanEarthHero differs from SwordsmanWaterHero only in its Base path.
			Define("SwordsmanEarthHero", delegate(FUnit item){
				AnimDef("TempSwordsman");
				Base("Prefabs/Units/SwordsmanEarthHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// SwordsmanFireHero keeps the hero framing but passes the regular fire animation name,
			// SwordsmanFire.
			Define("SwordsmanFireHero", delegate(FUnit item){
				AnimDef("SwordsmanFire");
				Base("Prefabs/Units/SwordsmanFireHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// Deathsinger, SwordsmanChef, Paladin, SwordsmanDeathKnight, Quinn and Hector repeat
			// SwordsmanWaterHero's calls argument for argument, apart from the Base path. A change
			// to these shared swordsman-hero values has to be copied into each block by hand.
			Define("Deathsinger", delegate(FUnit item){
				AnimDef("TempSwordsman");
				Base("Prefabs/Units/Deathsinger");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			Define("SwordsmanChef", delegate(FUnit item){
				AnimDef("TempSwordsman");
				Base("Prefabs/Units/SwordsmanChef");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// Paladin's Base path is SwordsmanPaladin, so the Define name is not the last part of
			// its path.
			Define("Paladin", delegate(FUnit item){
				AnimDef("TempSwordsman");
				Base("Prefabs/Units/SwordsmanPaladin");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			Define("SwordsmanDeathKnight", delegate(FUnit item){
				AnimDef("TempSwordsman");
				Base("Prefabs/Units/SwordsmanDeathKnight");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			Define("Quinn", delegate(FUnit item){
				AnimDef("TempSwordsman");
				Base("Prefabs/Units/Quinn");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			Define("Hector", delegate(FUnit item){
				AnimDef("TempSwordsman");
				Base("Prefabs/Units/Hector");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// BruteWaterHero and BruteEarthHero share the BruteHero animation name, while
			// BruteFireHero passes its own name. This matches the split among the regular brutes,
			// where Water and Earth share TempBrute.
			Define("BruteWaterHero", delegate(FUnit item){
				AnimDef("BruteHero");
				Base("Prefabs/Units/BruteWaterHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			Define("BruteEarthHero", delegate(FUnit item){
				AnimDef("BruteHero");
				Base("Prefabs/Units/BruteEarthHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			Define("BruteFireHero", delegate(FUnit item){
				AnimDef("BruteFireHero");
				Base("Prefabs/Units/BruteFireHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// ArcherWaterHero is the only entry with CanonicalRotation(15, 0, 0) that also passes
			// the metamap pair. The ArcherWaterHero animation name it sets is also passed by
			// ArcherBandit.
			Define("ArcherWaterHero", delegate(FUnit item){
				AnimDef("ArcherWaterHero");
				Base("Prefabs/Units/ArcherWaterHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				MetaMapRotation(90f, 90f, 90f);
				MetaMapScale(0.9f, 0.9f, 0.9f);
				PlayerColor(true);
			});
			
			// ArcherEarthHero and ArcherFireHero each pass an animation name equal to their own
			// Define name, unlike the regular Earth archer, which uses TempArcher.
			Define("ArcherEarthHero", delegate(FUnit item){
				AnimDef("ArcherEarthHero");
				Base("Prefabs/Units/ArcherEarthHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			Define("ArcherFireHero", delegate(FUnit item){
				AnimDef("ArcherFireHero");
				Base("Prefabs/Units/ArcherFireHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// Second hero layout, used by the knight, hunter and catapult heroes: Anchor(0, -0.50)
			// with CanonicalRotation(20, -20, -7). Eight entries pass this exact rotation, and all
			// of them keep the -0.50 anchor of the regular soldiers rather than the -0.25 used by
			// the other heroes.
			Define("KnightWaterHero", delegate(FUnit item){
				AnimDef("TempKnight");
				Base("Prefabs/Units/KnightWaterHero");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(20f,-20f,-7f);
				PlayerColor(true);
			});
			
			// Catherine's calls equal KnightWaterHero's apart from the Base path, including the
			// shared TempKnight animation name.
			Define("Catherine", delegate(FUnit item){
				AnimDef("TempKnight");
				Base("Prefabs/Units/Catherine");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(20f,-20f,-7f);
				PlayerColor(true);
			});

			Define("KnightEarthHero", delegate(FUnit item){
				AnimDef("TempKnight");
				Base("Prefabs/Units/KnightEarthHero");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(20f,-20f,-7f);
				PlayerColor(true);
			});
			
			Define("KnightFireHero", delegate(FUnit item){
				AnimDef("TempKnight");
				Base("Prefabs/Units/KnightFireHero");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(20f,-20f,-7f);
				PlayerColor(true);
			});
			
			// HunterEarthHero takes the knight-hero rotation and anchor together with the Hunter
			// animation name.
			Define("HunterEarthHero", delegate(FUnit item){
				AnimDef("Hunter");
				Base("Prefabs/Units/HunterEarthHero");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(20f,-20f,-7f);
				PlayerColor(true);
			});
			
			// Catapult heroes add HeroPickerScale(0.6, 0.6, 0.6). CatapultWaterHero alone of the
			// three adds the metamap pair, with a scale of 0.5 rather than the 0.9 the other Water
			// units pass.
			Define("CatapultWaterHero", delegate(FUnit item){
				AnimDef("TempCatapult");
				Base("Prefabs/Units/CatapultWaterHero");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(20f,-20f,-7f);
				// The picker scale is 0.6 on all three axes. HeroPickerRotation is not called in
				// any catapult hero, so only the picker scale is set for them.
				HeroPickerScale(0.6f, 0.6f, 0.6f);
				MetaMapRotation(90f, 90f, 90f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});
			
			// CatapultEarthHero is CatapultWaterHero without the metamap pair, apart from its Base
			// path.
			Define("CatapultEarthHero", delegate(FUnit item){
				AnimDef("TempCatapult");
				Base("Prefabs/Units/CatapultEarthHero");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(20f,-20f,-7f);
				HeroPickerScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("CatapultFireHero", delegate(FUnit item){
				// CatapultFireHero passes CatapultFire, while the Water and Earth catapult heroes
				// pass TempCatapult; otherwise it matches CatapultEarthHero except for its Base
				// path.
				AnimDef("CatapultFire");
				Base("Prefabs/Units/CatapultFireHero");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(20f,-20f,-7f);
				HeroPickerScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			// HealerWaterHero returns to the first hero layout and shares the Healer animation
			// name with HealerWater, but unlike HealerWater it has no metamap pair.
			Define("HealerWaterHero", delegate(FUnit item){
				AnimDef("Healer");
				Base("Prefabs/Units/HealerWaterHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			// AxeThrowerEarthHero passes an animation name of its own, whereas GrenadierFireHero
			// below shares GrenadierFire with the non-hero grenadier.
			Define("AxeThrowerEarthHero", delegate(FUnit item){
				AnimDef("AxeThrowerEarthHero");
				Base("Prefabs/Units/AxeThrowerEarthHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});
			
			Define("GrenadierFireHero", delegate(FUnit item){
				AnimDef("GrenadierFire");
				Base("Prefabs/Units/GrenadierFireHero");
				Anchor(0f, -0.25f);
				CanonicalSize(13f, 13f);
				CanonicalRotation(15f,0f,0f);
				PlayerColor(true);
			});

			// Kauldron ends the unit list with the regular soldier values and its own animation
			// name.
			Define("Kauldron", delegate(FUnit item){
				AnimDef("Kauldron");
				Base("Prefabs/Units/Kauldron");
				Anchor(0f, -0.50f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});

			// Building entries start here. TempControlPoint and TempBuildSite01 pass only a Base
			// path, Anchor(0, -3) and a 20 by 20 size, with no animation name and no PlayerColor
			// call.
			Define("TempControlPoint", delegate(FUnit item){
				Base("Prefabs/Buildings/TempControlPoint");
				Anchor(0f, -3f);
				CanonicalSize(20f, 20f);
			});
			
			// TempBuildSite01 is TempControlPoint's body with a different Base path.
			Define("TempBuildSite01", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildSite01");
				Anchor(0f, -3f);
				CanonicalSize(20f, 20f);
			});

			// TempBuildSite02 introduces the framing reused by TempBuildSiteConstruction,
			// TempControlPointConstruction, House01Cage and Barn01Cage: Anchor(0, 1), a 17 by 17
			// size and CanonicalRotation(-50, 180, 0). These five entries are the only ones with a
			// positive anchor y.
			Define("TempBuildSite02", delegate(FUnit item){
				AnimDef("GenericBuilding");
				Base("Prefabs/Buildings/TempBuildSite02");
				Anchor(0f, 1f);
				CanonicalSize(17f, 17f);
				CanonicalRotation(-50f, 180f, 0f);

				// Its metamap pair, rotation (270, 180, 0) at scale 0.9, follows the canonical
				// calls, and no PlayerColor call is made.
				MetaMapRotation(270f, 180f, 0f);
				MetaMapScale(0.9f, 0.9f, 0.9f);
			});
			
			// TempBuildSiteConstruction keeps TempBuildSite02's anchor, size and rotation but
			// drops the animation name and the metamap pair. Its Base path, TempBuildCage, is also
			// used by most of the Cage entries further down.
			Define("TempBuildSiteConstruction", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, 1f);
				CanonicalSize(17f, 17f);
				CanonicalRotation(-50f, 180f, 0f);
			});
			
			// TempControlPointConstruction points at TempBuildCageControlPoint, a cage path of its
			// own, rather than the shared TempBuildCage.
			Define("TempControlPointConstruction", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCageControlPoint");
				Anchor(0f, 1f);
				CanonicalSize(17f, 17f);
				CanonicalRotation(-50f, 180f, 0f);
			});
			
			// TempCastle, TempCitadel and Fortress share the DestructableBuildingLarge animation
			// name. TempCastle uses CanonicalRotation(-90, 0, 0) with a 22 by 22 size. Its
			// fractional metamap angles are literals, not values computed from anything in this
			// method.
			Define("TempCastle", delegate(FUnit item){
				AnimDef("DestructableBuildingLarge");
				Base("Prefabs/Buildings/TempCastle");
				Anchor(0f, -0.50f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(-90f, 0f, 0f);
				MetaMapRotation(55.78774f, 271.3795f, 270.6805f);
				MetaMapScale(0.4f, 0.4f, 0.4f);
				PlayerColor(true);
			});
			
			// TempCastleCage repeats TempCastle's anchor, size and rotation with its own animation
			// name and a smaller metamap scale, 0.3 against 0.4. Battleground_U1Cage further down
			// also points at its Base path.
			Define("TempCastleCage", delegate(FUnit item){
				AnimDef("TempCastleCage");
				Base("Prefabs/Buildings/TempCastleCage");
				Anchor(0f, -0.50f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(-90f, 0f, 0f);
				MetaMapRotation(288.6914f,270f,269.9363f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// TempCitadel adds both hero-picker calls, rotation (270, 180, 0) and scale 0.85, and
			// moves the anchor to -2 with a 20 by 20 size. Its canonical rotation (310, 0, 180)
			// reappears on TempCitadelCage and FortressCage.
			Define("TempCitadel", delegate(FUnit item){
				AnimDef("DestructableBuildingLarge");
				Base("Prefabs/Buildings/TempCitadel");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(310f, 0f, 180f);
				HeroPickerRotation(270f, 180f, 0f);
				HeroPickerScale(0.85f, 0.85f, 0.85f);
				MetaMapRotation(47.29834f,270.564f,269.9854f);
				MetaMapScale(0.4f, 0.4f, 0.4f);
				PlayerColor(true);
			});
			
			// TempCitadelCage passes no animation name and points at TempCastleUpgrade1, so the
			// cage's path name is unrelated to its building's.
			Define("TempCitadelCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempCastleUpgrade1");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(310f, 0f, 180f);
				HeroPickerRotation(270f, 180f, 0f);
				HeroPickerScale(0.85f, 0.85f, 0.85f);
				MetaMapRotation(359.8394f,359.7231f,182.6868f);
				MetaMapScale(0.4f, 0.4f, 0.4f);
				PlayerColor(true);
			});

			// Fortress does not match its cage: it uses CanonicalRotation(320, 180, 0),
			// HeroPickerRotation(0, 180, 0) and a 0.5 picker scale, while FortressCage copies
			// TempCitadel's rotations and its 0.85 scale.
			Define("Fortress", delegate(FUnit item){
				AnimDef("DestructableBuildingLarge");
				Base("Prefabs/Buildings/Fortress");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				HeroPickerScale(0.5f, 0.5f, 0.5f);
				MetaMapRotation(56.81496f,270.4477f,270.3643f);
				MetaMapScale(0.4f, 0.4f, 0.4f);
				PlayerColor(true);
			});
			
			// FortressCage differs from TempCitadelCage only in its Base path, TempCastleUpgrade2,
			// and in its metamap rotation.
			Define("FortressCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempCastleUpgrade2");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(310f, 0f, 180f);
				HeroPickerRotation(270f, 180f, 0f);
				HeroPickerScale(0.85f, 0.85f, 0.85f);
				MetaMapRotation(359.4976f,0.6863429f,179.3936f);
				MetaMapScale(0.4f, 0.4f, 0.4f);
				PlayerColor(true);
			});

			// Barracks uses the DestructableBuilding animation name, which the houses, Barn01 and
			// the in-game GoldMine and Warehouse also pass. Its metamap pair, (59, 261, 266) at
			// 0.5, is passed unchanged by BarracksCage, FarmCage and TempSawMillCage.
			Define("Barracks", delegate(FUnit item){
				AnimDef("DestructableBuilding");
				Base("Prefabs/Buildings/Barracks");
				Anchor(0f, 0f);
				CanonicalSize(19f, 19f);
				CanonicalRotation(0f, 180f, 0f);
				MetaMapRotation(59f, 261f, 266f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});
			
			// BarracksCage matches Barracks call for call except for its animation name and Base
			// path.
			Define("BarracksCage", delegate(FUnit item){
				AnimDef("BarracksCage");
				Base("Prefabs/Buildings/BarracksCage");
				Anchor(0f, 0f);
				CanonicalSize(19f, 19f);
				CanonicalRotation(0f, 180f, 0f);
				MetaMapRotation(59f, 261f, 266f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});

			// TempStable, TempArcheryRange and TempStorehouse use the smallest coloured building
			// body here: Base, Anchor(0, -2), a 20 by 20 size and PlayerColor, with no rotation or
			// metamap values.
			Define("TempStable", delegate(FUnit item){
				Base("Prefabs/Buildings/TempStable");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				PlayerColor(true);
			});
			
			Define("TempArcheryRange", delegate(FUnit item){
				Base("Prefabs/Buildings/TempArcheryRange");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				PlayerColor(true);
			});
			
			Define("TempStorehouse", delegate(FUnit item){
				Base("Prefabs/Buildings/TempStorehouse");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				PlayerColor(true);
			});
			
			// TempTradePost is that same minimal building body plus an animation name of its own.
			Define("TempTradePost", delegate(FUnit item){
				AnimDef("TempTradePost");
				Base("Prefabs/Buildings/TempTradePost");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				PlayerColor(true);
			});

			// Farm introduces the pair CanonicalRotation(30, 325, 345) with HeroPickerRotation(0,
			// 310, 0), which FarmCage, the metamap buildings and most later Cage entries repeat.
			// Its own metamap values, (48, 265, 265) at 0.5, are not shared with its cage.
			Define("Farm", delegate(FUnit item){
				AnimDef("Farm");
				Base("Prefabs/Buildings/Farm");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(48f,265f,265f);
				MetaMapScale(0.5f,0.5f,0.5f);
				PlayerColor(true);
			});
			
			// FarmCage takes Farm's anchor, size and rotations but uses the Barracks metamap
			// rotation (59, 261, 266).
			Define("FarmCage", delegate(FUnit item){
				AnimDef("FarmCage");
				Base("Prefabs/Buildings/FarmCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(59f, 261f, 266f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});
			
			// TempGranary sits at Anchor(0, -1) with a canonical and a picker rotation.
			// TempGranaryFull drops both and moves to -2, and Barn01 below points at the same
			// TempGranary path with different values.
			Define("TempGranary", delegate(FUnit item){
				Base("Prefabs/Buildings/TempGranary");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				PlayerColor(true);
			});
			
			Define("TempGranaryFull", delegate(FUnit item){
				Base("Prefabs/Buildings/TempGranaryFull");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				PlayerColor(true);
			});

			// TempSawMill passes integer literals to CanonicalRotation. They convert implicitly,
			// just like the f-suffixed values elsewhere, so (330, 145, 21) passes the same values
			// as (330f, 145f, 21f). Its metamap scale is 0.7.
			Define("TempSawMill", delegate(FUnit item){
				AnimDef("TempSawMill");
				Base("Prefabs/Buildings/TempSawMill");
				Anchor(0f, -1.5f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(330, 145, 21);
				HeroPickerRotation(0f, 180f, 0f);
				MetaMapRotation(320f,82.67382f,92.70601f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});

			// The three Full entries, TempGranaryFull, TempSawMillFull and TempQuarryFull, share
			// Anchor(0, -2), a 20 by 20 size and no rotation, whatever their base building uses.
			// The sawmill and quarry ones keep their base animation names.
			Define("TempSawMillFull", delegate(FUnit item){
				AnimDef("TempSawMill");
				Base("Prefabs/Buildings/TempSawMillFull");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				PlayerColor(true);
			});
			
			// TempSawMillCage copies the sawmill's anchor and rotations but takes the Barracks
			// metamap pair.
			Define("TempSawMillCage", delegate(FUnit item){
				AnimDef("TempSawMillCage");
				Base("Prefabs/Buildings/TempSawMillCage");
				Anchor(0f, -1.5f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(330, 145, 21);
				HeroPickerRotation(0f, 180f, 0f);
				MetaMapRotation(59f, 261f, 266f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});
			
			// TempQuarry and TempQuarryCage differ only in animation name and Base path. All
			// rotations, the anchor and the metamap pair, (48, 272, 272) at 0.5, match.
			Define("TempQuarry", delegate(FUnit item){
				AnimDef("TempQuarry");
				Base("Prefabs/Buildings/TempQuarry");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320, 180, 0);
				HeroPickerRotation(0f, 180f, 0f);
				MetaMapRotation(48f,272f,272f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});
			
			// TempQuarryFull keeps the TempQuarry animation name with the Full framing.
			Define("TempQuarryFull", delegate(FUnit item){
				AnimDef("TempQuarry");
				Base("Prefabs/Buildings/TempQuarryFull");
				Anchor(0f, -2f);
				CanonicalSize(20f, 20f);
				PlayerColor(true);
			});
			
			Define("TempQuarryCage", delegate(FUnit item){
				AnimDef("TempQuarryCage");
				Base("Prefabs/Buildings/TempQuarryCage");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320, 180, 0);
				HeroPickerRotation(0f, 180f, 0f);
				MetaMapRotation(48f,272f,272f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});

			// Tower layout: Anchor(0, -1), 20 by 20, CanonicalRotation(40, 0, 0),
			// HeroPickerRotation(0, 180, 0) and HeroPickerScale 0.6. Towers vary only in animation
			// name, Base path and metamap values, and TempTower's (48, 272, 272) rotation is
			// shared with both tower cages.
			Define("TempTower", delegate(FUnit item){
				AnimDef("TempTower");
				Base("Prefabs/Buildings/TempTower");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(40f, 0f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				HeroPickerScale(0.6f, 0.6f, 0.6f);
				MetaMapRotation(48f, 272f, 272f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			// TempCatapultTower points at TowerCatapult and passes CatapultTower as its animation
			// name; FreezeTower passes the same animation name.
			Define("TempCatapultTower", delegate(FUnit item){
				AnimDef("CatapultTower");
				Base("Prefabs/Buildings/TowerCatapult");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(40f, 0f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				HeroPickerScale(0.6f, 0.6f, 0.6f);
				MetaMapRotation(306.2947f, 87.73926f, 92.3359f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			// TempCatapultTowerCage's body equals TempTowerCage's call for call, animation name
			// and Base path included. The two names configure identically until one of them is
			// edited on its own.
			Define("TempCatapultTowerCage", delegate(FUnit item){
				AnimDef("TempTowerCage");
				Base("Prefabs/Buildings/TempTowerCage");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(40f, 0f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				HeroPickerScale(0.6f, 0.6f, 0.6f);
				MetaMapRotation(48f, 272f, 272f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			// FreezeTower points at TowerMagic and passes a metamap scale of 0.25, the smallest
			// among the towers, which otherwise use 0.35.
			Define("FreezeTower", delegate(FUnit item){
				AnimDef("CatapultTower");
				Base("Prefabs/Buildings/TowerMagic");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(40f, 0f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				HeroPickerScale(0.6f, 0.6f, 0.6f);
				MetaMapRotation(312.6075f, 88.02331f, 91.96853f);
				MetaMapScale(0.25f, 0.25f, 0.25f);
				PlayerColor(true);
			});
			
			// OilTower passes the TempTower animation name and the same metamap rotation and scale
			// as TempCatapultTower.
			Define("OilTower", delegate(FUnit item){
				AnimDef("TempTower");
				Base("Prefabs/Buildings/OilTower");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(40f, 0f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				HeroPickerScale(0.6f, 0.6f, 0.6f);
				MetaMapRotation(306.2947f, 87.73926f, 92.3359f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			// TempTowerCage is the tower layout with the TempTowerCage animation name and path and
			// TempTower's metamap values.
			Define("TempTowerCage", delegate(FUnit item){
				AnimDef("TempTowerCage");
				Base("Prefabs/Buildings/TempTowerCage");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(40f, 0f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				HeroPickerScale(0.6f, 0.6f, 0.6f);
				MetaMapRotation(48f, 272f, 272f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			// Shrine layout, shared by ShrineCage, Sanctum, SanctumCage and later by
			// Fountain02Cage and CorruptTown: Anchor(0, -1), 20 by 20, CanonicalRotation(320, 180,
			// 0) and HeroPickerRotation(0, 180, 0). In these blocks PlayerColor is called before
			// the metamap pair.
			Define("Shrine", delegate(FUnit item){
				Base("Prefabs/Buildings/Shrine");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				PlayerColor(true);
				MetaMapRotation(295.4182f,90.00001f,89.29826f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
			});
			
			// ShrineCage, SanctumShrineCage, SanctumCage and Fountain02Cage all point at the
			// SanctumShrineCage path.
			Define("ShrineCage", delegate(FUnit item){
				Base("Prefabs/Buildings/SanctumShrineCage");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				PlayerColor(true);
				MetaMapRotation(61.3262f,270f,269.2982f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
			});
			
			// SanctumShrineCage is the only one of these that passes an animation name, and it has
			// no metamap pair.
			Define("SanctumShrineCage", delegate(FUnit item){
				AnimDef("SanctumShrineCage");
				Base("Prefabs/Buildings/SanctumShrineCage");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				PlayerColor(true);
			});
			
			// Sanctum differs from Shrine only in its Base path and metamap rotation.
			Define("Sanctum", delegate(FUnit item){
				Base("Prefabs/Buildings/Sanctum");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				PlayerColor(true);
				MetaMapRotation(297.1748f,269.9999f,269.2984f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
			});
			
			Define("SanctumCage", delegate(FUnit item){
				Base("Prefabs/Buildings/SanctumShrineCage");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				PlayerColor(true);
				MetaMapRotation(90f,0.7018163f,0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
			});

			// Corrupted buildings call PlayerColor right after Base. CorruptedSpire uses the -3
			// anchor with a 20 by 20 size and the CorruptedDestructableBuildingLarge animation
			// name, which CorruptedBladedSpire shares.
			Define("CorruptedSpire", delegate(FUnit item){
				AnimDef("CorruptedDestructableBuildingLarge");
				Base("Prefabs/Buildings/CorruptedSpire");
				PlayerColor(true);
				Anchor(0f, -3f);
				CanonicalSize(20f, 20f);
				
				MetaMapRotation(59.92466f,258.8011f,259.4841f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
			});
			
			// CorruptedBladedSpire is one of two entries with a non-zero anchor x, 0.4 here;
			// LuckySupply passes -0.25. Its picker rotation is all zeros, and its picker scale is
			// 0.5.
			Define("CorruptedBladedSpire", delegate(FUnit item){
				AnimDef("CorruptedDestructableBuildingLarge");
				Base("Prefabs/Buildings/CorruptedBladedSpire");
				PlayerColor(true);
				Anchor(0.4f, -2.8f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(30f, 330f, 345f);
				HeroPickerRotation(0f, 0f, 0f);
				HeroPickerScale(0.5f, 0.5f, 0.5f);
			});
			
			// CorruptedTower follows the tower anchor and rotations without the picker scale, and
			// passes the metamap pair (90, 0, 0) at 0.7.
			Define("CorruptedTower", delegate(FUnit item){
				AnimDef("CorruptedDestructableBuilding");
				Base("Prefabs/Buildings/CorruptedTower");
				PlayerColor(true);
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(40f, 0f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				
				MetaMapRotation(90f,0f,0f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
			});
			
			// CorruptedTowerCage and CorruptedFireTower keep CorruptedTower's framing but pass no
			// metamap pair.
			Define("CorruptedTowerCage", delegate(FUnit item){
				AnimDef("CorruptedTowerCage");
				Base("Prefabs/Buildings/CorruptedTowerCage");
				PlayerColor(true);
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(40f, 0f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
			});
			
			Define("CorruptedFireTower", delegate(FUnit item){
				AnimDef("CorruptedFireTower");
				Base("Prefabs/Buildings/CorruptedFireTower");
				PlayerColor(true);
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(40f, 0f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
			});
			
			// Corrupted structure layout, repeated from here to CorruptedFarmCage: Anchor(0, -32),
			// a 76 by 76 size and CanonicalRotation(0, 180, 0), with PlayerColor. The critters
			// further down share the -32 anchor and 76 size but not the rotation or colour.
			Define("CorruptedShrine", delegate(FUnit item){
				AnimDef("CorruptedDestructableBuilding");
				Base("Prefabs/Buildings/CorruptedShrine");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			Define("CorruptedShrineCage", delegate(FUnit item){
				AnimDef("CorruptedShrineCage");
				Base("Prefabs/Buildings/CorruptedShrineCage");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			// CorruptedCrucible points at TempCrucible, and CorruptedPrison at a path under
			// Prefabs/World. Neither passes an animation name.
			Define("CorruptedCrucible", delegate(FUnit item){
				Base("Prefabs/Buildings/TempCrucible");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			Define("CorruptedPrison", delegate(FUnit item){
				Base("Prefabs/World/Prison");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			// CorruptedForge, CorruptedRange and CorruptedFarm share CorruptedDestructableBuilding
			// with CorruptedShrine and CorruptedTower, while their cages pass cage animation names
			// of their own.
			Define("CorruptedForge", delegate(FUnit item){
				AnimDef("CorruptedDestructableBuilding");
				Base("Prefabs/Buildings/CorruptedForge");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			Define("CorruptedForgeCage", delegate(FUnit item){
				AnimDef("CorruptedForgeCage");
				Base("Prefabs/Buildings/CorruptedForgeCage");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			Define("CorruptedRange", delegate(FUnit item){
				AnimDef("CorruptedDestructableBuilding");
				Base("Prefabs/Buildings/CorruptedRange");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			Define("CorruptedRangeCage", delegate(FUnit item){
				AnimDef("CorruptedRangeCage");
				Base("Prefabs/Buildings/CorruptedRangeCage");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			// CorruptedGraveyard1 and its cage each pass animation names that match their paths.
			Define("CorruptedGraveyard1", delegate(FUnit item){
				AnimDef("CorruptedGraveyard1");
				Base("Prefabs/Buildings/CorruptedGraveyard1");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			Define("CorruptedGraveyard1Cage", delegate(FUnit item){
				AnimDef("CorruptedGraveyard1Cage");
				Base("Prefabs/Buildings/CorruptedGraveyard1Cage");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			// CorruptedSpireCage uses the -32 anchor and 76 size of this block, not
			// CorruptedSpire's -3 and 20.
			Define("CorruptedSpireCage", delegate(FUnit item){
				AnimDef("CorruptedSpireCage");
				Base("Prefabs/Buildings/CorruptedSpireCage");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			// CorruptedSawmill passes TempSawMill, the animation name of the ordinary sawmill,
			// which is also passed by TempSawMillFull.
			Define("CorruptedSawmill", delegate(FUnit item){
				AnimDef("TempSawMill");
				Base("Prefabs/Buildings/CorruptedSawmill");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			// CorruptedSawmillCage points at the same Base path as CorruptedSawmill and passes the
			// CorruptedForgeCage animation name, so the sawmill and its cage differ only in that
			// animation name.
			Define("CorruptedSawmillCage", delegate(FUnit item){
				AnimDef("CorruptedForgeCage");
				Base("Prefabs/Buildings/CorruptedSawmill");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			// CorruptedQuarry passes the CorruptedGraveyard1 animation name, and
			// CorruptedQuarryCage's body equals CorruptedGraveyard1Cage's call for call.
			Define("CorruptedQuarry", delegate(FUnit item){
				AnimDef("CorruptedGraveyard1");
				Base("Prefabs/Buildings/CorruptedQuarry");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			Define("CorruptedQuarryCage", delegate(FUnit item){
				AnimDef("CorruptedGraveyard1Cage");
				Base("Prefabs/Buildings/CorruptedGraveyard1Cage");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			Define("CorruptedFarm", delegate(FUnit item){
				AnimDef("CorruptedDestructableBuilding");
				Base("Prefabs/Buildings/CorruptedFarm");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});
			
			// CorruptedFarmCage likewise equals CorruptedShrineCage call for call, animation name
			// and Base path included.
			Define("CorruptedFarmCage", delegate(FUnit item){
				AnimDef("CorruptedShrineCage");
				Base("Prefabs/Buildings/CorruptedShrineCage");
				PlayerColor(true);
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(0f, 180f, 0f);
			});

			// Critter layout: an animation name, a Base path under Prefabs/Units, Anchor(0, -32)
			// and a 76 by 76 size, with no rotation and no PlayerColor. Rabbit's path ends in
			// Rabbit1 rather than its own name.
			Define("Sheep", delegate(FUnit item){
				AnimDef("Sheep");
				Base("Prefabs/Units/Sheep");
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
			});
			
			Define("Rabbit", delegate(FUnit item){
				AnimDef("Rabbit");
				Base("Prefabs/Units/Rabbit1");
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
			});

			// Bird01 and Bird02 share the Bird animation name and differ only in their Base path,
			// Bird1 against Bird2.
			Define("Bird01", delegate(FUnit item){
				AnimDef("Bird");
				Base("Prefabs/Units/Bird1");
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
			});
			
			Define("Bird02", delegate(FUnit item){
				AnimDef("Bird");
				Base("Prefabs/Units/Bird2");
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
			});

			// Fish matches the other critters, with an animation name equal to its Define name.
			Define("Fish", delegate(FUnit item){
				AnimDef("Fish");
				Base("Prefabs/Units/Fish");
				Anchor(0f, -32f);
				CanonicalSize(76f, 76f);
			});
			
			// HealthOrb passes only a path under Prefabs/Objects, a zero anchor and the 13 by 13
			// unit size.
			Define("HealthOrb", delegate(FUnit item){
				Base("Prefabs/Objects/HealthOrb");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			// Supply layout: Anchor(0, 0), 76 by 76, CanonicalRotation(320, 180, 0) and
			// HeroPickerRotation(0, 180, 0), with no animation name and no colour. The five plain
			// supplies differ only in their Base path.
			Define("FoodSupply", delegate(FUnit item){
				Base("Prefabs/World/FoodSupply");
				Anchor(0f, 0f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
			});
			
			Define("WoodSupply", delegate(FUnit item){
				Base("Prefabs/World/WoodSupply");
				Anchor(0f, 0f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
			});
			
			Define("StoneSupply", delegate(FUnit item){
				Base("Prefabs/World/StoneSupply");
				Anchor(0f, 0f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
			});
			
			Define("PowerSupply", delegate(FUnit item){
				Base("Prefabs/World/PowerSupply");
				Anchor(0f, 0f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
			});
			
			Define("SoulsSupply", delegate(FUnit item){
				Base("Prefabs/World/SoulsSupply");
				Anchor(0f, 0f);
				CanonicalSize(76f, 76f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
			});
			
			// LuckySupply differs from the other supplies in two places: a 101 by 101 size and an
			// anchor x of -0.25. Together with CorruptedBladedSpire's 0.4, these are the only
			// non-zero anchor x values in the method.
			Define("LuckySupply", delegate(FUnit item){
				Base("Prefabs/World/LuckySupply");
				Anchor(-0.25f, 0f);
				CanonicalSize(101f, 101f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
			});

			// Tree01 to Tree06 call Base before AnimDef, the reverse of the order most entries
			// use, and pass WoodCollectionSite, which TreeHarvest01 also passes. Tree07 to Tree12
			// pass no animation name at all.
			Define("Tree01", delegate(FUnit item){
				Base("Prefabs/World/Tree01");
				AnimDef("WoodCollectionSite");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});

			Define("Tree02", delegate(FUnit item){
				Base("Prefabs/World/Tree02");
				AnimDef("WoodCollectionSite");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Tree03", delegate(FUnit item){
				Base("Prefabs/World/Tree03");
				AnimDef("WoodCollectionSite");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Tree04", delegate(FUnit item){
				Base("Prefabs/World/Tree04");
				AnimDef("WoodCollectionSite");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Tree05", delegate(FUnit item){
				Base("Prefabs/World/Tree05");
				AnimDef("WoodCollectionSite");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Tree06", delegate(FUnit item){
				Base("Prefabs/World/Tree06");
				AnimDef("WoodCollectionSite");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			// From here through Crater03, the scenery entries pass only Base, Anchor(0, 0) and a
			// 20 by 20 size, so the Base path alone tells them apart.
			Define("Tree07", delegate(FUnit item){
				Base("Prefabs/World/Tree07");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Tree08", delegate(FUnit item){
				Base("Prefabs/World/Tree08");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Tree09", delegate(FUnit item){
				Base("Prefabs/World/Tree09");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Tree10", delegate(FUnit item){
				Base("Prefabs/World/Tree10");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Tree11", delegate(FUnit item){
				Base("Prefabs/World/Tree11");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Tree12", delegate(FUnit item){
				Base("Prefabs/World/Tree12");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			// Foliage01 to Foliage04 follow the plain scenery layout, and their path names match
			// their Define names one to one.
			Define("Foliage01", delegate(FUnit item){
				Base("Prefabs/World/Foliage01");				
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Foliage02", delegate(FUnit item){
				Base("Prefabs/World/Foliage02");				
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Foliage03", delegate(FUnit item){
				Base("Prefabs/World/Foliage03");				
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Foliage04", delegate(FUnit item){
				Base("Prefabs/World/Foliage04");				
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});

			// RockFoliage 01 to 03 and LogFoliage 01 to 04 use the same plain scenery layout, with
			// their names carried into the path.
			Define("RockFoliage01", delegate(FUnit item){
				Base("Prefabs/World/RockFoliage01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("RockFoliage02", delegate(FUnit item){
				Base("Prefabs/World/RockFoliage02");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});

			Define("RockFoliage03", delegate(FUnit item){
				Base("Prefabs/World/RockFoliage03");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("LogFoliage01", delegate(FUnit item){
				Base("Prefabs/World/LogFoliage01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("LogFoliage02", delegate(FUnit item){
				Base("Prefabs/World/LogFoliage02");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("LogFoliage03", delegate(FUnit item){
				Base("Prefabs/World/LogFoliage03");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});

			Define("LogFoliage04", delegate(FUnit item){
				Base("Prefabs/World/LogFoliage04");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			// The DeadTree numbers map to differently named paths: 01 to DeadTree, 02 to
			// DeadTreeLog and 03 to DeadTreeStump.
			Define("DeadTree01", delegate(FUnit item){
				Base("Prefabs/World/DeadTree");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("DeadTree02", delegate(FUnit item){
				Base("Prefabs/World/DeadTreeLog");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("DeadTree03", delegate(FUnit item){
				Base("Prefabs/World/DeadTreeStump");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			// Rock01 to Rock07 map to RealmRock01 to RealmRock07, with the number carried over
			// unchanged.
			Define("Rock01", delegate(FUnit item){
				Base("Prefabs/World/RealmRock01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Rock02", delegate(FUnit item){
				Base("Prefabs/World/RealmRock02");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Rock03", delegate(FUnit item){
				Base("Prefabs/World/RealmRock03");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Rock04", delegate(FUnit item){
				Base("Prefabs/World/RealmRock04");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Rock05", delegate(FUnit item){
				Base("Prefabs/World/RealmRock05");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Rock06", delegate(FUnit item){
				Base("Prefabs/World/RealmRock06");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Rock07", delegate(FUnit item){
				Base("Prefabs/World/RealmRock07");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			// RockGroup and RockForm entries keep their names in their paths.
			Define("RockGroup01", delegate(FUnit item){
				Base("Prefabs/World/RockGroup01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("RockGroup02", delegate(FUnit item){
				Base("Prefabs/World/RockGroup02");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("RockGroup03", delegate(FUnit item){
				Base("Prefabs/World/RockGroup03");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("RockForm01", delegate(FUnit item){
				Base("Prefabs/World/RockForm01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("RockForm02", delegate(FUnit item){
				Base("Prefabs/World/RockForm02");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});

			// Define names in this run mix two prefixes, CorruptedRock and CorruptedRockForm
			// against CorruptRockGroup, while every path uses CorruptRock. No single rule rebuilds
			// the Define name from the path.
			Define("CorruptedRock01", delegate(FUnit item){
				Base("Prefabs/World/CorruptRock01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptedRock02", delegate(FUnit item){
				Base("Prefabs/World/CorruptRock02");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptedRock03", delegate(FUnit item){
				Base("Prefabs/World/CorruptRock03");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptedRock04", delegate(FUnit item){
				Base("Prefabs/World/CorruptRock04");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptedRock05", delegate(FUnit item){
				Base("Prefabs/World/CorruptRock05");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptRockGroup01", delegate(FUnit item){
				Base("Prefabs/World/CorruptRockGroup01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptRockGroup02", delegate(FUnit item){
				Base("Prefabs/World/CorruptRockGroup02");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptRockGroup03", delegate(FUnit item){
				Base("Prefabs/World/CorruptRockGroup03");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptRockGroup04", delegate(FUnit item){
				Base("Prefabs/World/CorruptRockGroup04");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptedRockForm01", delegate(FUnit item){
				Base("Prefabs/World/CorruptRockForm01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("CorruptedRockForm02", delegate(FUnit item){
				Base("Prefabs/World/CorruptRockForm02");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			// Crater01 to Crater03 point at CorruptHole01 to CorruptHole03.
			Define("Crater01", delegate(FUnit item){
				Base("Prefabs/World/CorruptHole01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});

			Define("Crater02", delegate(FUnit item){
				Base("Prefabs/World/CorruptHole02");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			Define("Crater03", delegate(FUnit item){
				Base("Prefabs/World/CorruptHole03");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});

			// Fire01 points at an FX path but uses the 20 by 20 scenery size, not the 30 by 30
			// that the other FX entries with a size pass.
			Define("Fire01", delegate(FUnit item){
				Base("Prefabs/FX/FXBuildingDestructionFire");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});
			
			// TempBase passes an 11 by 11 size and CanonicalRotation(130, 0, 0), values no other
			// entry passes.
			Define("TempBase", delegate(FUnit item){
				Base("Prefabs/World/TempBase");
				Anchor(0f, 0f);
				CanonicalSize(11f, 11f);
				CanonicalRotation(130f, 0f, 0f);
			});

			// TempGrass01 and TempLake01 point at Grass01 and Lake01 with the plain scenery
			// layout.
			Define("TempGrass01", delegate(FUnit item){
				Base("Prefabs/World/Grass01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});

			Define("TempLake01", delegate(FUnit item){
				Base("Prefabs/World/Lake01");
				Anchor(0f, 0f);
				CanonicalSize(20f, 20f);
			});

			// TempTotem's path is under Prefabs/Units, yet it passes no animation name or colour,
			// only a zero anchor and the 13 by 13 unit size.
			Define("TempTotem", delegate(FUnit item){
				Base("Prefabs/Units/TempTotem");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});

			// Each Harvest entry pairs with a Remains entry that keeps its anchor, size and
			// rotation but drops the animation name. The berries use 14 by 14 with
			// CanonicalRotation(-90, 0, 0), while the tree and rock pairs use 13 by 13 and no
			// rotation.
			Define("BerriesHarvest01", delegate(FUnit item){
				AnimDef("FoodCollectionSite");
				Base("Prefabs/World/BerriesHarvest01");
				Anchor(0f, 0f);
				CanonicalSize(14f, 14f);
				CanonicalRotation(-90f, 0f, 0f);
			});
			
			Define("BerriesRemains01", delegate(FUnit item){
				Base("Prefabs/World/BerriesHarvest01Remains");
				Anchor(0f, 0f);
				CanonicalSize(14f, 14f);
				CanonicalRotation(-90f, 0f, 0f);
			});

			// TreeHarvest01 passes WoodCollectionSite like Tree01 to Tree06, and RockHarvest01
			// passes StoneCollectionSite. Each Remains path is its harvest path with Remains
			// appended.
			Define("TreeHarvest01", delegate(FUnit item){
				AnimDef("WoodCollectionSite");
				Base("Prefabs/World/TreeHarvest01");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			Define("TreeRemains01", delegate(FUnit item){
				Base("Prefabs/World/TreeHarvest01Remains");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			Define("RockHarvest01", delegate(FUnit item){
				AnimDef("StoneCollectionSite");
				Base("Prefabs/World/RockHarvest01");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			Define("RockRemains01", delegate(FUnit item){
				Base("Prefabs/World/RockHarvest01Remains");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});

			// House01N to House01NW are eight compass-suffixed entries with one body: the MetaTown
			// path, a zero anchor, 13 by 13, metamap scale 0.7 and PlayerColor. Only
			// MetaMapRotation changes between them, so a new direction means copying this block
			// and setting that one triple.
			Define("House01N", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaTown");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(90f,1.313329f,0f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});

			Define("House01NE", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaTown");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(26.44531f,90.66447f,88.99378f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});
			
			Define("House01E", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaTown");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(0.1930744f,90.59495f,88.69987f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});
			
			Define("House01SE", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaTown");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(309.0578f,90.94421f,87.96467f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});
			
			Define("House01S", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaTown");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(270f,179.6937f,0f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});
			
			Define("House01SW", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaTown");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(325.1868f,269.2753f,269.1116f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});
			
			Define("House01W", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaTown");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(0.1365151f,269.405f,268.6964f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});
			
			Define("House01NW", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaTown");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(30.77755f,269.3077f,268.3436f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});
			
			// CorruptedHouse matches the house framing but passes no PlayerColor.
			Define("CorruptedHouse", delegate(FUnit item){
				Base("Prefabs/Buildings/CorruptedHouse");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(48.59585f,269.1004f,268.0231f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
			});
			
			// House01Cage and Barn01Cage take TempBuildSite02's framing and add a 0.3 metamap
			// scale. Their metamap rotations differ only in the first component, 32 against 5.
			Define("House01Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, 1f);
				CanonicalSize(17f, 17f);
				CanonicalRotation(-50f, 180f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
			});

			// House01 to House04 pass DestructableBuilding with their TempHouse paths. Only
			// House01 adds a metamap pair, (309.0578, 90, 90) at 0.7.
			Define("House01", delegate(FUnit item){
				AnimDef("DestructableBuilding");
				Base("Prefabs/Buildings/TempHouse01");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(309.0578f, 90f, 90f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});

			Define("House02", delegate(FUnit item){
				AnimDef("DestructableBuilding");
				Base("Prefabs/Buildings/TempHouse02");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			Define("House03", delegate(FUnit item){
				AnimDef("DestructableBuilding");
				Base("Prefabs/Buildings/TempHouse03");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			Define("House04", delegate(FUnit item){
				AnimDef("DestructableBuilding");
				Base("Prefabs/Buildings/TempHouse04");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// Barn01 points at the TempGranary path but uses the house framing, a zero anchor and
			// 13 by 13, rather than TempGranary's values.
			Define("Barn01", delegate(FUnit item){
				AnimDef("DestructableBuilding");
				Base("Prefabs/Buildings/TempGranary");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				MetaMapRotation(274.9999f,89.76095f,89.99989f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
				PlayerColor(true);
			});
			
			Define("Barn01Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, 1f);
				CanonicalSize(17f, 17f);
				CanonicalRotation(-50f, 180f, 0f);
				MetaMapRotation(5f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
			});

			// The _InGame entries pass no CanonicalSize, only a path, Anchor(0, -1) and
			// PlayerColor. GoldMine_InGame and Warehouse_InGame add DestructableBuilding, and the
			// two wells add nothing.
			Define("ManaWell_InGame", delegate(FUnit item){
				Base("Prefabs/Buildings/ManaWell");
				Anchor(0f, -1f);
				PlayerColor(true);
			});
			
			Define("WaterWell_InGame", delegate(FUnit item){
				Base("Prefabs/Buildings/WaterWell");
				Anchor(0f, -1f);
				PlayerColor(true);
			});
			
			Define("GoldMine_InGame", delegate(FUnit item){
				AnimDef("DestructableBuilding");
				Base("Prefabs/Buildings/GoldMine");
				Anchor(0f, -1f);
				PlayerColor(true);
			});
			
			Define("Warehouse_InGame", delegate(FUnit item){
				AnimDef("DestructableBuilding");
				Base("Prefabs/Buildings/Warehouse");
				Anchor(0f, -1f);
				PlayerColor(true);
			});
			
			// FVPBoat and FVPBoatNorthWest pass no anchor or size, only an animation name, a path
			// and the metamap pair, and they differ only in MetaMapRotation.
			Define("FVPBoat", delegate(FUnit item){
				AnimDef("FVPBoat");
				Base("Prefabs/MetaMap/FVPBoat01");
				MetaMapRotation(30f, 277f, 273f);
				MetaMapScale(0.8f, 0.8f, 0.8f);
			});
			
			Define("FVPBoatNorthWest", delegate(FUnit item){
				AnimDef("FVPBoat");
				Base("Prefabs/MetaMap/FVPBoat01");
				MetaMapRotation(278.2433f,113.7496f,71.57166f);
				MetaMapScale(0.8f, 0.8f, 0.8f);
			});
			
			// InvisibleFVPBoat points at FVPBoat rather than FVPBoat01 and passes zero for all
			// three MetaMapScale components, the only zero scale in the method.
			Define("InvisibleFVPBoat", delegate(FUnit item){
				Base("Prefabs/MetaMap/FVPBoat");
				MetaMapScale(0f,0f,0f);
			});
			
			// Stall01 points at Stall01, but Stall02 to Stall04 point at MarketStall1 to
			// MarketStall3, so each path number is the Define number minus one; Stall03, for
			// example, gives MarketStall2.
			Define("Stall01", delegate(FUnit item){
				Base("Prefabs/World/Stall01");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			Define("Stall02", delegate(FUnit item){
				Base("Prefabs/World/MarketStall1");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			Define("Stall03", delegate(FUnit item){
				Base("Prefabs/World/MarketStall2");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			Define("Stall04", delegate(FUnit item){
				Base("Prefabs/World/MarketStall3");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				PlayerColor(true);
			});
			
			// Cart01 and Cart02 keep their names in the path, while Cart03 points at MarketCart.
			// Unlike the stalls, no cart calls PlayerColor.
			Define("Cart01", delegate(FUnit item){
				Base("Prefabs/World/Cart01");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});

			Define("Cart02", delegate(FUnit item){
				Base("Prefabs/World/Cart02");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});

			Define("Cart03", delegate(FUnit item){
				Base("Prefabs/World/MarketCart");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});

			// Fountain01 and Fountain02 share the plain prop layout, and only Fountain02 adds a
			// metamap pair, (300, 90, 90) at 0.3.
			Define("Fountain01", delegate(FUnit item){
				Base("Prefabs/World/Fountain01");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});			

			Define("Fountain02", delegate(FUnit item){
				Base("Prefabs/World/Fountain02");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
				
				MetaMapRotation(300f,90f,90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
			});
			
			// Fountain02Cage uses the shrine layout and the SanctumShrineCage path, not
			// Fountain02's prop layout. Its metamap pair, (60, 270, 270) at 0.7, is the same pair
			// CorruptTown passes.
			Define("Fountain02Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/SanctumShrineCage");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				PlayerColor(true);
				MetaMapRotation(60f,270f,270f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
			});

			// SignPost01, Well01 and the two roadblocks pass no colour call, only a zero anchor
			// and a 13 by 13 size.
			Define("SignPost01", delegate(FUnit item){
				Base("Prefabs/World/SignPost");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			Define("Well01", delegate(FUnit item){
				Base("Prefabs/World/Well01");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			Define("RoadblockX", delegate(FUnit item){
				Base("Prefabs/World/RoadblockX");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			Define("RoadblockZ", delegate(FUnit item){
				Base("Prefabs/World/RoadblockZ");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			// Gate and wall entries pass no anchor or size. GateX, GateZ, CorruptedGateX and
			// CorruptedGateZ share the Gate animation name, and the X and Z suffixes select
			// separate paths, so each axis is its own entry.
			Define("GateX", delegate(FUnit item){
				AnimDef("Gate");
				Base("Prefabs/Buildings/TempWallGateX");
			});
			
			Define("GateZ", delegate(FUnit item){
				AnimDef("Gate");
				Base("Prefabs/Buildings/TempWallGateZ");
			});
			
			// Wall pieces pass nothing but a Base path.
			Define("Wall", delegate(FUnit item){
				Base("Prefabs/Buildings/TempWall");
			});
			
			Define("WallLong1", delegate(FUnit item){
				Base("Prefabs/Buildings/TempWallLong1");
			});
			
			Define("WallLong2", delegate(FUnit item){
				Base("Prefabs/Buildings/TempWallLong2");
			});
			
			Define("WallCurve", delegate(FUnit item){
				Base("Prefabs/Buildings/TempWallCurve");
			});
			
			Define("WallTower", delegate(FUnit item){
				Base("Prefabs/Buildings/TempWallTower");
			});

			// The corrupted gates and walls mirror the plain ones, using TempCorrupted paths.
			Define("CorruptedGateX", delegate(FUnit item){
				AnimDef("Gate");
				Base("Prefabs/Buildings/TempCorruptedWallGateX");
			});
			
			Define("CorruptedGateZ", delegate(FUnit item){
				AnimDef("Gate");
				Base("Prefabs/Buildings/TempCorruptedWallGateZ");
			});
			
			Define("CorruptedWall", delegate(FUnit item){
				Base("Prefabs/Buildings/TempCorruptedWall");
			});
			
			Define("CorruptedWallCurve", delegate(FUnit item){
				Base("Prefabs/Buildings/TempCorruptedWallCurve");
			});
			
			Define("CorruptedWallTower", delegate(FUnit item){
				Base("Prefabs/Buildings/TempCorruptedWallTower");
			});
			
			// Fence entries pass only a path under Prefabs/Objects/Fences; each combination of A
			// or B, straight or diagonal, and middle or end piece gets its own name.
			Define("FenceA", delegate(FUnit item){
				Base("Prefabs/Objects/Fences/FenceStraight_A");
			});

			Define("FenceB", delegate(FUnit item){
				Base("Prefabs/Objects/Fences/FenceStraight_B");
			});

			Define("FenceEndA", delegate(FUnit item){
				Base("Prefabs/Objects/Fences/FenceStraight_End_A");
			});
			
			Define("FenceEndB", delegate(FUnit item){
				Base("Prefabs/Objects/Fences/FenceStraight_End_B");
			});

			Define("DiagonalFenceA", delegate(FUnit item){
				Base("Prefabs/Objects/Fences/FenceDiagonal_A");
			});
			
			Define("DiagonalFenceB", delegate(FUnit item){
				Base("Prefabs/Objects/Fences/FenceDiagonal_B");
			});
			
			Define("DiagonalFenceEndA", delegate(FUnit item){
				Base("Prefabs/Objects/Fences/FenceDiagonal_End_A");
			});
			
			Define("DiagonalFenceEndB", delegate(FUnit item){
				Base("Prefabs/Objects/Fences/FenceDiagonal_End_B");
			});

			// Pre-game slot entries: HeroSlot points at VSProps with a 10 by 10 size, and the
			// other slots point at paths of their own name with 13 by 13.
			Define("HeroSlot", delegate(FUnit item){
				Base("Prefabs/PreGame/VSProps");
				Anchor(0f, 0f);
				CanonicalSize(10f, 10f);
			});
			
			Define("EmptySlot", delegate(FUnit item){
				Base("Prefabs/PreGame/EmptySlot");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			Define("LockedEmptySlot", delegate(FUnit item){
				Base("Prefabs/PreGame/LockedEmptySlot");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			Define("EmptyAmbassadorSlot", delegate(FUnit item){
				Base("Prefabs/PreGame/EmptyAmbassadorSlot");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});
			
			// EditorSphere uses the same zero anchor and 13 by 13 size as the slots.
			Define("EditorSphere", delegate(FUnit item){
				Base("Prefabs/Objects/EditorSphere");
				Anchor(0f, 0f);
				CanonicalSize(13f, 13f);
			});

			// Power effect entries pass only a path under Prefabs/FX, so none of them has an
			// anchor, size or colour here.
			Define("PowerWaterBlastRing", delegate(FUnit item){
				Base("Prefabs/FX/FXWaterBlastRing");
			});
			
			Define("PowerEarthBlastRing", delegate(FUnit item){
				Base("Prefabs/FX/FXEarthBlastRing");
			});
			
			Define("PowerFireBlastRing", delegate(FUnit item){
				Base("Prefabs/FX/FXFireBlastRing");
			});
			
			Define("PowerWaterVortex", delegate(FUnit item){
				Base("Prefabs/FX/FXWaterSplashBall");
			});
			
			// PowerEarthSpikes and PowerFireVortex add an animation name after Base, while
			// PowerWaterVortex, pointing at FXWaterSplashBall, passes none.
			Define("PowerEarthSpikes", delegate(FUnit item){
				Base("Prefabs/FX/FXPowerRockSpikes");
				AnimDef("PowerEarthSpikes");
			});
			
			Define("PowerFireVortex", delegate(FUnit item){
				Base("Prefabs/FX/FXPowerFlameVortex");
				AnimDef("PowerFireVortex");
			});
			
			// The three AOE entries pass only their element-named FX path.
			Define("WaterAOE", delegate(FUnit item){
				Base("Prefabs/FX/FXWaterAOE");
			});
			
			Define("EarthAOE", delegate(FUnit item){
				Base("Prefabs/FX/FXEarthAOE");
			});
			
			Define("FireAOE", delegate(FUnit item){
				Base("Prefabs/FX/FXFireAOE");
			});
			
			// SPCStorybook sets an animation name, a path, Anchor(0, -0.25) and the metamap pair,
			// but no CanonicalSize.
			Define("SPCStorybook", delegate(FUnit item){
				AnimDef("SPCStorybook");
				
				Base("Prefabs/Metamap/MetaMapSPCStorybook");
				Anchor(0f, -0.25f);
				MetaMapRotation(79f, 56f, 57f);
				MetaMapScale(0.4f, 0.4f, 0.4f);
			});
			
			// UpgradeSign's metamap scale of 2.5 on each axis is above 1. Only the hero
			// celebration entries at the end, at 400, pass a larger metamap scale.
			Define("UpgradeSign", delegate(FUnit item){
				Base("Prefabs/Metamap/UpgradeSign");
				Anchor(0f, -0.25f);
				MetaMapRotation(293.2272f, 185.5523f, 170.2027f);
				MetaMapScale(2.5f, 2.5f, 2.5f);
			});

			// ChampionHall, GuildHall and Tavern pass no size, no canonical rotation and no
			// PlayerColor, unlike their cages.
			Define("ChampionHall", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaChampion");
				Anchor(0f, -0.25f);
				MetaMapRotation(61.01865f,90.19167f,89.3932f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
			});
			
			// Standard cage layout, repeated by TavernCage, every numbered or _U Cage entry below
			// and the unit cages at the end: the TempBuildCage path, Anchor(0, -1), 22 by 22,
			// CanonicalRotation(30, 325, 345), HeroPickerRotation(0, 310, 0), metamap (32, 90, 90)
			// at 0.3 and PlayerColor. Battleground_U1Cage keeps these values but points at
			// TempCastleCage.
			Define("ChampionHallCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("GuildHall", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaGuildhall");
				Anchor(0f, -0.25f);
				MetaMapRotation(45f, 90f, 90f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
			});
			
			// Tavern's metamap pair, rotation (0, 10, 0) at 0.4, is passed by no other entry.
			Define("Tavern", delegate(FUnit item){
				Base("Prefabs/Buildings/Tavern");
				Anchor(0f, -0.25f);
				MetaMapRotation(0f, 10f, 0f);
				MetaMapScale(0.4f, 0.4f, 0.4f);
			});
			
			Define("TavernCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// Upgrade ladder: ManaWell_1 to ManaWell_5 differ only in the _U number of the path.
			// The same body, including metamap (306.0556, 270.2906, 270) at 0.6, recurs for
			// ManaVault, WaterVault, WaterWell and GoldVault, so changing those shared values
			// means editing 25 blocks.
			Define("ManaWell_1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaWell_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("ManaWell_2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaWell_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("ManaWell_3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaWell_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("ManaWell_4", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaWell_U4");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("ManaWell_5", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaWell_U5");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			// The five ManaWell cages are identical to one another and to the standard cage.
			// Nothing in a cage body ties it to a level, so the level exists only in the Define
			// name.
			Define("ManaWell_1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ManaWell_2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ManaWell_3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ManaWell_4Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ManaWell_5Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// ManaVault_1 to _5 follow the ManaWell ladder, with MetaManaVault paths.
			Define("ManaVault_1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaVault_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("ManaVault_2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaVault_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("ManaVault_3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaVault_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("ManaVault_4", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaVault_U4");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("ManaVault_5", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaManaVault_U5");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("ManaVault_1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ManaVault_2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ManaVault_3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ManaVault_4Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ManaVault_5Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// WaterVault_1 to _5 use the same ladder values, with MetaWaterVault paths.
			Define("WaterVault_1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterVault_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterVault_2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterVault_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterVault_3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterVault_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterVault_4", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterVault_U4");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterVault_5", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterVault_U5");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterVault_1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("WaterVault_2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("WaterVault_3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("WaterVault_4Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("WaterVault_5Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// GoldMine_1 to _5 are the only ladder that adds an animation name, GoldMine. They
			// also use their own metamap rotation, (53.36601, 273.5396, 270.9993), at the common
			// 0.6 scale.
			Define("GoldMine_1", delegate(FUnit item){
				AnimDef("GoldMine");
				Base("Prefabs/Metamap/MetaGoldMine_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(53.36601f, 273.5396f, 270.9993f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldMine_2", delegate(FUnit item){
				AnimDef("GoldMine");
				Base("Prefabs/Metamap/MetaGoldMine_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(53.36601f, 273.5396f, 270.9993f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldMine_3", delegate(FUnit item){
				AnimDef("GoldMine");
				Base("Prefabs/Metamap/MetaGoldMine_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(53.36601f, 273.5396f, 270.9993f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldMine_4", delegate(FUnit item){
				AnimDef("GoldMine");
				Base("Prefabs/Metamap/MetaGoldMine_U4");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(53.36601f, 273.5396f, 270.9993f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldMine_5", delegate(FUnit item){
				AnimDef("GoldMine");
				Base("Prefabs/Metamap/MetaGoldMine_U5");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(53.36601f, 273.5396f, 270.9993f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldMine_1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("GoldMine_2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("GoldMine_3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("GoldMine_4Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("GoldMine_5Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// WaterWell_1 to _5 return to the ManaWell metamap rotation.
			Define("WaterWell_1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterWell_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterWell_2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterWell_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterWell_3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterWell_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterWell_4", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterWell_U4");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterWell_5", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaWaterWell_U5");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("WaterWell_1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("WaterWell_2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("WaterWell_3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("WaterWell_4Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("WaterWell_5Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// GoldVault_1 to _5 are the fifth ladder sharing the ManaWell rotation and scale.
			Define("GoldVault_1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaGoldVault_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldVault_2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaGoldVault_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldVault_3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaGoldVault_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldVault_4", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaGoldVault_U4");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldVault_5", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaGoldVault_U5");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(306.0556f, 270.2906f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("GoldVault_1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("GoldVault_2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("GoldVault_3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("GoldVault_4Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("GoldVault_5Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// MetaBlacksmith_U1 to _U3 all point at the same Blacksmith path with identical
			// values, so unlike the ladders above, nothing passed here tells the three levels
			// apart. Their metamap pair is (0, 0, 320) at 0.35.
			Define("MetaBlacksmith_U1", delegate(FUnit item){
				Base("Prefabs/Buildings/Blacksmith");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(0f, 0f, 320f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			Define("MetaBlacksmith_U2", delegate(FUnit item){
				Base("Prefabs/Buildings/Blacksmith");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(0f, 0f, 320f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			Define("MetaBlacksmith_U3", delegate(FUnit item){
				Base("Prefabs/Buildings/Blacksmith");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(0f, 0f, 320f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			Define("MetaBlacksmith_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaBlacksmith_U2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaBlacksmith_U3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// MetaCarpenter_U1 and MetaTailor_U1 both pass metamap rotation (0, 0, 240) and differ
			// in scale, 0.35 against 0.5. Each has a single level with one cage.
			Define("MetaCarpenter_U1", delegate(FUnit item){
				Base("Prefabs/Buildings/Carpenter");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(0f, 0f, 240f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			Define("MetaCarpenter_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaTailor_U1", delegate(FUnit item){
				Base("Prefabs/Buildings/Tailor");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(0f, 0f, 240f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});
			
			Define("MetaTailor_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// MetaHuntingLodge_U1 passes metamap rotation (0, 0, 310) at 0.5.
			Define("MetaHuntingLodge_U1", delegate(FUnit item){
				Base("Prefabs/Buildings/HuntingLodge");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(0f, 0f, 310f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});
			
			Define("MetaHuntingLodge_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// Battleground_Corrupted passes an explicit all-zero metamap rotation, while
			// Battleground_U1 passes (90, 0, 0); both use a 0.5 scale.
			Define("Battleground_Corrupted", delegate(FUnit item){
				Base("Prefabs/Buildings/CorruptedBattleground");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(0f, 0f, 0f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});
			
			Define("Battleground_U1", delegate(FUnit item){
				Base("Prefabs/Buildings/Battleground");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.5f, 0.5f, 0.5f);
				PlayerColor(true);
			});
			
			// Battleground_U1Cage is the one meta cage that does not point at TempBuildCage; its
			// path is TempCastleCage.
			Define("Battleground_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempCastleCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// Architect01 uses metamap rotation (90, 0, 0) with a 0.35 scale.
			Define("Architect01", delegate(FUnit item){
				Base("Prefabs/Buildings/Architect01");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.35f, 0.35f, 0.35f);
				PlayerColor(true);
			});
			
			Define("Architect01Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// The Foundry, Arrowsmith, ArcheryRange, Forge and MetaBattleground ladders share
			// metamap (90, 0, 0) at 0.6, each level with its own _U path. ArcheryRange has four
			// levels, Forge two and the others three.
			Define("MetaFoundry_U1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaFoundry_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaFoundry_U2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaFoundry_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaFoundry_U3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaFoundry_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaFoundry_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaFoundry_U2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaFoundry_U3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaArrowsmith_U1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaArrowsmith_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaArrowsmith_U2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaArrowsmith_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaArrowsmith_U3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaArrowsmith_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaArrowsmith_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaArrowsmith_U2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaArrowsmith_U3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaArcheryRange_U1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaArcheryRange_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaArcheryRange_U2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaArcheryRange_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaArcheryRange_U3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaArcheryRange_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaArcheryRange_U4", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaArcheryRange_U4");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaArcheryRange_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaArcheryRange_U2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaArcheryRange_U3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaArcheryRange_U4Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// MetaApothecary_U1 is the one level of its ladder with a different metamap rotation,
			// (64.92271, 270, 270); U2 to U4 pass (90, 0, 0).
			Define("MetaApothecary_U1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaApothecary_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(64.92271f, 270f, 270f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaApothecary_U2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaApothecary_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaApothecary_U3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaApothecary_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaApothecary_U4", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaApothecary_U4");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaApothecary_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaApothecary_U2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaApothecary_U3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaApothecary_U4Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// MetaForge has two levels and two matching standard cages.
			Define("MetaForge_U1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaForge_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaForge_U2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaForge_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaForge_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaForge_U2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// MetaBattleground_U1 to _U3 differ only in their MetaBattleground path number.
			Define("MetaBattleground_U1", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaBattleground_U1");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaBattleground_U2", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaBattleground_U2");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaBattleground_U3", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaBattleground_U3");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(90f, 0f, 0f);
				MetaMapScale(0.6f, 0.6f, 0.6f);
				PlayerColor(true);
			});
			
			Define("MetaBattleground_U1Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaBattleground_U2Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("MetaBattleground_U3Cage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// CorruptTown uses the shrine layout with the MetaCorruptedTown path, plus the metamap
			// pair that Fountain02Cage also passes.
			Define("CorruptTown", delegate(FUnit item){
				Base("Prefabs/Metamap/MetaCorruptedTown");
				Anchor(0f, -1f);
				CanonicalSize(20f, 20f);
				CanonicalRotation(320f, 180f, 0f);
				HeroPickerRotation(0f, 180f, 0f);
				PlayerColor(true);
				MetaMapRotation(60f,270f,270f);
				MetaMapScale(0.7f, 0.7f, 0.7f);
			});
			
			// Unit cages: each of these six names is a unit name plus Cage, and each of those
			// units, SwordsmanWater, BruteWater, ArcherWater, ArcherWaterHero, HealerWater and
			// CatapultWaterHero, is among the entries given a metamap pair earlier. The six bodies
			// are the standard cage layout and identical to one another.
			Define("SwordsmanWaterCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("BruteWaterCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ArcherWaterCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("ArcherWaterHeroCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("HealerWaterCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			Define("CatapultWaterHeroCage", delegate(FUnit item){
				Base("Prefabs/Buildings/TempBuildCage");
				Anchor(0f, -1f);
				CanonicalSize(22f, 22f);
				CanonicalRotation(30f, 325f, 345f);
				HeroPickerRotation(0f, 310f, 0f);
				MetaMapRotation(32f, 90f, 90f);
				MetaMapScale(0.3f, 0.3f, 0.3f);
				PlayerColor(true);
			});
			
			// HeroUpgrade and HeroPurchase pass a 1 by 1 size, explicit zero rotations for the
			// canonical, picker and metamap calls, and a metamap scale of 400 on each axis, the
			// largest value in the method.
			Define("HeroUpgrade", delegate(FUnit item){
				AnimDef("HeroUpgrade");
				
				Base("Prefabs/Metamap/HeroCelebration/HeroUpgrade");
				Anchor(0f, -1f);
				CanonicalSize(1f, 1f);
				CanonicalRotation(0f, 0f, 0f);
				HeroPickerRotation(0f, 0f, 0f);
				MetaMapRotation(0f, 0f, 0f);
				MetaMapScale(400f, 400f, 400f);
				PlayerColor(true);
			});
			
			// HeroPurchase repeats HeroUpgrade's body with its own animation name and its own path
			// under HeroCelebration.
			Define("HeroPurchase", delegate(FUnit item){
				AnimDef("HeroPurchase");
				
				Base("Prefabs/Metamap/HeroCelebration/HeroPurchase");
				Anchor(0f, -1f);
				CanonicalSize(1f, 1f);
				CanonicalRotation(0f, 0f, 0f);
				HeroPickerRotation(0f, 0f, 0f);
				MetaMapRotation(0f, 0f, 0f);
				MetaMapScale(400f, 400f, 400f);
				PlayerColor(true);
			});
		}
}
