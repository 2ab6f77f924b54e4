/*
 * Achievement triggers that each watch one kind of game event and report progress for their
 * triggerId to achievementManager: race snapshots and in-app inventory messages through OnEvent,
 * slow-motion replay flags through OnFlagEvent, and finished private-tournament races through
 * OnRaceFinished. Each override calls the base method first. It then either records progress with
 * SetProgressState(triggerId, amount) or, once its condition holds, calls
 * SetProgressState(triggerId, null) to report the achievement. Triggers that match against track
 * or purchase lists build those lists in Initialize from the game edition and this app's in-app
 * billing section, so Initialize must run before their event handlers.
 */
using System;
using System.Collections.Generic;
using App.Configuration;
using App.Core;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using RaceControls;
using UnityEngine;

public class AchievementTriWorldcup : AchievementTri
{
	/// <summary>
	/// Filled by Initialize from the edition's DEFAULT track group; its count is the number of
	/// distinct tracks that must be recorded, so Initialize must run before OnEvent.
	/// </summary>
	List<XmlAppTrack> m_allOnlineTracks;

	public AchievementTriWorldcup() : base()
	{
	}

	public override void Initialize( XmlAppTriggeredAchievement p_xml )
	{
		base.Initialize( p_xml );
		// The edition is cast to XmlGameEdition because GetTracksByGroup is called on that type;
		// the cast throws InvalidCastException if the edition is of another type.
		XmlGameEdition xgeEdition = (XmlGameEdition) State.Get<GameArgumentsBase>().Edition;
		
		m_allOnlineTracks = xgeEdition.GetTracksByGroup( TrackGroup.DEFAULT );
	}

	public override void OnEvent( object p_objData )
	{
		base.OnEvent( p_objData );

		// Only snapshots of TOURNAMENT races with a positive TournamentId count; every other event
		// passes through with no effect.
		if( p_objData is StateGameRaceSendGame.RaceSnapshot )
		{
			StateGameRaceSendGame.RaceSnapshot rrRaceResult = p_objData as StateGameRaceSendGame.RaceSnapshot;

			if( rrRaceResult.TournamentId > 0 && rrRaceResult.RaceType == RaceType.TOURNAMENT )
			{
				// check if this race was a win for this track (let's assume it was because we made it to the server)
				KeyValuePair< string, int > kvpTrackSate = achievementManager.GetProgressState( triggerId, rrRaceResult.TrackName );

				// Progress is kept per track name, and a positive value means the track is already
				// recorded, so a repeat win on one track cannot raise the count twice.
				if( kvpTrackSate.Value > 0 )
				{
					// already won on this track
					return;
				}

				// update track data
				achievementManager.SetProgressState( triggerId, new KeyValuePair<string, int>( rrRaceResult.TrackName, 1 ) );

				// Completion compares the number of recorded track names with the number of
				// DEFAULT-group tracks by exact equality, e.g. with 12 tracks the twelfth distinct
				// track recorded makes both counts 12 and reports the achievement.
				Dictionary< string, int > achieveData = achievementManager.GetProgressStateData( triggerId );

				// check if we have won on every track
				if( achieveData.Keys.Count == m_allOnlineTracks.Count )
				{
					achievementManager.SetProgressState( triggerId, null );
				}
			}
		}
	}
}

public class AchievementTriYeehaw : AchievementTri
{
	/// <summary>
	/// Counts slow-motion replay flag events in memory only; it is never written to
	/// achievementManager, so it starts at zero for each new instance and after Reset.
	/// </summary>
	int m_iNumFalls = 0;

	public AchievementTriYeehaw() : base()
	{
	}

	public override void OnFlagEvent( ReplayEventInfo p_objData )
	{
		base.OnFlagEvent( p_objData );

		// Only Slow replay-speed events count; with TriggerAtValue 3 the third one reports the
		// achievement and the counter restarts at 0, so a sixth would report it again.
		if( p_objData.Mode == ReplayEventInfo.ReplaySpeedMode.Slow )
		{
			++m_iNumFalls;

			if( m_iNumFalls == triggerData.TriggerAtValue )
			{
				achievementManager.SetProgressState( triggerId, null );

				m_iNumFalls = 0;
			}
		}
	}

