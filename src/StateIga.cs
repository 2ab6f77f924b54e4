using System;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using App.Configuration;
using App.Core;
using AdGeometry;

/// <summary>
/// Maps ad location ids from config to control or scene object names. It puts ad textures on the
/// first registered state's layout and on scene objects whose names start with "HudIga".
/// </summary>
public class StateIga : State
{
    /// <summary>
    /// Only the first entry supplies the layout, so registration order decides which state gets the
    /// ads.
    /// </summary>
    private List<State> states = new List<State>();
    /// <summary>
    /// The key is the location id and the value is a name. The name's prefix (ButtonIga, ImageIga,
    /// HudIga) decides how the item is applied.
    /// </summary>
    private Dictionary<int, string> igaItems = new Dictionary<int, string>();
    private GameObject refreshedObject;
    private bool controlsApplied;

    public StateIga()
    {
    }

    public override void Awake()
    {
        base.Awake();
        LoadIgaItems();
        controlsApplied = false; 
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (State.GetInstance<AdManagerIga>().IsInitialized) return;

        // controlsApplied makes this run at most once after Awake.
        if (!controlsApplied && states.Count > 0 && states[0] != null && states[0].IsBuildFinished())
        {
            Control RootControl = (Control)states[0].RootControl;
            this.RefreshIgaControls(RootControl, refreshedObject, true);
            controlsApplied = true;
        }
    }
    /// <summary>
    /// Calling state needs to be added to make IGA button/images work correcty. From client code, call RegisterState(this).
    /// </summary>
    /// <param name="state">An active state which IGA images needs to be attached to.</param>
    public void RegisterState(State state)
    {
        Global.LogCategoryMessage(LogCat.STATE, "StateIga registering: " + state.name);
        // A state that is already registered is not added twice.
        if (!states.Contains(state))
        {
            Global.LogCategoryMessage(LogCat.STATE, "StateIga adding state: " + state.name);
            states.Add(state);
        }
    }

    /// <summary>
    /// cleans up when the state is gone
    /// </summary>
    /// <param name="state"></param>
    public void UnregisterState(State state)
    {
        // Null is ignored. Removing a state that was never registered does nothing.
        if (state != null)
        {
            states.Remove(state);
        }
    }

    /// <summary>
    /// used to add IGA to a GUI control and a 3D Button at once
    /// </summary>
    /// <param name="layout"></param>
    /// <param name="target"></param>
    public void RefreshIgaControls(Control layout, GameObject target, bool countView)
    {
        // Nothing is applied until the ad manager is initialized.
        if (State.GetInstance<AdManagerIga>().IsInitialized == false) return;
        this.ApplyControlButtons(layout, countView);
        this.ApplyHudTextures(target);
    }

    /// <summary>
    /// Fills in the ad slot list with the Id's provided from the client code  // On button,image id's
    /// </summary>
    /// 
    public void LoadIgaItems()
    {
        XmlAppSectionIgaAds AppSection = AppConfig2.GetSection<XmlAppSectionIgaAds>();
        if (AppSection != null)
        {
            foreach (XmlIgaItem AdSlot in AppSection.IgaItems)
            {
                if (AdSlot != null)
                { 
                    // The first entry for a location id wins. Later duplicates are logged and
                    // dropped.
                    if (igaItems.ContainsKey(AdSlot.LocationId))
                        Global.LogError("The Button " + AdSlot.Id + " has duplicated id " + Convert.ToString(AdSlot.LocationId), null);
                    else
					{
						igaItems[AdSlot.LocationId] = AdSlot.Id;
					}   
                }
            }
        }
    }

    public void RequestAdForLocation(int id)
    {
        // Ids that are not in the config are ignored.
        if(igaItems.ContainsKey(id))
            State.GetInstance<AdManagerIga>().CountView(id);
    }

