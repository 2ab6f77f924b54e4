using App.Core;
using UnityEngine;

public class StateRetreiveUrl : State
{
    public string Url;

    /// <summary>
    /// The data that was retrieved.
    /// </summary>
    private string data;

    /// <summary>
    /// The URL request object.
    /// </summary>
    private WWW www;

    public System.Action<string> UrlReceivedCallback;

    /// <summary>
    /// Called before entering the state.
    /// </summary>
    public override void OnShow()
    {
        base.OnShow();
        Global.LogCategoryMessage(LogCat.GAMEPLAY, "calling url: " + this.Url);
        // Reset so a failed request hands the callback an empty string instead of an earlier
        // result.
        this.data = string.Empty;
        this.www = new WWW(this.Url);
    }

    /// <summary>
    /// Called once per frame after LateUpdate, only gets called if the state is visible.
    /// Checks if the Url is already retrieved.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (this.www == null)
        {
            Global.LogMessage("www is null");
        }

        if (this.www != null && this.www.isDone)
        {
            // get result
            if (this.www.error == null)
            {
                this.data = this.www.text;
            }

            // Clean object
            this.www.Dispose();
            // Cleared so the completion branch runs only once; any later frame logs the null
            // message instead.
            this.www = null;

            // Close state
            this.Done();
        }
    }

    /// <summary>
    /// Closes this state and calls the UrlReceivedCallback, if exists.
    /// </summary>
    private void Done()
    {
        // Close runs before the callback, so the callback always runs after this state has closed.
        this.Close();

        if (this.UrlReceivedCallback != null)
        {
            this.UrlReceivedCallback(this.data);
        }
    }
}
