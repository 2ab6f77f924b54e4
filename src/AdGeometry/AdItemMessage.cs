/*
 * Message broadcast when an ad content item has a texture assigned.
 */
using UnityEngine;

namespace AdGeometry
{
	public class AdItemMessage
	{
		public AdManager2.AdContentItem Item;

		public AdItemMessage (AdManager2.AdContentItem adcontent)
		{
			Item = adcontent;
		}
	}
}