	/// <summary>
	/// Zeroes the counter together with the base reset so a partial count does not carry over.
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		m_iNumFalls = 0;
	}
}

public class AchievementTriIceSkater : AchievementTri
{
	public AchievementTriIceSkater() : base()
	{
	}

	public override void OnRaceFinished( PauseEvent p_objData )
	{
		base.OnRaceFinished( p_objData );

		// Races outside a private tournament are ignored.
		if( !raceMode.IsPrivateTournament )
		{
			return;
		}

		// Requires the extreme-ice mini mode with forced ski settings of exactly 0, 0 and 100;
		// with no forced settings (null) the check fails.
		if( raceMode.CurrentGameMode == GameMode.MINIMODE_EXTREMEICE && ( raceMode.ForceSkiSettings != null && 
		    ( raceMode.ForceSkiSettings.FirstValue == 0 && raceMode.ForceSkiSettings.SecondValue == 0 && raceMode.ForceSkiSettings.ThirdValue == 100 ) ) )
		{
			achievementManager.SetProgressState( triggerId, null );
		}
	}
}

public class AchievementTriParticipate : AchievementTri
{
	public AchievementTriParticipate() : base()
	{
	}
	
	public override void OnRaceFinished( PauseEvent p_objData )
	{
		base.OnRaceFinished( p_objData );
		
		if( !raceMode.IsPrivateTournament )
		{
			return;
		}

		// Each finished private-tournament race adds 1, and the returned total is compared by
		// exact equality, so with TriggerAtValue 5 only the call returning 5 reports the
		// achievement.
		int iNumWon = achievementManager.SetProgressState( triggerId, 1 );
		if( iNumWon == triggerData.TriggerAtValue )
		{
			achievementManager.SetProgressState( triggerId, null );
		}
	}
}

public class AchievementTriTheReal : AchievementTri
{
	public AchievementTriTheReal() : base()
	{
	}

	public override void OnRaceFinished( PauseEvent p_objData )
	{
		base.OnRaceFinished( p_objData );

		if( !raceMode.IsPrivateTournament )
		{
			return;
		}
		
		int iTournamentId = raceMode.CurrentTournamentId;
		
		// Restrictions are looked up for the current tournament in the current profile; with none
		// found the race cannot qualify.
		XmlProfile.PtRestrictions prRestricts = State.Get<ProfileManager>().CurrentProfile.GetRestrictions( iTournamentId );
		
		if( prRestricts == null )
		{
			return;
		}

		// Qualifies when the extreme mini mode was played and the profile shows exactly one start
		// left for this tournament.
		if( raceMode.CurrentGameMode == GameMode.MINIMODE_EXTREME && prRestricts.NumStartsLeft == 1 )
		{
			achievementManager.SetProgressState( triggerId, null );
		}
	}
}

public class AchievementTriAllGoodThings : AchievementTri
{
	/// <summary>
	/// Both lists are filled in Initialize for this app's store product identifier, keeping only
	/// NON_CONSUMABLE products; OnEvent needs them set.
	/// </summary>
	List<XmlInAppItem> m_allItems;
	List<XmlInAppProduct> m_allOneTimePurchases;

	public AchievementTriAllGoodThings() : base()
	{
	}
	
	public override void Initialize( XmlAppTriggeredAchievement p_xml )
	{
		base.Initialize( p_xml );
		
		string sStoreId = State.Get<ApplicationArguments>().Package.ProductIdentifier;
		m_allItems = AppConfig2.GetSection< XmlInAppBilling >().GetItemsForApplication( sStoreId );
		m_allOneTimePurchases = AppConfig2.GetSection< XmlInAppBilling >().GetProductsForApplication( sStoreId ).FindAll( delegate(XmlInAppProduct obj) { return obj.Type == XmlInAppProduct.InAppType.NON_CONSUMABLE; } );
	}
	
