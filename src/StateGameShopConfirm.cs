/*
 * Shows a modal confirmation for a coin purchase of either one item or a bundle, whichever of Item
 * or Bundle was set last, since each setter clears the other. The caller sets one of them before
 * showing the state. Initialize loads the layout, fills in the text, image and coin price, and
 * wires the buttons. OK or Cancel stores Confirmed and closes the dialog, and the shop reads
 * Confirmed and Item in its OnChildClosed.
 */
using System.Collections.Generic;
using App.Core;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

public class StateGameShopConfirm : State
{
    // Containers

    public class PurchaseBundle
    {
        public string BundleId;
        /// <summary>
        /// A value of -1 marks the cost as not yet computed; TotalCoinCost fills it on first read.
        /// </summary>
        private int coinCost = -1;
        public List<XmlInAppItem> Items = new List<XmlInAppItem>();
        public Texture2D Image;
        public string TextDescription;

        public PurchaseBundle(List<XmlInAppItem> items, Texture2D image, string textDescription, string bundleId)
        {
            BundleId = bundleId;
            Image = image;
            TextDescription = textDescription;
            Items = items;
        }

        /// <summary>
        /// Sums the credit price of each item once and caches the total, so items priced 100 and
        /// 250 give 350. Later changes to Items do not change the cached value.
        /// </summary>
        public int TotalCoinCost
        {
            get
            {
                if (coinCost < 0)
                {
                    coinCost = 0;
                    foreach (XmlInAppItem item in Items)
                    {
                        coinCost += State.Get<EconomyManager>().GetItemCredits(item.Id, string.Empty, 0, true);
                    }
                }

                return coinCost;
            }
        }
    }

    // Constants

    protected const string TexturesPath = "Gui/Textures/";
    protected const string ShopItemsPath = "ShopItems/";
    public Button ButtonCancel;
    public Button ButtonOk;
    public Image ImageItem;
    private XmlInAppItem item;

    private PurchaseBundle bundle;

    // Children

    public Label LabelCoins;
    public Text TextItem;
    public Text TextTitle;

    // Member

    private EconomyManager economy;
    private bool confirmed;

    // Constructor

    public StateGameShopConfirm()
    {
    }

    public bool Confirmed
    {
        get { return confirmed; }

        private set
        {
            confirmed = value;
        }
    }

    /// <summary>
    /// Setting an item clears any bundle, and setting Bundle clears the item, so at most one of
    /// them is set.
    /// </summary>
    public XmlInAppItem Item
    {
        get { return item; }

        set
        {
            item = value;
            bundle = null;
        }
    }

    public PurchaseBundle Bundle
    {
        get { return bundle; }

        set
        {
            bundle = value;
            item = null;
        }
    }

    // Functions

    public override void OnExit()
    {
        State.Get<MenuBarManager>().ShowLast(this);
        base.OnExit();
    }

    /// <summary>
    /// The dialog is modal, so the shop beneath is blocked. Registering with the menu bar manager
    /// pairs with the ShowLast call in OnExit.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        IsModal = true;
        State.Get<MenuBarManager>().Register(this);
        SetRootControl((GuiLayout) GuiReader.LoadGui(this, "StateGameShopConfirm"));
        economy = State.Get<EconomyManager>();
        if (Item != null)
        {
            ShowItem(Item);
        }
        else
        {
            if (Bundle != null)
            {
                ShowBundle(Bundle);
            }
        }

        ButtonOk.OnClick = OnOkClicked;
        ButtonCancel.OnClick = OnCancelClicked;
    }

    private void OnButtonClicked(Button button)
    {
        // Confirmed is true only for the OK button; Cancel leaves it false.
        Confirmed = button == ButtonOk;
        Close();
    }

    private void ShowBundle(PurchaseBundle purchaseBundle)
    {
        if (purchaseBundle == null)
        {
            Global.LogError("0");
            Close();
        }

        // Assigning through the property keeps Item cleared.
        Bundle = purchaseBundle;
        TextItem.SetCaption(purchaseBundle.TextDescription);
        ImageItem.SetTexture(purchaseBundle.Image);
        LabelCoins.SetCaption(economy.GetInventoryName(purchaseBundle.TotalCoinCost, false));
    }

    private void ShowItem(XmlInAppItem inAppItem)
    {
        if (inAppItem == null)
        {
            Global.LogError("1");
            Close();
        }

        Item = inAppItem;
        string imagePath = ShopItemsPath + Item.Id + ".png";
        if (!string.IsNullOrEmpty(Item.Image))
        {
            imagePath = Item.Image;
        }

        int credits = economy.GetItemCredits(Item.Id, string.Empty, 0, true);
        // The title comes from a confirm-specific translation key and falls back to the shop's
        // title key for the same item.
        string title = StringTable.TranslateWithFallback("StateGameShopConfirm.TextTitle." + Item.Id, string.Empty);
        if (string.IsNullOrEmpty(title))
        {
            title = StringTable.Translate("StateGameShop.TextTitle." + Item.Id);
        }

        TextItem.SetCaption(title);
        ImageItem.SetTexture(AssetBundleManager.LoadAssetForOwner(this, TexturesPath + imagePath) as Texture2D);
        LabelCoins.SetCaption(economy.GetInventoryName(credits, false));
    }

    // Events

    private void OnOkClicked(Button button)
    {
        OnButtonClicked(button);
    }

    private void OnCancelClicked(Button button)
    {
        OnButtonClicked(button);
    }
}
