/*
 * Downloads, decrypts and caches the live asset archive, and serves resources from it and from
 * archives added at runtime. Initialize starts a download and asks ServerSyncManager to start
 * another after each sync; UpdateOrdered polls the request each frame. On success the archive
 * replaces the cached one, is saved to player storage where caching applies, and an
 * ArchiveReadyNotice node is created. Callbacks receive false on success and true on failure.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using App.Core;
using App.Configuration;
using AppConfig;
using Achievements;


public class LiveAssetManager : State
{
	public const string LIVE_ASSETS_ARCHIVE_NAME = "liveassets.par.bin";
	/// <summary>
	/// Archives added through AddLiveAsset, searched in the order added before the downloaded
	/// archive; static, so shared by every caller.
	/// </summary>
	private static List< ProfileData > paths = new List< ProfileData >();
	
	private const string CACHE_KEY = "par";
	public bool HasLatestArchive = false;
	
	private static ProfileData m_cachedParDownload = null;
	private WWW m_downloadRequest = null;
	/// <summary>
	/// Callbacks combined from StartDownload calls; all run once when the pending request finishes,
	/// then the list is cleared.
	/// </summary>
	private event Action< bool > m_currentCallback;

	public override void Initialize()
	{
		base.Initialize();
		
		StartDownload();
		State.Get<ServerSyncManager>().OnSync( OnServerSyncFinished );
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Each finished request is handled only once, because the request field is cleared at the
		// end.
		if( m_downloadRequest == null )
			return;
		if( !m_downloadRequest.isDone )
			return;
		if( m_downloadRequest.error == null ) {
			//deserialize
			byte[] data = m_downloadRequest.bytes;
			data = EncryptedFile.DecryptBytes( data );
			m_cachedParDownload = MagicSerializer.Deserialize< ProfileData >( data );

			if( m_cachedParDownload == null ) {
				Global.LogError( "failed to deserialize " + m_downloadRequest.url, null );
			}
			else
			if( IsFileCachingRequired() )
				new PlayerStorage().SaveObject( CACHE_KEY, m_cachedParDownload );

			Global.LogCategoryInfo( LogCat.NETWORK, "received latest liveasset archive from " + m_downloadRequest.url + " size=" + m_downloadRequest.bytes.Length, null );

			HasLatestArchive = true;

			if( AppConfig2.IsLoaded() && !Application.isEditor )
				AppConfig2.Load( true );

			//make loaders take effect
			ControlNode.Create( new ArchiveReadyNotice(), true );
			
			//notify liveasset updater
			if( m_currentCallback != null ) {
				m_currentCallback( false );
			}
		}
		else {
			Global.LogCategoryInfo( LogCat.NETWORK, String.Format( "failed to download liveasset archive '{0}', error='{1}'", m_downloadRequest.url, m_downloadRequest.error ), null );
			
			//notify liveasset updater
			if( m_currentCallback != null ) {
				m_currentCallback( true );
			}
		}
		
		m_currentCallback = null;
		m_downloadRequest = null;
	}

	public void AddLiveAsset( byte[] encryptedPar )
	{
		byte[] data = EncryptedFile.DecryptBytes( encryptedPar );
		ProfileData buffer = MagicSerializer.Deserialize< ProfileData >( data );
		if( buffer == null ) {
			Global.LogError( "AddLiveAsset, failed to deserialize", null );
		}
		else {
			paths.Add( buffer );
		}
	}

	public void StartDownload(Action<bool> callback = null)
	{
		if( callback != null ) {
			m_currentCallback += callback;
		}
		
		// A request is already running, so the callback just added is called when that request
		// finishes.
		if( m_downloadRequest != null)
			return;
			
		// Once an archive has arrived, no new request is made and the caller is told at once with
		// false.
		if( HasLatestArchive ) {
			if( callback != null ) {
				callback( false );
			}
			
			return;
		}
		
		m_downloadRequest = new WWW( UpdateManager.UpdateBaseUrl + "/" + LIVE_ASSETS_ARCHIVE_NAME + "?r=" + UpdateManager.GenerateRequestId() );
	}

	public static byte[] LoadAsset( string fullResourceName )
	{
		if( m_cachedParDownload == null ) {
			if( IsFileCachingRequired() )
				m_cachedParDownload = new PlayerStorage().LoadObject< ProfileData >( CACHE_KEY );

			if( m_cachedParDownload == null ) {
				m_cachedParDownload = new ProfileData();
			}
		}

		// Newer version folders are searched first. With version 3 and name x the keys tried are
		// 3/x, 2/x, 1/x, 0/x, then x; in the editor the version is 1.
		int version = UnityEngine.Application.isEditor ? 1 : VersionInfo.GetBuildInfo().MainBundleVersion;
		for( int bundleVersion = version; bundleVersion >= 0; bundleVersion-- )
		{
			byte[] data = TryGetData( bundleVersion + "/" + fullResourceName );
			if( data != null )
				return data;
		}
		return TryGetData( fullResourceName );
	}

	private static byte[] TryGetData( string fullResourceName )
	{
		foreach( var par in paths ) {
			byte[] data = par.GetResource( fullResourceName );

			if( data != null )
				return data;
		}
		
		return m_cachedParDownload.GetResource( fullResourceName );
	}

	private void OnServerSyncFinished( ServerSyncManager sender )
	{
		StartDownload();
	}

	/// <summary>
	/// Only the Windows web player and Windows editor skip saving to and loading from player
	/// storage.
	/// </summary>
	private static bool IsFileCachingRequired()
	{
		switch( UnityEngine.Application.platform )
		{
		case RuntimePlatform.WindowsWebPlayer:
		case RuntimePlatform.WindowsEditor:
			return false;
		default:
			return true;
		}
	}

	public class ArchiveReadyNotice
	{
	}
}
