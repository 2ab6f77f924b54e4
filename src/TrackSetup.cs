/*
 * Lists, filled in the editor, of the objects used for obstacle collision and for track collision,
 * with a second track collision list.
 */
using UnityEngine;
using System.Collections.Generic;
using ProtoBuf;
using System.Xml.Serialization;

[ObfuscatorSkipMonoBehaviour]
public class TrackSetup : MonoBehaviour
{
    public List<GameObject> ObstacleCollision = new List<GameObject>();

    public List<GameObject> TrackCollision = new List<GameObject>();
    public List<GameObject> TrackCollisionUnity = new List<GameObject>();
}