    /// <summary>
    /// Refreshes the game object. need to be called at least once for this game object. it can be called multiple times, but register the game object once first.
    /// </summary>
    /// <param name="target">the object to be refreshed.</param>
    public void ApplyHudTextures(GameObject target)
    {
        if (target == null)
        {
            return;
        }
        // Remembered so that each ad item message in HandleMessage reapplies the textures to this
        // object.
        this.refreshedObject = target;

        foreach (int key in igaItems.Keys)
        {
            string txtname = igaItems[key];
            // Only HudIga names are scene objects. ButtonIga and ImageIga are handled by
            // ApplyControlButtons.
            if(txtname.StartsWith("HudIga")) // 3D Button located in some Scene
            {
                // GameObject.Find only returns active objects, so an object deactivated below is
                // not found on a later refresh.
                GameObject o = GameObject.Find(txtname);
                if (o == null)
                {
                    Global.LogCategoryWarning(LogCat.DIGA, "Can't find a defined gameobject with " + txtname + " in the scene");
                    continue;
                }
                else
                {
                    Texture2D texture = State.GetInstance<AdManagerIga>().GetTexture(key);
                    if (texture == null)
                    {
                        o.SetActive(false);
                        Global.LogCategoryWarning(LogCat.DIGA, "Couldn't find a texture for button = " + igaItems[key]);
                        continue;
                    }
                    // The object must carry a MeshRenderer. Reading .material gives this renderer
                    // its own material instance.
                    MeshRenderer meshRenderer = o.GetComponent<MeshRenderer>();
                    meshRenderer.material.mainTexture = texture;
                }
            }
            
        }
    }

    /// <summary>
    /// Refreshes the IGA buttons and images of a GUI layout. Any element whose id starts with
    /// ButtonIga or ImageIga and is configured as an IGA item is used.
    /// </summary>
    /// <param name="layout">the layout to be refreshed</param>
    /// <param name="countView">if it is true, a view is counted for each visible element</param>
    public void ApplyControlButtons(Control layout, bool countView)
    {
        if (layout == null)
        {
            return;
        }

        foreach (int id in this.igaItems.Keys)
        {
            if (!this.igaItems.ContainsKey(id))
            {
                continue;
            }

            string pth = this.igaItems[id]; 
            if (pth.StartsWith("ButtonIga"))
            {
                // Controls that are not in this layout are skipped without a log entry.
                Button button = layout.GetControlById<Button>(pth);
                if (button == null)
                {
                    continue;
                }
                            
                    Texture2D texture = State.GetInstance<AdManagerIga>().GetTexture(id);
                    if (texture == null)
                    {
                        Global.LogCategoryWarning(LogCat.DIGA, "Couldn't find a texture for button = " + igaItems[id]);
                        button.Visible = false;
                        continue;
                    }
                    button.SetBackground(texture);
                    string action = State.GetInstance<AdManagerIga>().GetLocationText(id);
                    // With no location text, the button keeps whatever OnClick it had before.
                    if (!string.IsNullOrEmpty(action))
                    {
                        button.OnClick = delegate (Button clicked)
                        {
                            OpenWebPage(action, id);
                        };

                    }

                    // This method only ever hides controls. A control hidden earlier stays hidden
                    // here and gets no view counted.
                    if (button.Visible && countView)
                    {
                        State.GetInstance<AdManagerIga>().CountView(id);
                    }
            }
            else if (pth.StartsWith("ImageIga"))
            {
                Image image = layout.GetControlById<Image>(pth);
                if (image == null)
                {
                    continue;
                }

                    Texture2D texture = State.GetInstance<AdManagerIga>().GetTexture(id);
                    if (texture == null)
                    {
                        Global.LogCategoryWarning(LogCat.DIGA, "Couldn't find a texture for image = " + igaItems[id]);
                        image.Visible = false;
                        continue;
                    }
                    image.SetTexture(texture);

                    if (image.Visible && countView)
                    {
                        State.GetInstance<AdManagerIga>().CountView(id);
                    }

            }

        }
    }