	public override void OnEvent( object p_objData )
	{
		base.OnEvent( p_objData );
		
		if( p_objData is IabManager.InventoryMessage )
		{
			IabManager.InventoryMessage ippInfo = p_objData as IabManager.InventoryMessage;
		
			// The purchased id is matched case-insensitively (current culture) against both lists;
			// a match in either adds 1, and the total is compared with TriggerAtValue by exact
			// equality.
			bool bIsItem = ( m_allItems.Find( delegate (XmlInAppItem obj) { return obj.Id.Equals( ippInfo.Item.m_id, StringComparison.CurrentCultureIgnoreCase ); } ) != null );
			bool bIsProduct = ( m_allOneTimePurchases.Find( delegate (XmlInAppProduct obj) { return obj.Id.Equals( ippInfo.Item.m_id, StringComparison.CurrentCultureIgnoreCase ); } ) != null );
			
			if( bIsItem || bIsProduct )
			{
				int iNumBoughtSoFar = achievementManager.SetProgressState( triggerId, 1 );

				if( iNumBoughtSoFar == triggerData.TriggerAtValue )
				{
					achievementManager.SetProgressState( triggerId, null );
				}
			}
		}
	}
}

public class AchievementTriGoldDigger : AchievementTri
{
	public AchievementTriGoldDigger() : base()
	{
	}
	
	public override void OnEvent( object p_objData )
	{
		base.OnEvent( p_objData );
		
		if( p_objData is IabManager.InventoryMessage )
		{
			IabManager.InventoryMessage ippInfo = p_objData as IabManager.InventoryMessage;
			
			// Only item id "c" with a positive value from a store other than "store" counts, and
			// its value rather than 1 is passed as the progress amount.
			if( ippInfo.Item.m_id == "c" && ippInfo.Item.m_value > 0 && ippInfo.Item.m_store != "store" )
			{
				achievementManager.SetProgressState( triggerId, ippInfo.Item.m_value );
		
				int iSum = achievementManager.GetTotalProgressState( triggerId );

				// The total is compared with >=, unlike the equality checks elsewhere, so a total
				// that passes the target without hitting it exactly still reports the achievement.
				if( iSum >= triggerData.TriggerAtValue )
				{
					achievementManager.SetProgressState( triggerId, null );
				}
			}
		}
	}
}

public class AchievementTriShoppingSpree : AchievementTri
{
	/// <summary>
	/// Filled in Initialize, which is declared after OnEvent but must run before it, with the same
	/// store-filtered items and NON_CONSUMABLE products as in AchievementTriAllGoodThings.
	/// </summary>
	List<XmlInAppItem> m_allItems;
	List<XmlInAppProduct> m_allOneTimePurchases;

	public AchievementTriShoppingSpree() : base()
	{
	}

	public override void OnEvent( object p_objData )
	{
		base.OnEvent( p_objData );
		
		if( p_objData is IabManager.InventoryMessage )
		{
			IabManager.InventoryMessage ippInfo = p_objData as IabManager.InventoryMessage;
			
			bool bIsItem = ( m_allItems.Find( delegate (XmlInAppItem obj) { return obj.Id.Equals( ippInfo.Item.m_id, StringComparison.CurrentCultureIgnoreCase ); } ) != null );
			bool bIsProduct = ( m_allOneTimePurchases.Find( delegate (XmlInAppProduct obj) { return obj.Id.Equals( ippInfo.Item.m_id, StringComparison.CurrentCultureIgnoreCase ); } ) != null );
			
			// A matching purchase counts nothing by itself; it only starts a check of the whole
			// inventory.
			if( bIsItem || bIsProduct )
			{
				Check();
			}
		}
	}
	
	public override void Initialize( XmlAppTriggeredAchievement p_xml )
	{
		base.Initialize( p_xml );
		
		string sStoreId = State.Get<ApplicationArguments>().Package.ProductIdentifier;
		m_allItems = AppConfig2.GetSection< XmlInAppBilling >().GetItemsForApplication( sStoreId );
		m_allOneTimePurchases = AppConfig2.GetSection< XmlInAppBilling >().GetProductsForApplication( sStoreId ).FindAll( delegate(XmlInAppProduct obj) { return obj.Type == XmlInAppProduct.InAppType.NON_CONSUMABLE; } );
	}

