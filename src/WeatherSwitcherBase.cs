/*
 * A component whose ApplyWeather is empty and virtual, so subclasses can supply weather
 * application.
 */
using UnityEngine;
using Magic.Game.Common.User;
using System.Xml.Serialization;
using ProtoBuf;

[ObfuscatorSkipMonoBehaviour]
public class WeatherSwitcherBase : MonoBehaviour
{
    public virtual void ApplyWeather( Weather _weather, ModeGameRace.GameQuality? quality, bool force = false )
    {
    }
}
