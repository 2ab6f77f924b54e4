using System;
using System.Collections.Generic;
using App.Controls;
using App.Core;
using Avatars;
using CustomAvatar;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// State used to change player's avatar: one feature (dress, helmet, ...) is open at a time and
/// one of its variations is selected; a variation that is neither free nor bought has to be
/// purchased before it is kept. The avatar is saved to the profile when the state is left.
/// </summary>
public class StateGameAvatar : State {

	#region Nested Types

	/// <summary>
	/// One feature of the avatar: its variations, the first ones free (edition's FreeAvatarItems),
	/// the others unlocked by the economy item of the avatar model's feature.
	/// </summary>
	public class Feature {

		/// <summary>
		/// The first FreeCount variations are free; Count is at least FreeCount once the feature is
		/// built.
		/// </summary>
		public FeatureId Id;
		public int Count;
		public int FreeCount;
		public List<string> EconomyId = new List<string>();
		/// <summary>The value the feature had when it was opened (restored when a locked variation is left).</summary>
		public int OpenedValue;
		/// <summary>The variations that a random avatar may take: the free and bought ones.</summary>
		public List<int> RandomlySelectables = new List<int>();

		public string GetEconomyId(int index) {
			// Returns null past the end of EconomyId, which IsOwned treats as owned.
			return index < this.EconomyId.Count ? this.EconomyId[index] : null;
		}

		public bool IsOwned(int index) {
			if (index < this.FreeCount) {
				return true;
			}
			string id = this.GetEconomyId(index);
			// A variation with no economy id can't be bought, so it counts as owned and is never
			// locked.
			if (string.IsNullOrEmpty(id)) {
				return true;
			}
			// Beyond the free ones, a variation is owned while the inventory holds at least one of
			// its economy item.
			return State.Store<Game>().IabManager.Inventory.GetItemCounts().GetCount(id) > 0;
		}

		public void RefreshRandomlySelectables(StateGameAvatar state) {
			this.RandomlySelectables.Clear();
			for (int i = 0; i < this.Count; i++) {
				if (this.IsOwned(i)) {
					this.RandomlySelectables.Add(i);
				}
			}
		}
	}

	/// <summary>
	/// A variation of a feature. InAppItem is the item to buy while the variation is locked, null once it is owned.
	/// </summary>
	public class Item {

		public Feature AvatarFeatureDescriptor;
		public int Index;
		public XmlInAppItem InAppItem;
		public bool Locked;
		private readonly StateGameAvatar m_State;

		public Item(StateGameAvatar state, Feature feature, int index) {
			this.m_State = state;
			this.AvatarFeatureDescriptor = feature;
			this.Index = index;
			this.RefreshBoughtState();
		}

		public void RefreshBoughtState() {
			// Locked is read from the inventory each time; InAppItem stays null when the variation
			// is locked but no in-app item matches its economy id, and then the Buy button is
			// hidden.
			this.Locked = !this.AvatarFeatureDescriptor.IsOwned(this.Index);
			this.InAppItem = this.Locked ? this.m_State.FindInAppItem(this.AvatarFeatureDescriptor.GetEconomyId(this.Index)) : null;
		}
	}

	#endregion

	#region Member Variables

	public Button ButtonFeaturePrevious;
	public Button ButtonFeatureNext;
	public Button ButtonItemPrevious;
	public Button ButtonItemNext;
	public Button ButtonBuy;
	public Button ButtonRandom;
	public Label LabelFeature;
	public Label LabelItem;

	private readonly Random m_Random = new Random();
	private readonly List<Feature> m_Features = new List<Feature>();
	private AvatarData m_Avatar;

	/// <summary>The in-app items that unlock avatar variations (filled by OnPrepareFlow).</summary>
	protected List<XmlInAppItem> InAppItems = new List<XmlInAppItem>();

	/// <summary>The feature open now.</summary>
	protected Feature CurrentFeature;

	/// <summary>The variation selected in the open feature.</summary>
	protected Item SelectedItem;

	#endregion

	#region Properties

	/// <summary>The avatar as it is edited.</summary>
	public AvatarData Avatar {
		get {
			return this.m_Avatar;
		}
	}

	#endregion

	#region Methods

