// Stand-in for the app store's billing behind the game's IabPlugin (Google Play / the App Store as the device's billing
// plug-in serves them): it lists the products the game asks for and keeps the game's stored purchase data, but a
// purchase is NOT PAID (answered "error;paymentnotavailable") unless a test's own call approved that product
// (Approve); only approved purchases are bought and restored.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Plugins
{
    public class AppStore : JavaPlugin
    {
        /// <summary>The store's prices by product id; products not listed cost 0,99.</summary>
        public readonly Dictionary<string, string> Prices = new Dictionary<string, string>();

        /// <summary>Purchases completed (product, order, time), what restore answers.</summary>
        public readonly List<string[]> Completed = new List<string[]>();

        public readonly Dictionary<string, string> Stored = new Dictionary<string, string>();

        private readonly List<string> approved = new List<string>();

        private string[] products = new string[0];

        private int lastOrder = 1000;

        /// <summary>The billing manager of the platform the game runs on.</summary>
        protected override string Receiver
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer ? "IabIosPlugin" : "IabAndroidPlugin"; }
        }

        /// <summary>A test's own call: the player pays for the next purchase of this product.</summary>
        public void Approve(string productId)
        {
            approved.Add(productId);
        }

        protected override void Answer(string methodName, string[] args)
        {
            switch (methodName)
            {
                case "init":
                    // iOS: package, product list, server; Android: key, product list
                    products = (args.Length > 1 ? args[1] : "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    SendProducts();
                    break;
                case "getProducts":
                    products = (args.Length > 0 ? args[0] : "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    SendProducts();
                    break;
                case "purchase":
                    if (!approved.Remove(args[0]))
                    {
                        Send("error", "paymentnotavailable");
                        break;
                    }
                    string[] purchase = { args[0], "GPA." + (++lastOrder), DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() };
                    Completed.Add(purchase);
                    Send("purchase", purchase[0], purchase[1], purchase[2]);
                    break;
                case "restore":
                    var restored = new List<string> { "restore" };
                    foreach (string[] done in Completed) restored.Add(Base64(string.Join(";", done)));
                    Send(restored.ToArray());
                    break;
                case "consumePurchases":
                case "terminate":
                    Send(methodName);
                    break;
                case "saveData":
                    Stored[args[0]] = args[1];
                    break;
                case "deleteInventory":
                    Stored.Clear();
                    Send(methodName);
                    break;
            }
        }

        public override T Call<T>(string methodName, params object[] args)
        {
            base.Call(methodName, args);
            string value;
            object stored = methodName == "loadData" && Stored.TryGetValue(args[0].ToString(), out value) ? value : "";
            return (T)stored;
        }

        /// <summary>The product list holds id;type pairs; each listed product goes back as base64 of "id;price;title;description;type".</summary>
        private void SendProducts()
        {
            var answer = new List<string> { "getProducts" };
            for (int i = 0; i + 1 < products.Length; i += 2)
            {
                string price;
                if (!Prices.TryGetValue(products[i], out price)) price = "€ 0,99";
                answer.Add(Base64(products[i] + ";" + price + ";" + products[i] + ";" + products[i] + ";" + products[i + 1]));
            }
            Send(answer.ToArray());
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
