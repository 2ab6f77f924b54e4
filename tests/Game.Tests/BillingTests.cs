using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Core;
using Plugins;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>J34: in-app billing on an iPhone through the game's IabManager and StateIab, against the app store
    /// stand-in (a purchase is not paid unless the test approves it).</summary>
    [Collection("EngineLoop")]
    public class BillingTests
    {
        private static IabManager BootOnIPhone(List<string> log)
        {
            string assets = RacePlay.Assets;
            Application.dataPath = assets;
            // A fresh persistent folder, the plugin reset and the cleared prefs keep one test's
            // purchases from showing in another.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "billing-" + Path.GetRandomFileName());
            Application.platform = RuntimePlatform.IPhonePlayer;
            Directory.SetCurrentDirectory(Path.GetDirectoryName(assets));
            AndroidPlugin.Reset();
            PlayerPrefs.DeleteAll();
            EngineLoop.Reset();
            StringTable.Destroy();
            EngineLoop.LogWritten += (type, text) => log.Add(type + " " + text);
            EngineLoop.StartScene(typeof(RootNode));
            for (int i = 0; i < 6; i++) EngineLoop.RunFrame();
            ControlNode.GetRoot().AddChild(State.Get<MenuBarManager>()); // where the application puts it
            State.Get<GameArgumentsBase>().SetEdition("WorldCup");
            // where the mobile game puts it once the edition has in-app billing (MobileGame.CreateIabManager)
            IabManager iab = State.Get<IabIosManager>();
            ControlNode.GetRoot().AddChild(iab);
            iab.RequeueRedeems();
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            return iab;
        }

        [Fact]
        public void J34_ProductsAreListedAPurchaseIsRefusedUnpaidAndAPaidOneIsKeptAndRestored()
        {
            var log = new List<string>();
            IabManager iab = BootOnIPhone(log);
            PluginsTests.Listener listener = new GameObject("listener").AddComponent<PluginsTests.Listener>();
            ControlNode.GetRoot().AddChild(listener);

            // Prices come formatted for the edition's culture.
            Assert.Equal(new[] { "credits1 € 0,99 CONSUMABLE", "megapack € 0,99 BUNDLE_NON_CONSUMABLE" },
                iab.Products.Select(p => p.ProductId + " " + p.Price + " " + p.ProductType));
            Assert.True(iab.Inventory.IsEmpty());

            StateIab shop = State.Get<StateIab>();
            ControlNode.GetRoot().AddChild(shop);
            shop.Purchase("credits1");
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            // Exactly one result message: the unpaid purchase is refused once.
            var unpaid = (IabManager.IabResultMessage)Assert.Single(listener.Heard.OfType<IabManager.IabResultMessage>());
            Assert.Equal(IabManager.IabResult.ERROR_PAYMENT_NOT_AVAILABLE, unpaid.Result);
            Assert.True(shop.WasError);
            Assert.Contains("Payment is not available.", EngineLoop.GuiText); // the message box shows the refusal
            Assert.Contains("Retry", EngineLoop.GuiText);
            Assert.Empty(iab.Inventory.GetPurchases());

            // The purchase is approved before the event, so the store reports it as paid.
            AndroidPlugin.IabPlugin.Approve("megapack");
            iab.ProcessBillingEvent("megapack");
            EngineLoop.RunFrame();
            IabManager.Purchase bought = Assert.Single(listener.Heard.OfType<IabManager.PurchaseMessage>()).Purchase;
            Assert.Equal("megapack", bought.ProductId);
            Assert.True(iab.Inventory.OwnsProduct("megapack"));
            Assert.True(iab.Products.Single(p => p.ProductId == "megapack").Owned);
            Assert.Equal(IabManager.RedeemState.Idle, iab.RedeemStatus); // nothing consumable to redeem

            // the inventory was saved: a new manager loads the purchase from the secure storage
            string saved = iab.SecureStorage.GetString("b");
            // A separate inventory is loaded from the saved string; the manager's own inventory is
            // not used.
            Assert.True(AdGeometry.InAppInventory.Load(iab, saved).OwnsProduct("megapack"));

            iab.StartBillingSession(); // restore: the store gives the paid purchase back, the inventory knows it already
            EngineLoop.RunFrame();
            var restored = Assert.Single(listener.Heard.OfType<IabManager.RestoreMessage>());
            Assert.Equal("megapack", Assert.Single(restored.Purchases).ProductId);
            // Still one purchase: the restore added no duplicate.
            Assert.Single(iab.Inventory.GetPurchases());
        }

        [Fact]
        public void AConsumableWaitsForItsRedemptionAndTheWalletOffersRetryWhenTheServerCannotBeReached()
        {
            var log = new List<string>();
            IabManager iab = BootOnIPhone(log);
            AndroidPlugin.IabPlugin.Approve("credits1");
            iab.ProcessBillingEvent("credits1");
            EngineLoop.RunFrame();
            // A paid consumable stays listed as unredeemed until its voucher arrives.
            IabManager.Purchase bought = Assert.Single(iab.Inventory.GetUnredeemedPurchases());
            Assert.Equal("credits1", bought.ProductId);
            Assert.False(iab.Inventory.OwnsProduct("credits1")); // a consumable is not owned: its voucher brings the items

            EngineLoop.RunFrame(); // the redemption request fails: no voucher server
            Assert.Equal(IabManager.RedeemState.Failed, iab.RedeemStatus);
            Assert.Single(iab.Inventory.GetUnredeemedPurchases()); // kept for the next attempt

            StateGameMobileWalletStatus wallet = State.Get<StateGameMobileWalletStatus>();
            ControlNode.GetRoot().AddChild(wallet);
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            Assert.Contains("StateGameMobileWalletStatus.Error", EngineLoop.GuiText);
            // Click is true only when a button with that text was drawn.
            Assert.True(EngineLoop.Click("Retry"));
            EngineLoop.RunFrame();
            Assert.Equal(IabManager.RedeemState.Pending, iab.RedeemStatus); // queued again
        }
    }
}
