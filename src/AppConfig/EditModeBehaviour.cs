/*
 * Component that runs in edit mode as well as play mode; its Awake does nothing.
 */
using UnityEngine;

namespace AppConfig
{
	[ObfuscatorSkipMonoWarning]
	[ExecuteInEditMode]
	public class EditModeBehaviour : MonoBehaviour
	{
		public void Awake()
		{
		}
	}
}
