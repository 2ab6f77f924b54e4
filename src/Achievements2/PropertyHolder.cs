/*
 * Holds a single Property value and has no behavior of its own.
 */
using UnityEngine;

namespace Achievements2
{
	public class PropertyHolder
	{
		public PropertyHolder()
		{
		}

		public Property Property;
	}
}
