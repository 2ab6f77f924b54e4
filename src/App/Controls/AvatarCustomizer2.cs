/*
 * Stores avatar customization choices as strings in the current profile's settings, and creates
 * and saves a random value the first time a missing feature is read. One lazily created instance
 * holds the per-feature maximums, which come from the game edition's free-item counts or are 1
 * each when the edition has none. LoadFeatures and SaveFeatures walk the FeatureId range from
 * Dress up to Count: the two dress colors go through GetColor or SetColor and every other feature
 * through GetIntSetting or SetSetting. A write that changes a stored value clears the matching
 * OnlineSaved flag on the profile.
 */
using System;
using Avatars;
using CustomAvatar;
using Magic.Game.Common.Profile;
using Networking;
using UnityEngine;
using Random = System.Random;

namespace App.Controls
{
  public class AvatarCustomizer2
  {
    private static AvatarCustomizer2 _instance;
    private readonly Random __gen = new Random();

    private AvatarData _maxFeatures = new AvatarData();

    /// <summary>
    /// Only GetInstance calls this, so the edition is read once, on first use; the cast throws
    /// InvalidCastException if the edition is not an XmlGameEdition.
    /// </summary>
    private AvatarCustomizer2()
    {
      var gameArguments = State.Get<GameArgumentsBase>();
      var edition = (XmlGameEdition) gameArguments.Edition;
      if (edition.FreeAvatarItems != null)
      {
        _maxFeatures.dressId = edition.FreeAvatarItems.DressCount;
        _maxFeatures.helmet = edition.FreeAvatarItems.HelmetCount;
        _maxFeatures.boots = edition.FreeAvatarItems.BootsCount;
        _maxFeatures.gloves = edition.FreeAvatarItems.GlovesCount;
        _maxFeatures.skiDesign = edition.FreeAvatarItems.SkisCount;
        _maxFeatures.bindings = edition.FreeAvatarItems.BindingsCount;
        _maxFeatures.playerModel = edition.FreeAvatarItems.GenderCount;
        _maxFeatures.skinTone = edition.FreeAvatarItems.SkinToneCount;
      }
      else
      {
        _maxFeatures.dressId = 1;
        _maxFeatures.helmet = 1;
        _maxFeatures.boots = 1;
        _maxFeatures.gloves = 1;
        _maxFeatures.skiDesign = 1;
        _maxFeatures.bindings = 1;
        _maxFeatures.playerModel = 1;
        _maxFeatures.skinTone = 1;
      }

      // These two apply in both branches. A random pick ranges from 0 to max minus 1, so a maximum
      // of 1 always gives 0 and 99 gives 0 to 98.
      _maxFeatures.jersey = 1;
      _maxFeatures.startingNumber = 99;
    }

    /// <summary>
    /// The values are loaded into a throwaway AvatarData only so that every missing feature gets
    /// generated and saved. The two GetColor calls then just read back the colors LoadFeatures
    /// stored.
    /// </summary>
    public void EnsureDressColors()
    {
      var value = new AvatarData();
      LoadFeatures(ref value, _maxFeatures);

      GetColor(FeatureId.DressColor1.ToString());
      GetColor(FeatureId.DressColor2.ToString());
    }

    public static AvatarCustomizer2 GetInstance()
    {
      if (_instance == null)
        _instance = new AvatarCustomizer2();
      return _instance;
    }


    #region Avatar items