	/// <inheritdoc />
	public override void OnEnter() {
		base.OnEnter();
		AvatarCustomizer2.GetInstance().EnsureDressColors();
		this.m_Avatar = new AvatarData(State.Get<ProfileManager>().CurrentProfile.Settings);
		// OnPrepareFlow must fill InAppItems before the first OpenFeature below, since building
		// the selected Item looks up in-app items.
		this.OnPrepareFlow();
		this.BuildFeatures();

		this.SetLayout(GuiReader.LoadGui(this, "StateGameAvatar"));
		this.BindButton(this.ButtonFeaturePrevious);
		this.BindButton(this.ButtonFeatureNext);
		this.BindButton(this.ButtonItemPrevious);
		this.BindButton(this.ButtonItemNext);
		this.BindButton(this.ButtonBuy);
		this.BindButton(this.ButtonRandom);

		// With no features CurrentFeature stays null and every button click is ignored.
		this.OpenFeature(this.m_Features.Count > 0 ? this.m_Features[0] : null);
	}

	/// <inheritdoc />
	public override void OnExit() {
		if (this.CurrentFeature != null) {
			// A locked variation still selected on exit is rolled back to the value the feature
			// was opened with, so an unbought variation is never saved.
			this.CloseFeature(this.CurrentFeature, this.SelectedItem != null && this.SelectedItem.Locked);
		}
		if (this.m_Avatar != null) {
			AvatarCustomizer2.GetInstance().SaveFeatures(this.m_Avatar);
		}
		base.OnExit();
	}

	/// <summary>
	/// Fills InAppItems, the items that unlock avatar variations.
	/// </summary>
	protected virtual void OnPrepareFlow() {
		this.InAppItems = new List<XmlInAppItem>();
	}

	/// <summary>
	/// The player asked to buy the selected (locked) variation.
	/// </summary>
	protected virtual void OnPurchaseRequested() {
	}

	public XmlInAppItem FindInAppItem(string economyId) {
		if (string.IsNullOrEmpty(economyId) || this.InAppItems == null) {
			return null;
		}
		return this.InAppItems.Find(item => item.Id == economyId);
	}

	private void BuildFeatures() {
		this.m_Features.Clear();
		XmlGameEdition edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
		// Without an edition or its FreeAvatarItems, each feature has exactly one free variation.
		XmlGameFreeAvatarItems free = edition != null ? edition.FreeAvatarItems : null;
		AvatarCustomizer model = (AvatarCustomizer)UnityEngine.Object.FindObjectOfType(typeof(AvatarCustomizer));

		this.AddFeature(FeatureId.Dress, free != null ? free.DressCount : 1, model);
		this.AddFeature(FeatureId.Helmet, free != null ? free.HelmetCount : 1, model);
		this.AddFeature(FeatureId.Gloves, free != null ? free.GlovesCount : 1, model);
		this.AddFeature(FeatureId.Boots, free != null ? free.BootsCount : 1, model);
		this.AddFeature(FeatureId.SkiDesign, free != null ? free.SkisCount : 1, model);
		this.AddFeature(FeatureId.Bindings, free != null ? free.BindingsCount : 1, model);
		this.AddFeature(FeatureId.PlayerModel, free != null ? free.GenderCount : 1, model);
		this.AddFeature(FeatureId.SkinTone, free != null ? free.SkinToneCount : 1, model);
	}

	private void AddFeature(FeatureId id, int freeCount, AvatarCustomizer model) {
		Feature feature = new Feature();
		feature.Id = id;
		feature.FreeCount = freeCount;
		feature.Count = freeCount;
		AvatarFeature modelFeature = model != null ? model.FindFeature(id) : null;
		if (modelFeature != null) {
			feature.EconomyId.AddRange(modelFeature.EconomyId);
			// The model may add paid variations beyond the free ones, e.g. 3 free and 8 in the
			// model give Count 8, with 3..7 needing their economy item.
			feature.Count = Math.Max(freeCount, modelFeature.GetVariationCount());
		}
		feature.RefreshRandomlySelectables(this);
		this.m_Features.Add(feature);
	}

	private void BindButton(Button button) {
		if (button != null) {
			button.OnClick = this.OnButtonClicked;
		}
	}

