/*
 * Component holding a single ControlNode reference.
 */
using UnityEngine;

public class ScriptControlProxy : MonoBehaviour
{
	public ControlNode ControlNode;
}
