using UnityEngine;
using Magic.Gui.Unity.Controls;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// <summary>The player's wallet on a screen's wallet canvas: its label "LabelCoins" shows the economy's coin count.
/// When the inventory changes (a purchase, a redeem, a gift) the shown count runs to the new count within a second;
/// the canvas is shown while the panel is active.</summary>
public class WalletPanel
{
	private const float kCountSeconds = 1f;

	private readonly Canvas canvas;
	private readonly Label labelCoins;
	private bool active;
	private float shownCoins;
	private int targetCoins;
	private float countSpeed;

	public WalletPanel(Canvas canvas)
	{
		this.canvas = canvas;
		// A null canvas is allowed; the label is then null and ShowCoins does nothing.
		this.labelCoins = (canvas != null) ? canvas.GetControlById<Label>("LabelCoins") : null;
		this.targetCoins = this.ReadCoins();
		// Starts at the current count, with no count-up.
		this.shownCoins = this.targetCoins;
		this.ShowCoins();
	}

	public bool IsActive()
	{
		return this.active;
	}

	public void SetActive(bool value)
	{
		this.active = value;
		if (this.canvas != null)
		{
			this.canvas.Visible = value;
		}
	}

	/// <summary>A message of the economy (the inventory changed, a purchase or redeem came in, a refresh): the shown
	/// count starts running to the new coin count.</summary>
	public void ReceiveMessage(object message)
	{
		if (message is IabManager.InventoryMessage || message is IabManager.RefreshMessage
			|| message is IabManager.PurchaseMessage || message is IabManager.RedeemMessage)
		{
			this.targetCoins = this.ReadCoins();
			// The speed is set so any change finishes in kCountSeconds: going from 0 to 500 coins
			// runs at 500 per second.
			this.countSpeed = Mathf.Abs(this.targetCoins - this.shownCoins) / kCountSeconds;
		}
	}

	/// <summary>The same as ReceiveMessage, for the notifications that a screen hands on.</summary>
	public void SetState(object message)
	{
		this.ReceiveMessage(message);
	}

	public void Update(float deltaTime)
	{
		if (this.shownCoins == this.targetCoins)
		{
			return;
		}
		// The count moves at least one coin per frame so small differences still end. Min and Max
		// stop exactly on the target, which the equality check above relies on.
		float step = Mathf.Max(this.countSpeed * deltaTime, 1f);
		this.shownCoins = (this.shownCoins < this.targetCoins)
			? Mathf.Min(this.shownCoins + step, this.targetCoins)
			: Mathf.Max(this.shownCoins - step, this.targetCoins);
		this.ShowCoins();
	}

	private int ReadCoins()
	{
		EconomyManager economy = State.Get<EconomyManager>();
		return (economy != null) ? economy.GetCoins() : 0;
	}

	private void ShowCoins()
	{
		if (this.labelCoins != null)
		{
			this.labelCoins.SetCaption(State.Get<EconomyManager>().GetInventoryName((int)this.shownCoins, false));
		}
	}
}
