/*
 * Runs the in-game shop screen. It loads a layout variant, builds swipeable pages of cards from
 * store products and configured coin items, and keeps each card's buttons and badges in step with
 * the purchase inventory. Initialize must call LoadGui before ShowProducts, because ShowProducts
 * uses the spinner, swipe animator and page list that LoadGui creates. If store products are not
 * known yet, billing is refreshed and the pages are built later, when a ProductsMessage reaches
 * HandleMessage. Real-money buys go through a StateIab child, coin buys through a
 * StateGameShopConfirm child whose result comes back in OnChildClosed, and UpdateGui then
 * recomputes the cards.
 */
using System.Collections.Generic;
using System.Linq;
using AdGeometry;
using App.Configuration;
using App.Core;
using AppConfig;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Networking;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameShop : State
{
    // Containers

    public class StateHolder
    {
        public State State;
    }

    /// <summary>
    /// Holds the controls of one cloned entry canvas, looked up by fixed ids. It also holds the
    /// ItemId that FindCard and UpdateProductCard use to match the card to a product or item.
    /// </summary>
    public class ShopCardView
    {
        public Button ButtonBuy;
        public Button ButtonBuyItem;
        public Canvas Canvas;
        public Canvas CanvasCredits;
        public Label LabelCoinValue;
        /// <summary>
        /// Holds the store product id on product cards and the config item id on coin item cards;
        /// it is the key for card lookups.
        /// </summary>
        public string ItemId;
        public Image Image;
        public Image ImageObsolete;
        public Image ImageOwned;
        public Text Text;
        public Text TextRequired;
        public Text TextTitle;

        public ShopCardView(Canvas canvas)
        {
            Canvas = canvas;
            ButtonBuy = Canvas.GetControlById<Button>("ButtonBuy");
            ButtonBuyItem = Canvas.GetControlById<Button>("ButtonBuyItem");
            CanvasCredits = Canvas.GetControlById<Canvas>("CanvasCredits");
            LabelCoinValue = Canvas.GetControlById<Label>("LabelCoinValue");
            TextTitle = Canvas.GetControlById<Text>("TextTitle");
            ImageOwned = Canvas.GetControlById<Image>("ImageOwned");
            ImageObsolete = Canvas.GetControlById<Image>("ImageObsolete");
            Image = Canvas.GetControlById<Image>("Image");
            Text = Canvas.GetControlById<Text>("Text");
            TextRequired = Canvas.GetControlById<Text>("TextRequired");
        }
    }

    /// <summary>
    /// Holds one cloned page canvas and the cards placed on it. Slots that get no card are left
    /// out, so Cards can hold fewer than four entries.
    /// </summary>
    public class ShopPage
    {
        public Canvas Canvas;
        public List<ShopCardView> Cards;

        public ShopPage(Canvas canvas)
        {
            Canvas = canvas;
            Cards = new List<ShopCardView>();
        }

        public void AddCard(ShopCardView card)
        {
            Cards.Add(card);
        }
    }

    // Constants

    protected const int EntriesPerPage = 4;
    protected const string TexturesPath = "Gui/Textures/";
    protected const string ShopItemsPath = "ShopItems/";

    // Components

    [OptionalField] public Button Button60k;

    // Children

    [OptionalField] public Button ButtonDelete;
    [OptionalField] public Button ButtonPrint;
    [OptionalField] public Button ButtonRestore;
    public Canvas CanvasContent;
    public Canvas CanvasPage;
    public Canvas CanvasSwipe;
    public Canvas CanvasSwipeContent;
    public Canvas CanvasViewport;
    public Image ImageSpinner;
    public bool ShowSkiPage;
    public Image ImageDots;
    public Canvas CanvasDots;

    // Member

    private EconomyManager economy;
    /// <summary>
    /// Store products as reported by the billing manager. A null or empty list means the shop is
    /// still waiting for products; see HasProducts.
    /// </summary>
    private List<IabManager.Product> products = new List<IabManager.Product>();

    private InAppInventory inventory;

    // Containers

    private List<ShopPage> pages;

    // Utilities
    private SwipeAnimator swipeAnimator;

    private ImageSpinner spinner;

    // Callbacks

    public System.Action Callback;
    public StateGameShop()
    {
    }

    // Overrides

    public override void OnChildClosed(ControlNode child)
    {
        base.OnChildClosed(child);
        if (child is StateIab)
        {
            var iab = child as StateIab;
            if (!iab.WasError && Callback != null)
            {
                Callback();
            }
        }
        else
        {
            if (child is StateGameShopConfirm)
            {
                var confirm = child as StateGameShopConfirm;
                if (confirm.Confirmed)
                {
                    PurchaseItem(confirm.Item, 1);
                }
            }
        }
    }

    /// <summary>
    /// Drops the pages and the swipe animator, so the next Initialize creates a fresh animator
    /// through LoadGui and rebuilds the pages from scratch.
    /// </summary>
    public override void OnExit()
    {
        Timer.Reset();
        Callback = null;
        swipeAnimator = null;
        if (pages != null)
        {
            pages.Clear();
            pages = null;
        }
        ShowSkiPage = false;
        base.OnExit();
    }

    public void SetRaceDisplayMode(StateGameMobileRaceDisplay.DisplayMode mode)
    {
        State.Get<StateGameMobileRaceDisplay>().SetView(mode);
    }

    /// <summary>
    /// LoadGui has to run before ShowProducts, because ShowProducts relies on the spinner, swipe
    /// animator and hidden page template set up there. With no products yet, HandleMessage builds
    /// the pages once a ProductsMessage arrives.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        State.TrackEvent("shop");
        ShowChild<StateGameMobileRaceDisplay>().SetView(StateGameMobileRaceDisplay.DisplayMode.Hud);
        State.Get<IabManager>().QueueRedeems();
        economy = State.Get<EconomyManager>();
        inventory = State.Get<Game>().IabManager.Inventory;
        products = State.Get<Game>().IabManager.Products;
        LoadGui();
        if (HasProducts())
        {
            ShowProducts();
        }
        else
        {
            State.Get<IabManager>().RefreshBilling();
        }

        // This handler replaces the one LoadGui assigned; both forward to OnButtonClicked.
        if (ButtonDelete != null)
        {
            ButtonDelete.OnClick = OnDeleteClicked;
        }

        if (ButtonPrint != null)
        {
            ButtonPrint.OnClick = OnPrintClicked;
        }

        if (Button60k != null)
        {
            Button60k.OnClick = On60kClicked;
        }

        if (ButtonRestore != null)
        {
            ButtonRestore.OnClick = OnRestoreClicked;
        }
    }

    /// <summary>
    /// When products arrive, the pages are built and laid out. A purchase is reported to analytics
    /// and the trackers, then the cards are refreshed, while a redeem only refreshes them. A
    /// billing result message opens an error child on failure, unless StateIab is active.
    /// </summary>
    public override void HandleMessage(object message, ref bool handled)
    {
        base.HandleMessage(message, ref handled);
        Dictionary<string, string> parameters;
        if (message is IabManager.ProductsMessage)
        {
            Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "StateGameShop: received products");
            products = State.Get<Game>().IabManager.Products;
            if (HasProducts())
            {
                // RefreshLayout and LayoutPages follow BuildPages so the new page canvases are
                // placed side by side and the animator measures them.
                ShowProducts();
                CanvasSwipe.RefreshLayout();
                LayoutPages();
            }
        }
        else
        {
            if (message is IabManager.PurchaseMessage)
            {
                var purchaseMessage = message as IabManager.PurchaseMessage;
                Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "StateGameShop: purchase successful: " + purchaseMessage.Purchase);
                // The analytics parameters come from the economy manager, extended with the
                // product id and the name of the screen that hosts the shop.
                parameters = State.Get<EconomyManager>().BuildAnalyticsParams();
                parameters.Add("product", purchaseMessage.Purchase.ProductId);
                parameters.Add("parent", GetParentName());
                State.TrackEvent("purchase", parameters);
                State.Get<HasOffers>().TrackFirstDeposit(0);
                State.Get<HasOffers>().TrackPurchase();
                State.Get<FbPluginManager>().TrackFirstDeposit(0);
                State.Get<FbPluginManager>().TrackPurchase();
                products = State.Get<Game>().IabManager.Products;
                UpdateGui();
            }
            else
            {
                if (message is IabManager.RedeemMessage)
                {
                    var redeemMessage = message as IabManager.RedeemMessage;
                    Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "StateGameShop: consumed an product: " + redeemMessage.Purchase);
                    UpdateGui();
                }
                else
                {
                    if (message is IabManager.IabResultMessage)
                    {
                        var resultMessage = message as IabManager.IabResultMessage;
                        // While StateIab is active, the shop only logs a product-list error and
                        // returns, so no error child is opened from here.
                        if (State.Get<StateIab>().IsActive())
                        {
                            if (resultMessage.Result == IabManager.IabResult.ERROR_GET_PRODUCTS)
                            {
                                Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "StateGameShop: error get products");
                            }

                            return;
                        }

                        if (resultMessage.IsFailure())
                        {
                            string errorText = StateIab.GetResultMessage(resultMessage.Result);
                            ShowChild<StateError>().Text.SetCaption(errorText);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The swipe animator advances only while no modal state blocks the shop and the content canvas
    /// is visible. The spinner updates whenever it exists.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (!IsDisabledByModalState && swipeAnimator != null && CanvasContent != null && CanvasContent.Visible)
        {
            swipeAnimator.Update();
        }

        if (spinner != null)
        {
            spinner.Update();
        }
    }

    /// <summary>
    /// Checks the coin price before any dialog opens. With a price of 500 and an inventory count of
    /// 300 under "c", the error shows and no confirm dialog opens. Item is set on the confirm state
    /// before ShowChild so that its Initialize can display it.
    /// </summary>
    private void RequestItemPurchase(XmlInAppItem item)
    {
        int credits = economy.GetItemCredits(item.Id, string.Empty, 0, true);
        int coins = inventory.GetItemCounts().GetCount("c");
        if (credits > coins)
        {
            ShowChild<StateError>().Text.SetCaption(StringTable.Translate("StateGameShop.NotEnoughCredits"));
            return;
        }

        State.Get<StateGameShopConfirm>().Item = item;
        ShowChild<StateGameShopConfirm>();
    }

    /// <summary>
    /// Tells the optional debug buttons apart by reference; any other button does nothing.
    /// </summary>
    private void OnButtonClicked(Button button)
    {
        if (button == ButtonDelete)
        {
            ResetInventory();
            UpdateGui();
        }
        else
        {
            if (button == ButtonPrint)
            {
                State.Get<IabManager>().Inventory.LogInventory();
            }
            else
            {
                if (button == Button60k)
                {
                    // Grants 60000 to the "c" count, the same count RequestItemPurchase compares
                    // prices against.
                    State.Get<IabManager>().Inventory.GrantItem(string.Empty, 0, "c", 60000, true);
                }
                else
                {
                    if (button == ButtonRestore)
                    {
                        ShowChild<StateIab>().RestorePurchases();
                    }
                }
            }
        }
    }

    // Events

    private void ResetInventory()
    {
        // Resets the billing state, then gives the inventory modification state the initial
        // inventory from the economy config, serialized behind a "*,1," prefix, and shows that
        // state as a child.
        State.Get<Game>().IabManager.ResetBillingState();
        var modification = State.Get<StateApplyInventoryModification>();
        XmlEconomy economyConfig = AppConfig2.GetSection<XmlEconomy>();
        ItemCounts initialInventory = economyConfig.InitialInventory;
        string serialized = initialInventory.Serialize(string.Empty);
        modification.InventoryModification = "*,1," + serialized;
        ShowChild(modification);
    }

    /// <summary>
    /// EconomyManager decides whether the purchase succeeds. A false result is shown as not enough
    /// credits, and the cards are refreshed in either case.
    /// </summary>
    private void PurchaseItem(XmlInAppItem item, int count)
    {
        bool purchased = State.Get<EconomyManager>().PurchaseItem(item, count, GetParentName());
        if (purchased)
        {
            ShowChild<StateMessage>().Text.SetCaption(StringTable.Translate("StateGameShop.Purchased"));
        }
        else
        {
            ShowChild<StateError>().Text.SetCaption(StringTable.Translate("StateGameShop.NotEnoughCredits"));
        }

        UpdateGui();
    }

    /// <summary>
    /// Fills pages of four slots. Configured products for this application come first, in config
    /// order, then configured items not flagged HideInShop, and slots left over are hidden.
    /// </summary>
    private void BuildPages()
    {
        if (!HasProducts())
        {
            return;
        }

        pages = new List<ShopPage>();
        string applicationId = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        List<IabManager.Product> storeProducts = State.Get<Game>().IabManager.Products;
        List<XmlInAppProduct> productsLeft = AppConfig2.GetSection<XmlInAppBilling>().GetProductsForApplication(applicationId).ToList();
        List<XmlInAppItem> allItems = AppConfig2.GetSection<XmlInAppBilling>().GetItemsForApplication(applicationId);
        List<XmlInAppItem> itemsLeft = allItems.FindAll(candidate => !candidate.HideInShop);
        InAppInventory purchases = State.Get<Game>().IabManager.Inventory;
        int entryCount = itemsLeft.Count + products.Count;
        // The page count rounds up. For example, 6 entries give 6 / 4 = 1.5, so 2 pages, and slots
        // on the last page with nothing left to place are hidden.
        int pageCount = Mathf.CeilToInt(entryCount / 4f);
        for (int pageIndex = 0; pageIndex < pageCount; pageIndex++)
        {
            // Each page is a deep clone of the hidden CanvasPage template and stays hidden until
            // its slots are filled.
            Canvas pageCanvas = (Canvas) CanvasPage.Clone(true);
            pageCanvas.Visible = false;
            pageCanvas.SetId("CanvasContent" + pageIndex);
            CanvasSwipeContent.AddChild(pageCanvas);
            var page = new ShopPage(pageCanvas);
            for (int entryIndex = 0; entryIndex < 4; entryIndex++)
            {
                var entryCanvas = pageCanvas.GetControlById<Canvas>("CanvasEntry" + entryIndex);
                if (productsLeft.Count > 0)
                {
                    // A configured product gets a card only when the store list holds the same id.
                    // It is removed from the queue either way, so its slot then has no card.
                    var storeProduct = storeProducts.Find(candidate => candidate.ProductId == productsLeft[0].Id);
                    if (storeProduct != null)
                    {
                        bool owned = purchases.OwnsProduct(storeProduct.ProductId);
                        var card = new ShopCardView(entryCanvas);
                        card.ItemId = storeProduct.ProductId;

                        // The title is a translation keyed by the control's qualified id plus the
                        // product id. Without one, it is the store description cut before its
                        // first bracket, so "Pack A (extra)" becomes "Pack A".
                        string title = StringTable.TranslateWithFallback(card.TextTitle.GetQualifiedId() + "." + card.ItemId, string.Empty);
                        if (string.IsNullOrEmpty(title))
                        {
                            title = storeProduct.Description;
                            int bracketIndex = title.IndexOf('(');
                            if (bracketIndex > -1)
                            {
                                title = title.Substring(0, bracketIndex);
                                title = title.Trim();
                            }
                        }

                        card.TextTitle.SetCaption(title);

                        // Without a translated description, the card shows the store price string.
                        string description = StringTable.TranslateWithFallback(card.Text.GetQualifiedId() + "." + card.ItemId, string.Empty);
                        if (string.IsNullOrEmpty(description))
                        {
                            card.Text.SetCaption(storeProduct.Price);
                        }
                        else
                        {
                            card.Text.SetCaption(description);
                        }

                        card.TextRequired.Visible = false;
                        card.CanvasCredits.Visible = false;
                        card.ButtonBuyItem.Visible = false;

                        // If we have bought a megapack or similar
                        bool megaPackOwned = economy.IsProductOwned("MegaPack");

                        card.ButtonBuy.SetCaption(storeProduct.Title);
                        // Consumables stay buyable until the MegaPack product is owned; other
                        // products stay buyable until they are owned themselves.
                        card.ButtonBuy.Visible = storeProduct.IsConsumable() ? !megaPackOwned : !owned;
                        card.ButtonBuy.OnClick = button => ShowChild<StateIab>().Purchase(storeProduct.ProductId);
                        var configProduct = productsLeft.Find(candidate => candidate.Id == storeProduct.ProductId);
                        // The image defaults to ShopItems/<product id>.png under the textures
                        // path, unless the config product names its own image.
                        string imagePath = ShopItemsPath + storeProduct.ProductId + ".png";
                        if (configProduct != null && !string.IsNullOrEmpty(configProduct.Image))
                        {
                            imagePath = configProduct.Image;
                        }

                        card.Image.SetTexture(AssetBundleManager.LoadAssetForOwner(this, TexturesPath + imagePath) as Texture2D);
                        // Owned
                        card.ImageOwned.Visible = storeProduct.IsConsumable() && megaPackOwned ? false : !card.ButtonBuy.Visible;
                        // Obsolete
                        card.ImageObsolete.Visible = false;
                        // The owned badge set just before this mirrors the buy button, except that
                        // consumables show no badge once MegaPack is owned.
                        card.Image.RefreshLayout();
                        page.AddCard(card);
                    }

                    productsLeft.RemoveAt(0);
                }
                else
                {
                    if (itemsLeft.Count > 0)
                    {
                        // Coin items use ButtonBuyItem, which opens the confirm flow, and show
                        // their credit price. The click lambda captures this item rather than the
                        // shrinking queue.
                        XmlInAppItem item = itemsLeft[0];
                        var card = new ShopCardView(entryCanvas);
                        card.ItemId = item.Id;
                        card.ButtonBuyItem.OnClick = button => RequestItemPurchase(item);
                        int credits = economy.GetItemCredits(item.Id, string.Empty, 0, true);
                        card.LabelCoinValue.SetCaption(economy.GetInventoryName(credits, false));
                        card.TextTitle.SetCaption(StringTable.Translate(card.TextTitle.GetQualifiedId() + "." + item.Id));
                        card.Text.SetCaption(StringTable.Translate(card.Text.GetQualifiedId() + "." + item.Id));
                        string imagePath = ShopItemsPath + item.Id + ".png";
                        if (!string.IsNullOrEmpty(item.Image))
                        {
                            imagePath = item.Image;
                        }

                        card.Image.SetTexture(AssetBundleManager.LoadAssetForOwner(this, TexturesPath + imagePath) as Texture2D);
                        itemsLeft.RemoveAt(0);
                        page.AddCard(card);
                    }
                    else
                    {
                        entryCanvas.Visible = false;
                    }
                }
            }

            pages.Add(page);
            pageCanvas.Visible = true;
        }

        // The dots strip shows 10% of its texture per page, clamped to the whole texture, so 3
        // pages give width 0.3. LayoutPages then centres it.
        Rect dotsCoords = ImageDots.GetTextureCoords();
        dotsCoords.width = Mathf.Clamp01(pages.Count * 0.1f);
        ImageDots.SetTextureCoords(dotsCoords);
    }

    /// <summary>
    /// Disables the coin buy button of the card with this id, if a card has it.
    /// </summary>
    private void DisableItemButton(string itemId)
    {
        ShopCardView card = FindCard(itemId);
        if (card != null)
        {
            card.ButtonBuyItem.SetEnabled(false);
        }
    }

    /// <summary>
    /// Names the hosting screen for analytics: its root layout name, or its type name when it has
    /// no root control.
    /// </summary>
    private string GetParentName()
    {
        GuiLayout rootControl = Parent.RootControl;
        if (rootControl != null)
        {
            return rootControl.GetName();
        }

        return Parent.GetType().Name;
    }

    /// <summary>
    /// Returns the first card on any page whose ItemId matches, or null. It needs pages to be
    /// non-null, which LoadGui ensures by creating an empty list.
    /// </summary>
    private ShopCardView FindCard(string itemId)
    {
        foreach (ShopPage page in pages)
        {
            ShopCardView card = page.Cards.Find(candidate => candidate.ItemId == itemId);
            if (card != null)
            {
                return card;
            }
        }

        return null;
    }

    // Private

    private bool HasProducts()
    {
        return products != null && products.Count > 0;
    }

    private bool IsItemObsolete(XmlInAppItem item)
    {
        return false;
    }

    /// <summary>
    /// Places the pages side by side: page i moves right by i page widths from its own x, so with
    /// width 300 page 2 starts 600 further right. It then shifts the dots canvas by half the unused
    /// dots width, for example 200 * (1 - 0.3) * 0.5 = 70, and activates the animator, which
    /// measures the first page.
    /// </summary>
    private void LayoutPages()
    {
        if (pages == null || pages.Count == 0)
        {
            return;
        }

        for (int index = 0; index < pages.Count; index++)
        {
            Canvas canvas = pages[index].Canvas;
            canvas.SetX(canvas.GetBounds().x + canvas.GetBounds().width * index);
        }

        float offset = ImageDots.GetBounds().width * (1f - ImageDots.GetTextureCoords().width) * 0.5f;
        CanvasDots.SetX(CanvasDots.GetBounds().xMin + offset);
        swipeAnimator.Activate();
        var firstPage = pages[0];
        swipeAnimator.GetItemSize(firstPage.Canvas);
    }

    /// <summary>
    /// Picks one layout variant: debug when the debug flag is set, restore on iPhone, and default
    /// otherwise. The template and swipe canvases start hidden until products are shown.
    /// </summary>
    private void LoadGui()
    {
        var variants = new List<string>();
        if (Global.IsRuntimeFlagEnabled(FeatureFlags.DebugMode))
        {
            variants.Add("debug");
        }
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                variants.Add("restore");
            }
            else
            {
                variants.Add("default");
            }
        }

        SetRootControl((GuiLayout) GuiReader.LoadGui(this, "StateGameShop", variants));
        RootControl.LayoutCallback = LayoutPages;
        CanvasPage.Visible = false;
        CanvasSwipe.Visible = false;
        if (ButtonDelete != null)
        {
            ButtonDelete.OnClick = OnDeleteButtonClicked;
            ButtonDelete.Visible = Global.IsRuntimeFlagEnabled(FeatureFlags.DebugMode);
        }

        // The spinner runs until ShowProducts stops it.
        spinner = new ImageSpinner(ImageSpinner);
        spinner.Start();
        // An existing animator is reused; OnExit clears it, so after an exit a new one is created
        // here.
        if (swipeAnimator == null)
        {
            swipeAnimator = new SwipeAnimator(CanvasSwipe, SwipeAnimatorBase.SwipeAxis.Horizontal, SwipeAnimator.SnapAlignment.Middle);
            swipeAnimator.SnapToTouched = false;
            swipeAnimator.FadeEdges = false;
        }

        pages = new List<ShopPage>();
    }

    private string GetRequiredItem(XmlInAppItem item)
    {
        return string.Empty;
    }

    /// <summary>
    /// Builds the pages, lets the animator pick up the new page canvases, reveals the swipe area,
    /// stops the spinner and sets the state of each card.
    /// </summary>
    private void ShowProducts()
    {
        BuildPages();
        swipeAnimator.RebuildItems();
        CanvasSwipe.Visible = true;
        spinner.Stop();
        UpdateGui();
    }

    /// <summary>
    /// Refreshes the product cards first, then every configured item for this application. Items
    /// without a card, such as those hidden in the shop, are skipped by the FindCard check.
    /// </summary>
    private void UpdateGui()
    {
        if (products == null)
        {
            Global.LogCategoryMessage(LogCat.IN_APP_PURCHASE, "StateGameShop: updategui: products null");
            return;
        }

        if (products.Count > 0)
        {
            foreach (IabManager.Product product in products)
            {
                UpdateProductCard(product);
            }
        }

        string applicationId = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        List<XmlInAppItem> items = AppConfig2.GetSection<XmlInAppBilling>().GetItemsForApplication(applicationId);
        foreach (XmlInAppItem item in items)
        {
            UpdateItemCard(item);
        }
    }

    /// <summary>
    /// An item counts as owned when it is consumable and its inventory count is above zero. An
    /// owned item hides its buy button and coin price and shows the owned badge, unless it is
    /// obsolete. A required item, when present, replaces the buy button with a translated text and
    /// disables the price.
    /// </summary>
    private void UpdateItemCard(XmlInAppItem item)
    {
        ShopCardView card = FindCard(item.Id);
        if (card != null)
        {
            bool owned = item.Type == XmlInAppProduct.InAppType.CONSUMABLE && inventory.GetItemCounts().GetCount(item.Id) > 0;
            bool obsolete = IsItemObsolete(item);
            card.ButtonBuy.Visible = false;
            card.ImageObsolete.Visible = obsolete;
            card.ImageOwned.Visible = owned && !obsolete;
            card.ButtonBuyItem.Visible = !card.ImageObsolete.Visible && !card.ImageOwned.Visible;
            card.CanvasCredits.Visible = !owned;
            card.CanvasCredits.SetEnabled(true);
            string requiredItem = GetRequiredItem(item);
            if (string.IsNullOrEmpty(requiredItem))
            {
                card.TextRequired.Visible = false;
            }
            else
            {
                string requiredText = StringTable.Translate(card.TextRequired.GetQualifiedId());
                // The %item% placeholder in the translated text is replaced with the required
                // item's shop title.
                requiredText = requiredText.Replace("%item%", StringTable.Translate("StateGameShop.TextTitle." + requiredItem));
                card.TextRequired.SetCaption(requiredText);
                card.TextRequired.Visible = true;
                card.CanvasCredits.SetEnabled(false);
                card.ButtonBuyItem.Visible = false;
            }
        }
    }

    /// <summary>
    /// Returns true only for a bundle-type config product whose referenced items and products are
    /// all owned. A missing reference list counts as satisfied.
    /// </summary>
    private bool IsBundleComplete(IabManager.Product product)
    {
        string applicationId = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        XmlInAppProduct configProduct = AppConfig2.GetSection<XmlInAppBilling>().GetProductsForApplication(applicationId).Find(candidate => candidate.Id == product.ProductId);
        if (configProduct.Type != XmlInAppProduct.InAppType.BUNDLE_NON_CONSUMABLE)
        {
            return false;
        }

        if (configProduct.ItemRefs != null && configProduct.ItemRefs.Any(candidate => !State.Get<IabManager>().Inventory.OwnsProduct(candidate.Id)))
        {
            return false;
        }

        if (configProduct.ProductRefs != null && configProduct.ProductRefs.Any(candidate => !State.Get<IabManager>().Inventory.OwnsProduct(candidate.Id)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Recomputes one product's card. Consumables follow MegaPack ownership, other products stay
    /// buyable until owned or until their bundle is complete, and the obsolete badge shows for a
    /// complete bundle that is neither owned nor buyable.
    /// </summary>
    private void UpdateProductCard(IabManager.Product product)
    {
        foreach (ShopPage page in pages)
        {
            ShopCardView card = page.Cards.Find(candidate => candidate.ItemId == product.ProductId);
            if (card != null)
            {
                InAppInventory purchases = State.Get<Game>().IabManager.Inventory;
                bool owned = purchases.OwnsProduct(product.ProductId);
                bool bundleComplete = IsBundleComplete(product);
                bool megaPackOwned = economy.IsProductOwned("MegaPack");
                card.ButtonBuy.Visible = product.IsConsumable() ? !megaPackOwned : !owned && !bundleComplete;
                card.ImageOwned.Visible = owned;
                card.ImageObsolete.Visible = !card.ImageOwned.Visible && !card.ButtonBuy.Visible && bundleComplete;
            }
        }
    }

    // Events

    private void OnDeleteClicked(Button button)
    {
        // These button handlers all forward to OnButtonClicked, which tells the buttons apart.
        OnButtonClicked(button);
    }

    private void OnPrintClicked(Button button)
    {
        OnButtonClicked(button);
    }

    private void On60kClicked(Button button)
    {
        OnButtonClicked(button);
    }

    private void OnRestoreClicked(Button button)
    {
        OnButtonClicked(button);
    }

    private void OnDeleteButtonClicked(Button button)
    {
        OnButtonClicked(button);
    }
}
