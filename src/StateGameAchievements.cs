/*
 * Shows the player's achievements as swipeable pages of icons, with a detail panel for the
 * selected entry. On entering, the state fetches the achievement manager and config section, and
 * LoadData then either queues network commands and runs the transfer state as a child, or builds
 * the GUI at once. When the transfer completes, OnChildChanged builds the GUI. BuildGui loads the
 * layout, and BuildPages collects collectible, track and triggered entries, in that order, into
 * AllEntries. BuildPages then clones the template canvas once per page for a SwipeAnimator. Taps
 * on page icons and mouse-up on the four level images both rewrite the shared detail image and
 * texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using AdGeometry;
using App.Configuration;
using App.Core;
using Achievements;
using Achievements2;

using Networking;

using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>
/// Modal GUI state; the public Canvas, Image and Text fields are the controls it drives, and the
/// protected fields carry the built pages and the current selection between frames and callbacks.
/// </summary>
public class StateGameAchievements : State
{

  /// <summary>
  /// Used as the base icon of a track entry that has no tournament achievement, giving the texture
  /// path "Gui/Textures/Achievements/MedalRankingNotstarted.png".
  /// </summary>
  protected const string NotStartedMedalPath = "Achievements/MedalRankingNotstarted";

  /// <summary>
  /// The achievements canvas.
  /// </summary>
  public Canvas CanvasAchievements;

  /// <summary>
  /// The content canvas.
  /// </summary>
  public Canvas CanvasContent;

  /// <summary>
  /// The collectible levels canvas.
  /// </summary>
  public Canvas CanvasLevels;

  /// <summary>
  /// The swipe canvas.
  /// </summary>
  public Canvas CanvasSwipe;

  /// <summary>
  /// The swipe content canvas.
  /// </summary>
  public Canvas CanvasSwipeContent;

  /// <summary>
  /// The image detail.
  /// </summary>
  public Image ImageDetail;

  /// <summary>
  /// The image level B.
  /// </summary>
  public Image ImageLevelB;

  /// <summary>
  /// The image level D.
  /// </summary>
  public Image ImageLevelD;

  /// <summary>
  /// The image level G.
  /// </summary>
  public Image ImageLevelG;

  /// <summary>
  /// The image level S.
  /// </summary>
  public Image ImageLevelS;

  /// <summary>
  /// The image selector.
  /// </summary>
  [OptionalField()]
  public Image ImageSelector;

  /// <summary>
  /// The small image selector.
  /// </summary>
  [OptionalField()]
  public Image ImageSelectorSmall;

  /// <summary>
  /// The description text.
  /// </summary>
  public Text TextDescription;

  /// <summary>
  /// The name text.
  /// </summary>
  public Text TextName;

  /// <summary>
  /// The value text.
  /// </summary>
  public Text TextValue;

  /// <summary>
  /// The image dots.
  /// </summary>
  public Image ImageDots;

  /// <summary>
  /// The dots canvas.
  /// </summary>
  public Canvas CanvasDots;

  /// <summary>
  /// Alpha written to an image's tint when its entry or level counts as reached.
  /// </summary>
  protected static float SelectedOpacity = 1f;

  /// <summary>
  /// Alpha for images whose entry or level is not reached, so they appear dimmed at 30% opacity.
  /// </summary>
  protected static float UnselectedOpacity = 0.3f;

  /// <summary>
  /// The content data.
  /// </summary>
  protected List<AchievementEntry> AllEntries;

  /// <summary>
  /// The current page.
  /// </summary>
  protected Page CurrentPage;

  /// <summary>
  /// The current content data.
  /// </summary>
  protected AchievementEntry CurrentEntry;

  /// <summary>
  /// Whether the detail entry is unlocked.
  /// </summary>
  protected bool IsDetailUnlocked;

  /// <summary>
  /// The number of images per page.
  /// </summary>
  protected int ImagesPerPage;

  /// <summary>
  /// The level images.
  /// </summary>
  protected List<Image> LevelImages;

  /// <summary>
  /// The manager.
  /// </summary>
  protected AchievementManager Manager;

  /// <summary>
  /// The selected image.
  /// </summary>
  protected Image SelectedImage;

  /// <summary>
  /// The swipe controller.
  /// </summary>
  protected SwipeAnimator SwipeController;

  /// <summary>
  /// The pages.
  /// </summary>
  protected List<Page> Pages;

  /// <summary>
  /// The achievements.
  /// </summary>
  protected XmlAppSectionAchievements Section;

  /// <summary>
  /// Runs when a child state changes; only a StateNetworkTransfer child is handled here, and any
  /// other child is ignored after the base call.
  /// </summary>
  public override void OnChildChanged(ControlNode n)
  {
    base.OnChildChanged(n);
    StateNetworkTransfer stateNetworkTransfer = n as StateNetworkTransfer;
    if (stateNetworkTransfer != null)
    {
      // Results and downloaded configs are applied only on success; after a failed transfer the
      // manager keeps whatever configs it already had.
      if (stateNetworkTransfer.HadError == false)
      {
        this.Manager.OnNetworkTransferComplete(stateNetworkTransfer);
        GetAchievementConfig configCommand = stateNetworkTransfer.FindCommand<GetAchievementConfig>();
        if (configCommand != null)
        {
          // Replaces the manager's config list, so the next LoadData sees a non-empty list and
          // does not queue another config download.
          this.Manager.Configs = configCommand.configs;
        }
      }
      // The GUI is built whether or not the transfer failed, so the screen still opens with local
      // data.
      this.BuildGui();
    }
  }

  /// <summary>
  /// Manager and Section must be assigned before LoadData, because BuildGui and the entry builders
  /// read both.
  /// </summary>
  public override void OnEnter()
  {
    base.OnEnter();
    this.IsModal = true;
    this.Manager = State.Get<AchievementManager>();
    this.Section = AppConfig2.GetSection<XmlAppSectionAchievements>();
    this.LoadData();
  }

  /// <summary>
  /// Per-frame update: drives the page swipe, keeps the large selector on the selected icon, and
  /// moves the small selector on mouse release.
  /// </summary>
  public override void UpdateOrdered()
  {
    base.UpdateOrdered();
    // A modal state above this one freezes swiping and selection input.
    if (this.IsDisabledByModalState)
    {
      return;
    }
    // Swiping is only advanced while the content canvas is shown.
    if (this.SwipeController != null && this.CanvasContent != null && this.CanvasContent.Visible == true)
    {
      this.SwipeController.Update();
    }
    // Recentres the selector on every frame because the selected image moves while pages are
    // swiped; the selector's top-left is the image centre minus half its own size.
    if (this.SelectedImage != null)
    {
      Vector2 position = this.SelectedImage.GetCenter();
      if (this.ImageSelector != null)
      {
        this.ImageSelector.SetX(position.x - this.ImageSelector.GetBounds().width * 0.5f);
        this.ImageSelector.SetY(position.y - this.ImageSelector.GetBounds().height * 0.5f);
      }
    }
    // RootControl is null until BuildGui has loaded the layout, so this also keeps the hit test
    // off LevelImages before they exist.
    if (this.ImageSelectorSmall != null && this.RootControl != null && Input.GetMouseButtonUp(0) == true)
    {
      // The index i (0 = B, 1 = S, 2 = G, 3 = D, matching the order in BuildGui) is what
      // SelectLevelByIndex matches against a level's Index.
      for (int i = 0; i < this.LevelImages.Count; ++i)
      {
        Image image = this.LevelImages[i];
        if (image.ContainsPoint(Control.GetMousePosition()) == true)
        {
          Vector2 position = image.GetCenter();
          Vector2 oldPosition = new Vector2(this.ImageSelectorSmall.GetBounds().x, this.ImageSelectorSmall.GetBounds().y);
          Vector2 newPosition = new Vector2(position.x - this.ImageSelectorSmall.GetBounds().width * 0.5f, position.y - this.ImageSelectorSmall.GetBounds().height * 0.5f);
          // Releasing over the level that is already marked changes nothing and ends the scan.
          if (newPosition == oldPosition)
          {
            break;
          }
          this.ImageSelectorSmall.SetX(newPosition.x);
          this.ImageSelectorSmall.SetY(newPosition.y);
          this.SelectLevelByIndex(i);
        }
      }
    }
  }

  /// <summary>
  /// Item-selected callback of the swipe controller; hit-tests the visible images of the current
  /// page against the tapped position and shows the entry at the same index.
  /// </summary>
  protected virtual void SelectImageAt(Control control, Vector2 postion)
  {
    for (int i = 0; i < this.CurrentPage.Images.Count; ++i)
    {
      Image image = this.CurrentPage.Images[i];
      if (image.Visible == false)
      {
        continue;
      }
      // Images and Entries of a page share indices, so a hit on image i shows Entries[i]; hidden
      // images are the unused slots of a last, partly filled page.
      if (image.GetBounds().Contains(postion) == false)
      {
        continue;
      }
      this.ShowEntry(this.CurrentPage.Entries[i], i, false);
    }
  }

  /// <summary>
  /// Loads the four level textures by appending B, S, G or D to the entry's base icon; for a base
  /// icon "X" this gives "Gui/Textures/XB.png" and so on.
  /// </summary>
  protected virtual void LoadLevelTextures(AchievementEntry q)
  {
    this.ImageLevelB.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/" + q.BaseIcon + "B.png") as Texture2D);
    this.ImageLevelS.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/" + q.BaseIcon + "S.png") as Texture2D);
    this.ImageLevelG.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/" + q.BaseIcon + "G.png") as Texture2D);
    this.ImageLevelD.SetTexture(AssetBundleManager.LoadAssetForOwner(this, "Gui/Textures/" + q.BaseIcon + "D.png") as Texture2D);
  }

  /// <summary>
  /// Layout callback installed by BuildGui; lines pages up side by side, centres the page dots and
  /// primes the swipe controller.
  /// </summary>
  protected void LayoutPages()
  {
    for (int i = 0; i < this.Pages.Count; ++i)
    {
      Canvas canvas = this.Pages[i].Canvas;
      // Page i starts at i page widths, so with a 400-unit page, page 2 sits at x = 800.
      canvas.SetX(i * canvas.GetBounds().width);
    }
    // ImageDots shows only a fraction of its texture width, set in BuildPages, so it is shifted by
    // half of the unused width. For a 200-unit image showing 0.3 of its texture, dx = 200 * 0.7 *
    // 0.5 = 70.
    float dx = this.ImageDots.GetBounds().width * (1f - this.ImageDots.GetTextureCoords().width) * 0.5f;
    this.CanvasDots.SetX(this.CanvasDots.GetBounds().xMin + dx);
    // Needs SwipeController to exist, which is why BuildGui creates it before invoking layout; the
    // first page's canvas gives the item size, so at least one page must exist.
    this.SwipeController.Activate();
    this.SwipeController.GetItemSize(this.Pages[0].Canvas);
  }

  /// <summary>
  /// Clears the manager's profile-bound state and reloads, which may start a new network transfer
  /// before the GUI is rebuilt.
  /// </summary>
  public void Reload()
  {
    this.Manager.ResetOnProfileChange();
    this.LoadData();
  }

  /// <summary>
  /// Builds the whole screen: loads the layout, which assigns the control fields, fills pages,
  /// wires the swipe controller, lays out, and selects the first entry.
  /// </summary>
  protected virtual void BuildGui()
  {
    this.SetLayout((GuiLayout)GuiReader.LoadGui(this, "StateGameAchievements", null));
    (this.RootControl as Control).LayoutCallback = this.LayoutPages;
    // The list order B, S, G, D is relied on by UpdateOrdered, whose loop index becomes the level
    // index.
    this.LevelImages = new List<Image>();
    this.LevelImages.Add(this.ImageLevelB);
    this.LevelImages.Add(this.ImageLevelS);
    this.LevelImages.Add(this.ImageLevelG);
    this.LevelImages.Add(this.ImageLevelD);
    // Runs before the swipe controller is created because it sets CurrentPage and the cloned page
    // canvases that the controller and LayoutPages work on.
    this.BuildPages();
    this.SwipeController = new SwipeAnimator(this.CanvasSwipe, SwipeAnimatorBase.SwipeAxis.Horizontal, SwipeAnimator.SnapAlignment.Middle);
    this.SwipeController.IndexChanged = this.OnPageChanged;
    this.SwipeController.ItemSelected = this.SelectImageAt;
    // Taps select an icon without scrolling to it, and edge fading is off.
    this.SwipeController.SnapToTouched = false;
    this.SwipeController.FadeEdges = false;
    // Triggers LayoutPages through the layout callback, now that SwipeController is set.
    this.RootControl.InvokeLayout();
    // AllEntries[0] requires at least one configured achievement; it is shown with index 0, so the
    // first image of the first page is selected.
    this.ShowEntry(this.AllEntries[0], 0, false);
    this.SetSelectedImage(this.CurrentPage, 0);
  }

  /// <summary>
  /// Marks image i of the given page as selected; UpdateOrdered then moves the large selector onto
  /// it.
  /// </summary>
  protected virtual void SetSelectedImage(Page q, int i)
  {
    this.SelectedImage = q.Images[i];
  }

  /// <summary>
  /// Centres the small selector on the given level image; this does nothing when the layout has no
  /// small selector.
  /// </summary>
  protected virtual void PositionSmallSelector(Image image)
  {
    Vector2 position = image.GetCenter();
    if (this.ImageSelectorSmall != null)
    {
      this.ImageSelectorSmall.SetX(position.x - this.ImageSelectorSmall.GetBounds().width * 0.5f);
      this.ImageSelectorSmall.SetY(position.y - this.ImageSelectorSmall.GetBounds().height * 0.5f);
    }
  }

  /// <summary>
  /// Sets the image opacity from the given state.
  /// </summary>
  /// <param name="image">Image.</param>
  /// <param name="state">Has state.</param>
  protected virtual void SetImageOpacity(Image image, AchievementEntry q, bool state)
  {
    // Only the alpha of the tint changes; the entry argument is not used here.
    image.Tint.a = state == true ? SelectedOpacity : UnselectedOpacity;
  }

  /// <summary>
  /// Fills the detail panel for an entry. With alreadyLoaded false, showing the current entry again
  /// is a no-op, and i &gt;= 0 also moves the selection to image i of the current page.
  /// </summary>
  protected virtual void ShowEntry(AchievementEntry q, int i, bool alreadyLoaded = false)
  {
    if (alreadyLoaded == false && this.CurrentEntry == q)
    {
      return;
    }
    if (alreadyLoaded == false && i >= 0)
    {
      this.SelectedImage = this.CurrentPage.Images[i];
    }
    this.CurrentEntry = q;
    // ApplyEntryState sets the detail texture and dimming and returns whether the entry counts as
    // unlocked.
    this.IsDetailUnlocked = this.ApplyEntryState(this.ImageDetail, q);
    // The four level images are only shown for level achievements; the small selector follows
    // their visibility.
    this.CanvasLevels.Visible = q.Achievement is LevelAchievement;
    if (this.ImageSelectorSmall != null)
    {
      this.ImageSelectorSmall.Visible = this.CanvasLevels.Visible;
    }
    if (q.Achievement is TrackAchievement)
    {
      TrackAchievement trackAchievement = q.Achievement as TrackAchievement;
      // The track id is converted to an int to look up the track's name key, which is then
      // translated for display.
      string key = State.Get<GameArgumentsBase>().FindTrackNameById(Convert.ToInt32(trackAchievement.TrackId));
      string name = StringTable.Translate(key);
      this.TextName.SetCaption(name);
      this.TextDescription.SetCaption(trackAchievement.GetDescription());
      // The value text replaces "%r%" with the rank score when CompetitionRanks holds this
      // tournament, so a score of 12 gives the template with "12". Without a rank, a progressive
      // entry shows the progress string and any other shows "?".
      string f = StringTable.Translate("AchievementTrackValue");
      RankInfo rank;
      if (State.Get<GameDataManager>().CompetitionRanks != null && State.Get<GameDataManager>().CompetitionRanks.TryGetValue(trackAchievement.TournamentId, out rank) == true)
      {
        f = f.Replace("%r%", rank.Score.ToString());
      }
      else if (q.IsProgressive == true)
      {
        f = StringTable.Translate("AchievementTrackProgress");
      }
      else
      {
        f = f.Replace("%r%", "?");
      }
      this.TextValue.SetCaption(f);
    }
    else if (q.Achievement is LevelAchievement)
    {
      LevelAchievement levelAchievement = q.Achievement as LevelAchievement;
      // ShowCollectibleDetails may rewrite Level from 54 to 40 on the shared achievement object,
      // so the original level is saved and restored afterwards.
      var actual = levelAchievement.Level;
      this.ShowCollectibleDetails(q);
      levelAchievement.Level = actual;
      Image image = this.ImageLevelB;
      this.LoadLevelTextures(q);
      int level = Convert.ToInt32(levelAchievement.Level);
      // Opacity of the level row is only reset on a fresh selection; all four are dimmed, and for
      // any level other than 54, every threshold from 40 up to the current level is lit. For level
      // 42, B, S and G are full and D stays dim.
      if (alreadyLoaded == false)
      {
        this.ApplyImageOpacity(this.ImageLevelB, q, false);
        this.ApplyImageOpacity(this.ImageLevelS, q, false);
        this.ApplyImageOpacity(this.ImageLevelG, q, false);
        this.ApplyImageOpacity(this.ImageLevelD, q, false);
        if (level != 54)
        {
          this.ApplyImageOpacity(this.ImageLevelB, q, level >= 40);
          this.ApplyImageOpacity(this.ImageLevelS, q, level >= 41);
          this.ApplyImageOpacity(this.ImageLevelG, q, level >= 42);
          this.ApplyImageOpacity(this.ImageLevelD, q, level >= 43);
        }
      }
      // The small selector defaults to B and moves to S, G or D for levels 41, 42 and 43.
      if (levelAchievement.Level == 41)
      {
        image = this.ImageLevelS;
      }
      else if (levelAchievement.Level == 42)
      {
        image = this.ImageLevelG;
      }
      else if (levelAchievement.Level == 43)
      {
        image = this.ImageLevelD;
      }
      this.PositionSmallSelector(image);
    }
    else
    {
      this.TextName.SetCaption(q.Achievement.GetTitle());
      this.TextDescription.SetCaption(q.Achievement.GetDescription());
      // For other achievement kinds the value is the Variant count followed by " x", for example
      // "3 x".
      this.TextValue.SetCaption(q.Achievement.Variant + " x");
    }
  }

  /// <summary>
  /// Sets the image opacity from the given state.
  /// </summary>
  /// <param name="image">Image.</param>
  /// <param name="state">Has state.</param>
  protected virtual void ApplyImageOpacity(Image image, AchievementEntry q, bool state)
  {
    // Same alpha rule as SetImageOpacity, as a separate virtual hook used for the four level
    // images.
    image.Tint.a = state == true ? SelectedOpacity : UnselectedOpacity;
  }

  /// <summary>
  /// Shows details for one level of the current collectible without changing CurrentEntry, so only
  /// the detail image and texts change.
  /// </summary>
  protected virtual void SelectLevelByIndex(int index)
  {
    if (this.CurrentEntry.Achievement is LevelAchievement)
    {
      LevelFilter levelFilter = new LevelFilter
      {
        SourceAchievement = this.CurrentEntry.Achievement as LevelAchievement,
        LevelIndex = index
      };
      // The level is found by its Index field in the config section; when no level has this index,
      // nothing changes.
      levelFilter.MatchedLevel = this.Section.Levels.FirstOrDefault(levelFilter.MatchesLevelIndex);
      if (levelFilter.MatchedLevel != null)
      {
        bool unlocked = this.CurrentEntry.IsProgressive;
        int level = Convert.ToInt32(levelFilter.MatchedLevel.Id);
        LevelAchievement edata;
        // A progressive entry shows the manager's record for the same collectible, weather and
        // chosen level, or builds one from the source's values with that level. A non-progressive
        // entry gets a placeholder with zero variant, amount and sequence.
        if (unlocked == true)
        {
          edata = this.Manager.CollectibleAchievements.FirstOrDefault(levelFilter.MatchesSource);
          if (edata == null)
          {
            edata = new LevelAchievement(Convert.ToInt32(levelFilter.SourceAchievement.Id), levelFilter.SourceAchievement.Variant, level, levelFilter.SourceAchievement.WeatherId, levelFilter.SourceAchievement.Amount, levelFilter.SourceAchievement.Sequence);
          }
        }
        else
        {
          edata = new LevelAchievement(Convert.ToInt32(levelFilter.SourceAchievement.Id), 0, level, levelFilter.SourceAchievement.WeatherId, 0, 0);
        }
        // A temporary entry whose texture is the base icon plus the chosen level's icon suffix.
        var q = new AchievementEntry(this.CurrentEntry.BaseIcon, levelFilter.MatchedLevel.Icon, edata, unlocked);
        this.IsDetailUnlocked = this.ApplyEntryState(this.ImageDetail, q);
        this.ShowCollectibleDetails(q);
      }
    }
  }

  /// <summary>
  /// Writes name, description and value texts for a level achievement; q.Achievement must be a
  /// LevelAchievement.
  /// </summary>
  protected virtual void ShowCollectibleDetails(AchievementEntry q)
  {
    var data = q.Achievement as LevelAchievement;
    string lp = "AchievementColl";
    // Level 54 is displayed as level 40 and the object itself is changed; ShowEntry restores the
    // level afterwards, and SelectLevelByIndex works on its own copy.
    if (data.Level == 54)
    {
      data.Level = 40;
    }
    // Looks for the downloaded config matching id, level and weather; without one, a config is
    // built from the achievement's own amount and sequence.
    var config = this.Manager.Configs.FirstOrDefault(x => x.id == data.Id && x.level == data.Level && x.weather == data.WeatherId);
    string level = StringTable.Translate("AchievementLevel" + data.Level);
    // Keys are built as prefix + id + "_" + weather, so id 3 with weather 1 gives
    // "AchievementColl3_1". The level name from "AchievementLevel" + level is appended.
    this.TextName.SetCaption(StringTable.Translate(lp + data.Id + "_" + data.WeatherId) + " " + level);
    string description = StringTable.Translate(lp + "Desc" + data.Id + "_" + data.WeatherId);
    if (config == null)
    {
      config = new AchievementConfig(data.Id, data.Level, data.WeatherId, data.Amount, data.Sequence);
    }
    // The goal value fills every placeholder in the description: %c% raw, %m% and %km% divided by
    // 1000 with two decimals (1500 gives "1.50"), and %t% through FormatTime.
    int goal = config.fromFrame;
    description = description.Replace("%c%", goal.ToString());
    description = description.Replace("%m%", (goal * 0.001f).ToString("0.00"));
    description = description.Replace("%km%", (goal * 0.001f).ToString("0.00"));
    description = description.Replace("%t%", this.FormatTime(goal));
    this.TextDescription.SetCaption(description);
    // The value text uses the same placeholders, filled from the player's Variant instead of the
    // goal.
    string name = StringTable.Translate(lp + "Value" + data.Id + "_" + data.WeatherId);
    name = name.Replace("%c%", data.Variant.ToString());
    name = name.Replace("%m%", (data.Variant * 0.001f).ToString("0.00"));
    name = name.Replace("%km%", (data.Variant * 0.001f).ToString("0.00"));
    name = name.Replace("%t%", this.FormatTime(data.Variant));
    this.TextValue.SetCaption(name);
  }

  /// <summary>
  /// Sets the icon texture on image, dims it or not, and returns the unlocked state. A null
  /// achievement returns false, with the texture already set.
  /// </summary>
  private bool ApplyEntryState(Image image, AchievementEntry q)
  {
    image.SetTexture(q.Texture);
    AchievementBase eData = q.Achievement;
    if (eData == null)
    {
      return false;
    }
    if (eData is LevelAchievement)
    {
      // A level achievement counts as reached only if a config matches its id, weather and level
      // and its Variant reaches that config's fromFrame. For example, a Variant of 500 against a
      // fromFrame of 400 is reached. Level 54 is never reached.
      ConfigMatchFilter filter = new ConfigMatchFilter
      {
        Collectible = eData as LevelAchievement
      };
      var dataConfig = this.Manager.Configs.FirstOrDefault(filter.MatchesConfigForCollectible);
      if (dataConfig != null)
      {
        int aux = Convert.ToInt32(filter.Collectible.Level);
        if (aux == 54)
        {
          this.SetImageOpacity(image, q, false);
          return false;
        }
        this.SetImageOpacity(image, q, eData.Variant >= dataConfig.fromFrame);
        return eData.Variant >= dataConfig.fromFrame;
      }
      else
      {
        this.SetImageOpacity(image, q, false);
        return false;
      }
    }
    // A triggered achievement counts when the current offline profile has it flagged or when its
    // Variant is positive.
    if (eData is TriggeredAchievement)
    {
      bool test = State.Get<OfflineProfileManager>().CurrentProfile.Achievements.HasTriggeredAchievement(eData.Id);
      this.SetImageOpacity(image, q, test == true || eData.Variant > 0);
      return test || eData.Variant > 0;
    }
    // Every other kind counts once its Variant is above zero.
    this.SetImageOpacity(image, q, eData.Variant > 0);
    return eData.Variant > 0;
  }

  /// <summary>
  /// Fills page i, with count slots per page, from AllEntries starting at i * count. Slots past the
  /// end are hidden together with their radio button.
  /// </summary>
  private void FillPage(Canvas canvas, int i, int count)
  {
    int startAt = i * count;
    List<Image> images = canvas.GetAllControlsByType<Image>().ToList();
    List<RadioButton> buttons = canvas.GetAllControlsByType<RadioButton>().ToList();
    for (int j = 0; j < images.Count; ++j)
    {
      Image image = images[j];
      RadioButton button = null;
      // When the page has radio buttons, button j pairs with image j, so the template needs at
      // least as many buttons as images.
      if (buttons.Count > 0)
      {
        button = buttons[j];
      }
      if (startAt < this.AllEntries.Count)
      {
        AchievementEntry achievement = this.AllEntries[startAt++];
        this.ApplyEntryState(image, achievement);
      }
      else
      {
        image.Visible = false;
        if (button != null)
        {
          button.Visible = false;
        }
      }
    }
  }

  /// <summary>
  /// Index-changed callback of the swipe controller; it keeps CurrentPage in step, which
  /// SelectImageAt and ShowEntry index into.
  /// </summary>
  private void OnPageChanged(int index, int oldIndex)
  {
    this.CurrentPage = this.Pages[index];
    if (index == oldIndex)
    {
      return;
    }
  }

  /// <summary>
  /// Takes a value in thousandths and formats it as hours:mm:ss. For 3723000: 3723 s, 62 min, 1 h,
  /// then 2 min and 3 s remain, giving "1:02:03".
  /// </summary>
  private string FormatTime(int timet)
  {
    int time = timet / 1000;
    int minutes = time / 60;
    int hours = minutes / 60;
    minutes -= hours * 60;
    time -= hours * 3600 + minutes * 60;
    return hours + ":" + minutes.ToString("00") + ":" + time.ToString("00");
  }

  /// <summary>
  /// Rebuilds AllEntries and Pages from scratch; the order of the Add calls fixes where each kind
  /// of entry appears on the pages.
  /// </summary>
  private void BuildPages()
  {
    this.AllEntries = new List<AchievementEntry>();
    this.AddCollectibleEntries();
    this.AddTrackEntries();
    this.AddTriggeredEntries();
    this.Pages = new List<Page>();
    // The template canvas's image count sets the page size; the template itself is hidden and only
    // its clones are shown.
    this.ImagesPerPage = this.CanvasAchievements.GetAllControlsByType<Image>().Count;
    // Pages are rounded up, so 25 entries at 12 per page give 3 pages. With no entries, no page is
    // built and Pages[0] below fails.
    int contents = Mathf.CeilToInt(this.AllEntries.Count / (float)this.ImagesPerPage);
    this.CanvasAchievements.Visible = false;
    for (int i = 0; i < contents; ++i)
    {
      Canvas mapCanvas = this.CanvasAchievements.Clone(true) as Canvas;
      this.FillPage(mapCanvas, i, this.ImagesPerPage);
      this.CanvasSwipeContent.AddChild(mapCanvas);
      mapCanvas.Visible = true;
      mapCanvas.SetId("Content" + i);
      int startAt = this.ImagesPerPage * i;
      // The last page takes only the remaining entries: for 25 entries and 12 per page, page 2
      // starts at 24 with length 1.
      int length = startAt + this.ImagesPerPage < this.AllEntries.Count ? this.ImagesPerPage : this.AllEntries.Count - startAt;
      Page content = new Page
      {
        Canvas = mapCanvas,
        Entries = this.AllEntries.GetRange(startAt, length),
        Images = new List<Image>(mapCanvas.GetAllControlsByType<Image>()),
        RadioButtons = new List<RadioButton>(mapCanvas.GetAllControlsByType<RadioButton>())
      };
      this.Pages.Add(content);
    }
    this.CurrentPage = this.Pages[0];
    Rect rect = this.ImageDots.GetTextureCoords();
    // Each page shows a tenth of the dots texture, capped at the full width, so 3 pages use 0.3 of
    // it.
    rect.width = Mathf.Clamp01(this.Pages.Count * 0.1f);
    this.ImageDots.SetTextureCoords(rect);
  }

  /// <summary>
  /// Adds one entry per configured collectible, in configuration order. A collectible the player
  /// has no record of gets an unlocked-false placeholder at the level whose Id is "54".
  /// </summary>
  private void AddCollectibleEntries()
  {
    foreach (XmlAppCollectibleAchievement ca in Section.Collectibles)
    {
      var filter = new CollectibleFilter()
      {
        CollectibleId = ca.Id,
        Weather = ca.Weather
      };
      filter.Achievement = this.Manager.CollectibleAchievements.FirstOrDefault(filter.MatchesCollectible);
      bool unlocked = true;
      XmlAppAchievementLevel level = Section.Levels.FirstOrDefault(x => x.Id.Equals(54.ToString()));
      XmlAppAchievementLevel levelSuperAcheived = Section.Levels.FirstOrDefault(x => x.Id.Equals(40.ToString()));
      if (filter.Achievement != null)
      {
        // With a record, the entry's level is the section level whose Id equals the record's
        // level.
        level = this.Section.Levels.FirstOrDefault(filter.MatchesCollectibleLevel);
      }
      else
      {
        unlocked = false;
        int aux = Convert.ToInt32(level.Id);
        filter.Achievement = new LevelAchievement(Convert.ToInt32(filter.CollectibleId), 0, aux, filter.Weather, 0, 0);
      }
      // A level with Id "54" borrows the icon of level "40".
      string icon = level.Id.Equals(54.ToString()) ? levelSuperAcheived.Icon : level.Icon;
      var q = new AchievementEntry(ca.Icon, icon, filter.Achievement, unlocked);
      this.AllEntries.Add(q);
    }
  }

  /// <summary>
  /// Adds one entry per configured track, resolved from track name to id. Among the player's
  /// tournament achievements for that track, the first is used unless several exist.
  /// </summary>
  private void AddTrackEntries()
  {
    foreach (XmlAppAchievementTrack ct in Section.Tracks)
    {
      string gameId = ct.Name;
      var trackFilter = new TrackFilter
      {
        TrackId = Convert.ToString(State.Get<GameArgumentsBase>().FindTrackIdByName(gameId))
      };
      var trackLevels = this.Manager.TournamentAchievements.FindAll(trackFilter.MatchesTrack);
      TrackAchievement eData = trackLevels.Count > 0 ? trackLevels[0] : null;
      bool unlocked = true;
      string iconFrame = NotStartedMedalPath;
      if (eData != null)
      {
        var tournamentFilter = new TournamentFilter
        {
          TournamentId = eData.Id
        };
        XmlAppTournamentAchievement currentTournament = this.Section.Tournaments.FirstOrDefault(tournamentFilter.MatchesTournament);
        // With several results, the one whose tournament definition has the lowest Ranking wins;
        // for rankings 3 and 1 the one ranked 1 is kept.
        if (trackLevels.Count > 1)
        {
          foreach (TrackAchievement trackLevel in trackLevels)
          {
            var rankFilter = new TournamentRankFilter
            {
              RankedTournamentId = trackLevel.Id.ToString()
            };
            XmlAppTournamentAchievement tournament = this.Section.Tournaments.FirstOrDefault(rankFilter.MatchesRankedTournament);
            if (tournament != null && (currentTournament == null || tournament.Ranking < currentTournament.Ranking))
            {
              eData = trackLevel;
              currentTournament = tournament;
            }
          }
        }
        if (currentTournament != null)
        {
          iconFrame = currentTournament.Icon;
        }
      }
      else
      {
        // No result for the track gives a placeholder with -1 ids and zero variant, shown with the
        // not-started medal.
        unlocked = false;
        eData = new TrackAchievement(-1, 0, -1, Convert.ToInt32(trackFilter.TrackId), -1);
      }
      var q = new AchievementEntry(iconFrame, string.Empty, eData, unlocked);
      this.AllEntries.Add(q);
    }
  }

  /// <summary>
  /// Adds one entry per triggered achievement definition, with the definition's own icon.
  /// </summary>
  private void AddTriggeredEntries()
  {
    List<XmlAppTriggeredAchievement> triggeredAchievements = this.Section.GetAllTriggered();
    foreach (XmlAppTriggeredAchievement xmlAppTriggeredAchievement in triggeredAchievements)
    {
      var triggeredFilter = new TriggeredFilter
      {
        TriggeredId = xmlAppTriggeredAchievement.Id
      };
      TriggeredAchievement eData = this.Manager.TriggeredAchievements.FirstOrDefault(triggeredFilter.MatchesTriggeredAchievement);
      bool unlocked = true;
      string iconFrame = string.Empty;
      XmlAppTriggeredAchievement showAchievement = triggeredAchievements.FirstOrDefault(triggeredFilter.MatchesTriggeredDefinition);
      if (showAchievement != null)
      {
        iconFrame = showAchievement.Icon;
      }
      // A missing record gets a placeholder whose Variant is 1 when the offline profile has the
      // achievement flagged and 0 otherwise, so ApplyEntryState shows it lit or dimmed.
      if (eData == null)
      {
        unlocked = false;
        var eStatus = State.Get<OfflineProfileManager>().CurrentProfile.Achievements.HasTriggeredAchievement(Convert.ToInt32(triggeredFilter.TriggeredId));
        eData = new TriggeredAchievement(Convert.ToInt32(triggeredFilter.TriggeredId), eStatus == true ? 1 : 0);
      }
      var q = new AchievementEntry(iconFrame, string.Empty, eData, unlocked);
      this.AllEntries.Add(q);
    }
  }

  /// <summary>
  /// Decides whether data must be fetched first. When it must, it runs the transfer state as a
  /// child and returns; OnChildChanged later calls BuildGui.
  /// </summary>
  private void LoadData()
  {
    // Any profile other than the default one counts as connected.
    bool isConnected = State.Get<ProfileManager>().CurrentProfile.IsDefaultProfile == false;
    bool needsDownload = false;
   
    // Merge configs and local data.
    if (isConnected == true)
    {
      // Connected profiles fetch configs when none are loaded, plus any sync commands the manager
      // produces.
      if (this.Manager.Configs.Count == 0)
      {
        State.Get<StateNetworkTransfer>().AddCommand(new GetAchievementConfig());
        needsDownload = true;
      }
      List<ClientCommand> downloads = this.Manager.CreateSyncCommands();
      if (downloads.Count > 0)
      {
        State.Get<StateNetworkTransfer>().AddCommands(downloads);
        needsDownload = true;
      }
    }
    else if (this.Manager.Configs.Count == 0)
    {
      // For the default profile, configs are fetched with the offline command variant and errors
      // are silenced; the GUI is still built afterwards by OnChildChanged.
      State.Get<StateNetworkTransfer>().AddOfflineCommand(new GetAchievementConfig());
      State.Get<StateNetworkTransfer>().SilentError = true;
      needsDownload = true;
    }
    if (needsDownload == true)
    {
      this.RunChildState(State.Get<StateNetworkTransfer>());
      return;
    }
    this.BuildGui();
  }

  /// <summary>
  /// One icon slot: a texture, the achievement shown for it, and whether a real player record backs
  /// it (IsProgressive).
  /// </summary>
  public class AchievementEntry
  {
    /// <summary>
    /// The base icon path.
    /// </summary>
    public string BaseIcon;

    /// <summary>
    /// The icon suffix.
    /// </summary>
    public string IconSuffix;

    /// <summary>
    /// Whether the entry has progress.
    /// </summary>
    public bool IsProgressive;

    /// <summary>
    /// The icon texture.
    /// </summary>
    public Texture2D Texture;

    /// <summary>
    /// The achievement.
    /// </summary>
    public AchievementBase Achievement;

    public AchievementEntry(string baseIcon, string iconSuffix, AchievementBase achievement, bool isProgressive)
    {
      this.BaseIcon = baseIcon;
      this.IconSuffix = iconSuffix;
      // The texture path is the base icon plus the suffix; base "A" with suffix "B" loads
      // "Gui/Textures/AB.png", owned by the achievements state.
      this.Texture = AssetBundleManager.LoadAssetForOwner(State.Get<StateGameAchievements>(), "Gui/Textures/" + this.BaseIcon + this.IconSuffix + ".png") as Texture2D;
      this.Achievement = achievement;
      this.IsProgressive = isProgressive;
    }
  }

  /// <summary>
  /// One swipe page: its cloned canvas and the slice of AllEntries it shows; Images and Entries
  /// share indices.
  /// </summary>
  protected class Page
  {
    /// <summary>
    /// The entries.
    /// </summary>
    public List<AchievementEntry> Entries;

    /// <summary>
    /// The canvas.
    /// </summary>
    public Canvas Canvas;

    /// <summary>
    /// The images.
    /// </summary>
    public List<Image> Images;

    /// <summary>
    /// The radio buttons.
    /// </summary>
    public List<RadioButton> RadioButtons;
  }

  /// <summary>
  /// Predicate holder for SelectLevelByIndex; MatchedLevel must be set before MatchesSource is
  /// used, because MatchesSource reads its Id.
  /// </summary>
  private sealed class LevelFilter
  {
    /// <summary>
    /// The level index.
    /// </summary>
    internal int LevelIndex;

    /// <summary>
    /// The source achievement.
    /// </summary>
    internal LevelAchievement SourceAchievement;

    /// <summary>
    /// The matched level.
    /// </summary>
    internal XmlAppAchievementLevel MatchedLevel;

    internal bool MatchesLevelIndex(XmlAppAchievementLevel level)
    {
      // Compares the section level's Index with the index of the tapped level image.
      return level.Index == this.LevelIndex;
    }

    internal bool MatchesSource(LevelAchievement achievement)
    {
      // A record matches when id and weather equal the source's and its level equals the matched
      // level's numeric Id.
      bool matches = achievement.Id == this.SourceAchievement.Id && achievement.WeatherId == this.SourceAchievement.WeatherId && achievement.Level == Convert.ToInt32(this.MatchedLevel.Id);
      return matches;
    }
  }

  /// <summary>
  /// Predicate holder for AddCollectibleEntries; Achievement must be set before
  /// MatchesCollectibleLevel is called.
  /// </summary>
  private sealed class CollectibleFilter
  {
    /// <summary>
    /// The collectible id.
    /// </summary>
    internal string CollectibleId;

    /// <summary>
    /// The weather.
    /// </summary>
    internal int Weather;

    /// <summary>
    /// The achievement.
    /// </summary>
    internal LevelAchievement Achievement;

    internal bool MatchesCollectible(LevelAchievement achievement)
    {
      // The record's numeric id is compared as a string with the configured id, and weather must
      // be equal.
      bool matches = achievement.Id.ToString().Equals(this.CollectibleId) && achievement.WeatherId == this.Weather;
      return matches;
    }

    /// <summary>
    /// The level's Id string is compared with the record's level turned into a string.
    /// </summary>
    internal bool MatchesCollectibleLevel(XmlAppAchievementLevel level)
    {
      return level.Id.Equals(this.Achievement.Level.ToString());
    }
  }

  /// <summary>
  /// Predicate holder for selecting the tournament achievements of one track.
  /// </summary>
  private sealed class TrackFilter
  {
    /// <summary>
    /// The track id.
    /// </summary>
    internal string TrackId;

    internal bool MatchesTrack(TrackAchievement achievement)
    {
      // The achievement's track id is compared as a string with the resolved track id.
      return achievement.TrackId.ToString().Equals(this.TrackId);
    }
  }

  /// <summary>
  /// Predicate holder that matches a tournament definition with the numeric id of the first track
  /// result.
  /// </summary>
  private sealed class TournamentFilter
  {
    /// <summary>
    /// The tournament id.
    /// </summary>
    internal int TournamentId;

    internal bool MatchesTournament(XmlAppTournamentAchievement tournament)
    {
      // The definition's Id string is compared with the numeric id turned into a string.
      return tournament.Id.Equals(this.TournamentId.ToString());
    }
  }

  /// <summary>
  /// Predicate holder used while comparing the rankings of several results for one track.
  /// </summary>
  private sealed class TournamentRankFilter
  {
    /// <summary>
    /// The ranked tournament id.
    /// </summary>
    internal string RankedTournamentId;

    /// <summary>
    /// Matches the definition whose Id equals the given string.
    /// </summary>
    internal bool MatchesRankedTournament(XmlAppTournamentAchievement tournament)
    {
      return tournament.Id.Equals(this.RankedTournamentId);
    }
  }

  /// <summary>
  /// Predicate holder matching both player records and config definitions of one triggered
  /// achievement by its id string.
  /// </summary>
  private sealed class TriggeredFilter
  {
    /// <summary>
    /// The triggered achievement id.
    /// </summary>
    internal string TriggeredId;

    internal bool MatchesTriggeredAchievement(TriggeredAchievement achievement)
    {
      // The record's numeric id is compared in string form.
      return achievement.Id.ToString().Equals(this.TriggeredId);
    }

    /// <summary>
    /// Definition ids are compared directly as strings.
    /// </summary>
    internal bool MatchesTriggeredDefinition(XmlAppTriggeredAchievement definition)
    {
      return definition.Id.Equals(this.TriggeredId);
    }
  }

  /// <summary>
  /// Predicate holder used by ApplyEntryState to find the config for a level achievement.
  /// </summary>
  private sealed class ConfigMatchFilter
  {
    /// <summary>
    /// The collectible achievement.
    /// </summary>
    internal LevelAchievement Collectible;

    internal bool MatchesConfigForCollectible(AchievementConfig config)
    {
      // A config applies only when its id, weather and level all equal the achievement's.
      bool matches = config.id == this.Collectible.Id && config.weather == this.Collectible.WeatherId && config.level == this.Collectible.Level;
      return matches;
    }
  }
}
