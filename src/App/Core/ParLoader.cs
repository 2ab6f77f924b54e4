/*
 * Holds the names of items that failed to load and formats them as a multi-line message.
 */
using System.Text;

namespace App.Core
{
	public class FailedLoads
	{
		public string[] FailedBundles;
		public string[] FailedScenes;
		public string[] FailedAssets;
		public string[] FailedFiles;

		/// <summary>
		/// The message always starts with a header line; each non-empty bundle or scene list then
		/// follows under its own heading, one name per line.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append( "Loading failed\n" );

			if( FailedBundles != null && FailedBundles.Length > 0 ) {
				sb.Append( "--Failed bundles--\n" );
				foreach( var bundle in FailedBundles ) {
					sb.Append( bundle + '\n' );
				}
			}

			if( FailedScenes != null && FailedScenes.Length > 0 ) {
				sb.Append( "--Failed scenes--\n" );
				foreach( var scene in FailedScenes ) {
					sb.Append( scene + '\n' );
				}
			}

			return sb.ToString();
		}
	}
}