    /// <summary>
    /// A stored string that fails to parse yields white and is left as it is. A missing key gets a
    /// random color, which is saved at once so later reads return the same color.
    /// </summary>
    public Color GetColor(string _featureId)
    {
      var settings = State.Get<ProfileManager>().CurrentProfile.Settings;
      var colorValue = Color.white;
      string str;
      if (settings.TryGetValue(_featureId, out str))
      {
        try
        {
          colorValue = XmlProfile.ColorFromString(str);
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
      }
      else
      {
        var hue = (float) __gen.NextDouble();
        var saturation = (float) __gen.NextDouble();
        // Brightness is kept between 0.098 and 0.745; for example, a draw of 0.5 gives 0.098 + 0.5
        // × 0.647 = 0.4215.
        var brighness = Mathf.Lerp(0.098f, 0.745f, (float) __gen.NextDouble());
        colorValue = new HsbColor(hue, saturation, brighness).ToColor();
        SetColor(_featureId, colorValue);
      }

      return colorValue;
    }

    public void SetColor(string _featureId, Color _value)
    {
      SetSetting(_featureId, XmlProfile.ColorToString(_value));
    }

    public int GetLocation()
    {
      var currentLocation = State.Get<ProfileManager>().CurrentProfile.Player.Location;
      return currentLocation;
    }

    /// <summary>
    /// The player is marked not saved online only when the location actually changes.
    /// </summary>
    public void SetLocation(int location)
    {
      var currentProfile = State.Get<ProfileManager>().CurrentProfile;
      if (currentProfile.Player.Location != location)
      {
        currentProfile.Player.Location = location;
        currentProfile.Player.OnlineSaved = false;
      }
    }

    /// <summary>
    /// Unparsable text returns 0 without overwriting it. A missing key stores a random value such
    /// as Round(0.6 × (5 - 1)) = Round(2.4) = 2 for a maximum of 5.
    /// </summary>
    private int GetIntSetting(string _featureId, int _max)
    {
      var returnValue = 0;

      var settings = State.Get<ProfileManager>().CurrentProfile.Settings;
      string str;
      if (settings.TryGetValue(_featureId, out str))
      {
        try
        {
          returnValue = int.Parse(str);
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
      }
      else
      {
        returnValue = (int) Mathf.Round((float) __gen.NextDouble()*(_max - 1));
        SetSetting(_featureId, returnValue.ToString());
      }

      return returnValue;
    }

    /// <summary>
    /// A value is written only when the key is missing or different, so saving unchanged features
    /// leaves OnlineSaved alone.
    /// </summary>
    private void SetSetting(string _featureId, string _value)
    {
      var currentProfile = State.Get<ProfileManager>().CurrentProfile;
      string str;
      if (!currentProfile.Settings.TryGetValue(_featureId, out str) || str != _value)
      {
        currentProfile.Settings[_featureId] = _value;
        currentProfile.Settings.OnlineSaved = false;
      }
    }

    /// <summary>
    /// The loop increments the enum itself from Dress up to Count. The two color features are cast
    /// from GetFeature's result to Color; all other features are stored as their ToString text.
    /// </summary>
    public void SaveFeatures(AvatarData _value)
    {
      for (var featureId = FeatureId.Dress; featureId < FeatureId.Count; ++featureId)
      {
        switch (featureId)
        {
          case FeatureId.DressColor1:
          case FeatureId.DressColor2:
            SetColor(featureId.ToString(), (Color) _value.GetFeature(featureId));
            break;
          default:
            SetSetting(featureId.ToString(), _value.GetFeature(featureId).ToString());
            break;
        }
      }
    }

    /// <summary>
    /// _max is consulted only for features that have no stored setting yet; stored values are
    /// returned even if they exceed it.
    /// </summary>
    public void LoadFeatures(ref AvatarData _returnValue, AvatarData _max)
    {
      for (var featureId = FeatureId.Dress; featureId < FeatureId.Count; ++featureId)
      {
        switch (featureId)
        {
          case FeatureId.DressColor1:
          case FeatureId.DressColor2:
            _returnValue.SetFeature(featureId, GetColor(featureId.ToString()));
            break;
          default:
            _returnValue.SetFeature(featureId, GetIntSetting(featureId.ToString(), (int) _max.GetFeature(featureId)));
            break;
        }
      }
    }

    #endregion Avatar items
  }
}