	private void OnButtonClicked(Button button) {
		if (this.CurrentFeature == null) {
			return;
		}
		if (button == this.ButtonFeaturePrevious || button == this.ButtonFeatureNext) {
			// Count - 1 steps back one modulo the count, e.g. 8 features at index 0 give (0 + 7) %
			// 8 = 7.
			int step = button == this.ButtonFeatureNext ? 1 : this.m_Features.Count - 1;
			Feature next = this.m_Features[(this.m_Features.IndexOf(this.CurrentFeature) + step) % this.m_Features.Count];
			// Close before switching so a locked, unbought variation is rolled back first.
			this.CloseFeature(this.CurrentFeature, this.SelectedItem != null && this.SelectedItem.Locked);
			this.OpenFeature(next);
		} else if (button == this.ButtonItemPrevious || button == this.ButtonItemNext) {
			// At least 1 so the modulo never divides by zero; e.g. Count 5 at index 0, Previous
			// gives (0 + 4) % 5 = 4.
			int count = Math.Max(1, this.CurrentFeature.Count);
			int step = button == this.ButtonItemNext ? 1 : count - 1;
			this.SelectItem((this.SelectedItem.Index + step) % count);
		} else if (button == this.ButtonBuy) {
			if (this.SelectedItem != null && this.SelectedItem.InAppItem != null) {
				this.OnPurchaseRequested();
			}
		} else if (button == this.ButtonRandom) {
			foreach (Feature feature in this.m_Features) {
				if (feature.RandomlySelectables.Count > 0) {
					// Only free or owned variations are drawn, so a random avatar never needs a
					// purchase; features with none keep their value.
					this.SetValue(feature, feature.RandomlySelectables[this.m_Random.Next(feature.RandomlySelectables.Count)]);
				}
			}
			// Reopen so OpenedValue and the selection follow the new random value.
			this.OpenFeature(this.CurrentFeature);
		}
	}

	/// <summary>
	/// Opens the feature: its current value is selected and remembered.
	/// </summary>
	protected void OpenFeature(Feature feature) {
		this.CurrentFeature = feature;
		if (feature == null) {
			this.SelectedItem = null;
			return;
		}
		feature.OpenedValue = (int)this.m_Avatar.GetFeature(feature.Id);
		// SelectItem falls back to variation 0 if the stored value is out of range.
		this.SelectItem(feature.OpenedValue);
	}

	/// <summary>
	/// Closes the feature; with restore the value it had when it was opened is set back
	/// (the selected variation is locked and was not bought).
	/// </summary>
	protected void CloseFeature(Feature feature, bool restore) {
		if (feature == null) {
			return;
		}
		if (restore) {
			this.SetValue(feature, feature.OpenedValue);
		}
		if (feature == this.CurrentFeature) {
			// Reopening the current feature refreshes selection and labels to the restored value.
			this.OpenFeature(feature);
		}
	}

	private void SelectItem(int index) {
		if (index < 0 || index >= this.CurrentFeature.Count) {
			index = 0;
		}
		// A new Item is built on each selection so Locked and InAppItem reflect the inventory now.
		this.SelectedItem = new Item(this, this.CurrentFeature, index);
		// Locked variations are applied too, as a preview; CloseFeature rolls them back.
		this.SetValue(this.CurrentFeature, index);
		this.RefreshView();
	}

	private void SetValue(Feature feature, int value) {
		this.m_Avatar.SetFeature(feature.Id, value);
		AvatarCustomizer model = (AvatarCustomizer)UnityEngine.Object.FindObjectOfType(typeof(AvatarCustomizer));
		if (model != null) {
			AvatarFeature modelFeature = model.FindFeature(feature.Id);
			if (modelFeature != null) {
				modelFeature.SetSelectedIndex(value);
			}
			// Without an AvatarCustomizer in the scene only the data is changed.
			model.ApplyAppearance(this.m_Avatar);
		}
	}

	private void RefreshView() {
		if (this.LabelFeature != null) {
			// The feature id's name is shown when the table has no translation.
			this.LabelFeature.SetCaption(StringTable.TranslateWithFallback("StateGameAvatar." + this.CurrentFeature.Id, this.CurrentFeature.Id.ToString()));
		}
		if (this.LabelItem != null) {
			// One-based, e.g. Index 0 of 8 variations shows "1/8".
			this.LabelItem.SetCaption((this.SelectedItem.Index + 1) + "/" + this.CurrentFeature.Count);
		}
		if (this.ButtonBuy != null) {
			this.ButtonBuy.Visible = this.SelectedItem.InAppItem != null;
		}
	}

	#endregion

}