    /// <summary>
    /// Iga only: setting active, visible settings on a GUI layout. Game object is handled seperately
    /// </summary>
    /// <param name="layout">layout.</param>
    /// <param name="id">Ad content item.</param>
    public void ApplyAdEvent(Control layout, AdManager2.AdContentItem id)
    {
        // Location ids that are not configured are ignored.
        if (id == null || layout == null || !this.igaItems.ContainsKey(id.LocationId))
        {
            return;
        }

        string text = this.igaItems[id.LocationId];
        if (text.StartsWith("ButtonIga"))
        {
            Button buttton = layout.GetControlById<Button>(text);
            if (buttton != null)
            {
                Texture2D IroRelatedTexture = State.GetInstance<AdManagerIga>().GetTexture(id.LocationId);
                if (IroRelatedTexture == null)
                {
                    Global.LogCategoryError(LogCat.DIGA, "Couldn't find a texture for button = " + igaItems[id.LocationId] + "in state " + layout.GetState().ToString());
                    buttton.Visible = false;
                    return;
                }

                buttton.SetBackground(IroRelatedTexture);
                string Action = State.GetInstance<AdManagerIga>().GetLocationText(id.LocationId);

                if (!string.IsNullOrEmpty(Action))
                {
                    buttton.OnClick = delegate (Button clicked)
                    {
                        // Clicks go through OpenWebPageAndRecord, which also counts a view.
                        OpenWebPageAndRecord(Action, id.LocationId);
                    };
                }

                // Unlike ApplyControlButtons, this shows the control again and then always counts
                // a view.
                if (!buttton.Visible)
                {
                    buttton.Visible = true;
                }
                if (buttton.Visible)
                {
                    State.GetInstance<AdManagerIga>().CountView(id.LocationId);
                }
            }
        }
        if (text.StartsWith("ImageIga"))
        {
            Image Image = layout.GetControlById<Image>(text);
            if (Image != null)
            {
                Texture2D IroRelatedTexture2 = State.GetInstance<AdManagerIga>().GetTexture(id.LocationId);
                if (IroRelatedTexture2 == null)
                {
                    Global.LogCategoryError(LogCat.DIGA, "Couldn't find a texture for image = " + igaItems[id.LocationId]);
                    Image.Visible = false;
                    return;
                }
                Image.SetTexture(IroRelatedTexture2);

                if (!Image.Visible)
                {
                    Image.Visible = true;
                }
                if (Image.Visible)
                {
                    State.GetInstance<AdManagerIga>().CountView(id.LocationId);
                }
            }
        }
    }


    /// <summary>
    /// Applies ad item messages to the first registered state once its layout is built.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="handled"></param>
    public override void HandleMessage(object message, ref bool handled)
    {
        base.HandleMessage(message, ref handled);
        if (message is AdItemMessage)
        {
            AdItemMessage eventPost = message as AdItemMessage;
            // Messages that arrive before a state is registered and built are dropped, not queued.
            if(states.Count > 0 && states[0] != null && states[0].IsBuildFinished())
            {

                Control layout = (Control)states[0].RootControl;
                if (eventPost.Item != null)
                {
                    this.ApplyAdEvent(layout, eventPost.Item);
                    // Every ad item message also refreshes all HudIga objects. If no object was
                    // remembered yet, ApplyHudTextures just returns.
                    this.ApplyHudTextures(refreshedObject);
                }
            }
        }
    }

    /// <summary>
    /// open a webview used in ApplyControlButtons
    /// </summary>
    /// <param name="url"></param>
    /// <param name="id"></param>
    public void OpenWebPage(string url, int id)
    {
        WebViewPluginManager instance = this.GetPlugin<WebViewPluginManager>();
        instance.SendCommand("Open", new string[]
        {
            url
        });
        // Opening the page also counts a view for the location.
        State.GetInstance<AdManagerIga>().CountView(id);
    }

    /// <summary>
    /// open a webview used in ApplyAdEvent
    /// </summary>
    /// <param name="url"></param>
    /// <param name="id"></param>
    public void OpenWebPageAndRecord(string url, int id)
    {
        WebViewPluginManager instance = this.GetPlugin<WebViewPluginManager>();
        instance.SendCommand("Open", new string[]
        {
            url
        });
        State.GetInstance<AdManagerIga>().CountView(id);
    }
}