	/// <summary>
	/// Succeeds only when the current inventory holds every non-consumable product and every item;
	/// a null inventory or the first missing purchase ends the check without change, and the
	/// achievement is reported only while achievementManager has no progress state for this
	/// trigger.
	/// </summary>
	private void Check()
	{
		if (State.Get<IabManager>().Inventory == null)
		{
			return;
		}

		foreach (XmlInAppProduct xip in m_allOneTimePurchases)
		{
			if (!State.Get<IabManager>().Inventory.HasPurchase(xip.Id))
			{
				return;
			}
		}
		foreach (XmlInAppItem xip in m_allItems)
		{
			if (!State.Get<IabManager>().Inventory.HasPurchase(xip.Id))
			{
				return;
			}
		}
		if (!achievementManager.HasProgressState( triggerId ))
		{
			achievementManager.SetProgressState( triggerId, null );
		}
	}
}

public class AchievementTriTrackManiac : AchievementTri
{
	/// <summary>
	/// Initialize fills all three: every track of the edition, the in-app items for this app's
	/// store identifier, and the edition cast to XmlGameEdition for its track settings.
	/// </summary>
	List<XmlAppTrack> m_allTracks;
	XmlGameEdition m_xgeEdition;
	List<XmlInAppItem> m_allTrackItems;

	public AchievementTriTrackManiac() : base()
	{
	}

	public override void Initialize( XmlAppTriggeredAchievement p_xml )
	{
		base.Initialize( p_xml );
		m_allTracks = State.Get<GameArgumentsBase>().Edition.GetTracks();

		string sStoreId = State.Get<ApplicationArguments>().Package.ProductIdentifier;
		m_allTrackItems = AppConfig2.GetSection< XmlInAppBilling >().GetItemsForApplication(sStoreId);
		m_xgeEdition = (XmlGameEdition) State.Get<GameArgumentsBase>().Edition;
	}

	public override void OnEvent( object p_objData )
	{
		base.OnEvent( p_objData );

		if( p_objData is IabManager.InventoryMessage )
		{
			IabManager.InventoryMessage ippInfo = p_objData as IabManager.InventoryMessage;

			bool bIsItem = ( m_allTrackItems.Find( delegate (XmlInAppItem obj) { return obj.Id.Equals( ippInfo.Item.m_id, StringComparison.CurrentCultureIgnoreCase ); } ) != null );
			// The purchased id must be both a known in-app item and, case-insensitively, a track
			// name before completion is checked.
			bool bIsTrack = ( m_allTracks.Find( delegate (XmlAppTrack xat) { return xat.Name.Equals( ippInfo.Item.m_id, StringComparison.CurrentCultureIgnoreCase ); } ) != null );

			if( bIsItem && bIsTrack )
			{
				CheckCompletion();
			}
		}
	}

	/// <summary>
	/// Public, so it can run outside OnEvent too; it needs Initialize to have run and returns early
	/// on a null inventory.
	/// </summary>
	public void CheckCompletion()
	{
		if (State.Get<IabManager>().Inventory == null)
		{
			return;
		}
		
		foreach( XmlTrackSetting xts in m_xgeEdition.TrackSpecifics.TrackSettings )
		{
			string sName = xts.Name;
			
			XmlAppTrack track = m_allTracks.Find( delegate(XmlAppTrack obj) { return obj.Name.Equals( sName, StringComparison.CurrentCultureIgnoreCase ); } ); 
			
			// Settings whose matching track has a non-empty UnityTrack are skipped and need no
			// purchase, while a setting with no matching track must still be bought; e.g. for
			// settings A, B and C where only A has a UnityTrack, B and C must both be in the
			// inventory.
			if (track != null && !String.IsNullOrEmpty(track.UnityTrack))
			{
				continue;
			}
			
			if( !State.Get<IabManager>().Inventory.HasPurchase( sName ) )
			{
				// Logs only the first missing name and stops, so each failed check logs at most
				// one name.
				Global.LogCategoryMessage( LogCat.ACHIEVEMENTS, sName + " not yet in inventory" );
				return;
			}
		}
		
		// Reports only while achievementManager has no progress state for this trigger.
		if( !achievementManager.HasProgressState( triggerId ) )
		{
			achievementManager.SetProgressState( triggerId, null );
		}
	}
}
