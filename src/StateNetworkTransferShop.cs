/*
 * Shared network state that other states fill with shop commands and then push. On show it sends
 * the whole batch as one request, and it closes when every command has answered or the connection
 * fails. After it closes, callers check the outcome through HadError, HadConnectionError and
 * FindCommand, which still read the finished batch. A new batch starts only with the first command
 * added after the state was hidden, so commands queued before a show travel together and results
 * stay readable until the next add. The protocol is created lazily and kept open across transfers.
 */
using UnityEngine;
using Magic.Game.Common;
using Magic.Game.Common.User;
using System.Collections.Generic;
using App.Core;
using System.Runtime.CompilerServices;
using Networking;
using AdGeometry;
using Http;

public class StateNetworkTransferShop : State
{
    /// <summary>
    /// Counts the answered commands of the current batch; it is reset when each transfer starts and
    /// on hide.
    /// </summary>
    private int completedCount;

    private BatchRequest batchRequest;

    private bool hadConnectionError;

    private bool hadError;

    private GhostServerProtocol protocol;

    /// <summary>
    /// True after hide, so the next AddToBatch replaces BatchRequest instead of appending to the
    /// finished batch.
    /// </summary>
    private bool startNewBatch = true;

    public StateNetworkTransferShop()
    {
    }

    public BatchRequest BatchRequest
    {
        get
        {
            return this.batchRequest;
        }
        private set
        {
            this.batchRequest = value;
        }
    }

    public bool HadConnectionError
    {
        get
        {
            return this.hadConnectionError;
        }
        private set
        {
            this.hadConnectionError = value;
        }
    }

    public bool HadError
    {
        get
        {
            return this.hadError;
        }
        private set
        {
            this.hadError = value;
        }
    }

    public GhostServerProtocol Protocol
    {
        get
        {
            return this.protocol;
        }
        private set
        {
            this.protocol = value;
        }
    }

    public override void Awake()
    {
        base.Awake();
        // A batch exists from the start, so GetCount and FindCommand work before any command is
        // added.
        this.BatchRequest = new BatchRequest();
    }

    public override void OnControlNodeAdded(ControlNode n)
    {
        base.OnControlNodeAdded(n);
        // A version-check state appearing ends the transfer.
        if (n is StateCheckVersion)
        {
            this.Close();
        }
    }

    public override void OnHide()
    {
        Timer.Clear();
        State.Get<MenuBarManager>().ShowLast(this);
        base.OnHide();
        this.completedCount = 0;
        this.startNewBatch = (true);
    }

    public override void OnShow()
    {
        base.OnShow();
        this.StartTransfer();
    }

    public override void OnNotify(object n, ref bool o)
    {
        base.OnNotify(n, ref o);
        // Any connection-level event sets both flags, so callers check HadConnectionError first to
        // tell it apart from a command error.
        if (n is ConnectionFailedEvent || n is ConnectionClosedEvent || n is ConnectionErrorEvent || n is ErrorEvent)
        {
            this.HadError = (true);
            this.HadConnectionError = (true);
            this.Complete();
        }
        if (this.HadError)
        {
            this.SetBusy(false);
        }
    }
    public override void OnCommandCompleted(object n)
    {
        ClientCommand ht = (ClientCommand)n;
        // Only commands of this batch count, matched by reference; a completion for any other
        // command does not advance the count.
        for (int i = 0; i < this.BatchRequest.GetCount(); i++)
        {
            if (this.BatchRequest.GetAt(i) == ht)
            {
                this.completedCount++;
                if (ht.HasError())
                {
                    this.HadError = (true);
                    Global.LogCategoryError(LogCat.NETWORK, string.Concat(new object[]
					{
						ht.GetCommandName(),
						": (",
						ht.GetErrorCode(),
						") ",
						ht.GetMessage()
					}), null);
                }
                break;
            }
        }
        // Closes once every command has answered: with three commands queued, it closes on the
        // third completion, with HadError set if any of them failed.
        if (this.BatchRequest.GetCount() > 0 && this.BatchRequest.GetCount() == this.completedCount)
        {
            this.Complete();
        }
        base.OnCommandCompleted(n);
    }
    public void AddCommand(ClientCommand n)
    {
        // Commands must be queued before the state is shown; adding one while it is active is
        // reported through Global.Fail.
        if (this.IsActive())
        {
            Global.Fail("StateNetworkTransfer.AddCommand: don't add commands, if the state is active!");
        }
        this.AddToBatch(n);
    }
    public void AddFetchInventoryCommand()
    {
        GameArgumentsBase gameArgumentsBase = State.Get<GameArgumentsBase>();
        string id = gameArgumentsBase.Edition.Id;
        this.AddCommand(new GameServerCalls.GetInventoryRequest(this, id));
    }
    public void AddRegisterPushCommand()
    {
        XmlUserConfig config = State.Get<UserConfigManager>().Config;
        GameArgumentsBase gameArgumentsBase = State.Get<GameArgumentsBase>();
        string editionId = gameArgumentsBase.Edition.Id;
        string language = config.Language;
        string pushMessageToken;
        // Only a token marked valid is sent; otherwise null is passed.
        if (config.PushMessageTokenValid)
        {
            pushMessageToken = config.PushMessageToken;
        }
        else
        {
            pushMessageToken = null;
        }
        this.AddCommand(new GameServerCalls.RegisterInstallationDeviceRequest(this, editionId, language, pushMessageToken));
    }
    public void AddInventoryUploadCommand(ItemCounts n, string o, bool p = false)
    {
        GameArgumentsBase gameArgumentsBase = State.Get<GameArgumentsBase>();
        string id = gameArgumentsBase.Edition.Id;
        // The counts are serialized together with the key o. The flag p is passed on as given:
        // StateApplyInventoryModification passes true, and it defaults to false.
        this.AddCommand(new GameServerCalls.SetInventoryRequest(this, id, n.Serialize(o), p));
    }
    public void AddCommands(List<ClientCommand> n)
    {
        using (List<ClientCommand>.Enumerator enumerator = n.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ClientCommand current = enumerator.Current;
                this.AddCommand(current);
            }
        }
    }
    /// <summary>
    /// Behaves exactly like AddCommand.
    /// </summary>
    public void AddOfflineCommand(ClientCommand n)
    {
        if (this.IsActive())
        {
            Global.Fail("StateNetworkTransfer.AddOfflineCommand: don't add commands, if the state is active!");
        }
        this.AddToBatch(n);
    }
    /// <summary>
    /// Returns the first command of type T in the current or just-finished batch, or null when
    /// there is none.
    /// </summary>
    public T FindCommand<T>() where T : ClientCommand
    {
        for (int i = 0; i < this.BatchRequest.GetCount(); i++)
        {
            if (this.BatchRequest.GetAt(i) is T)
            {
                return (this.BatchRequest.GetAt(i) as T);
            }
        }
        return default(T);
    }
    public List<T> FindCommands<T>() where T : ClientCommand
    {
        List<T> result = new List<T>();
        for (int i = 0; i < this.BatchRequest.GetCount(); i++)
        {
            if (this.BatchRequest.GetAt(i) is T)
            {
                result.Add((this.BatchRequest.GetAt(i) as T));
            }
        }
        return result;
    }
    private void CreateProtocol()
    {
        // Any existing protocol is closed before a new one replaces it.
        this.CloseProtocol();
        GameArgumentsBase gameArgumentsBase = State.Get<GameArgumentsBase>();
        // Always uses server URL index 1.
        this.Protocol = new GhostServerProtocol(new HttpConnection(this), gameArgumentsBase.GetServerUrl(1), 0, gameArgumentsBase.Edition.FacebookGame);
        this.Protocol.Open(false);
    }
    private void AddToBatch(ClientCommand n)
    {
        // Null commands are ignored. Each added command gets this state as Owner, so its
        // completion is reported here.
        if (n != null)
        {
            n.Owner = (this);
            if (this.startNewBatch)
            {
                this.BatchRequest = new BatchRequest();
                this.startNewBatch = (false);
            }
            this.BatchRequest.Add(n);
        }
    }
    private void CloseProtocol()
    {
        if (this.Protocol != null)
        {
            this.Protocol.Close();
            this.Protocol = null;
        }
    }
    private void Complete()
    {
        Timer.Clear();
        this.Close();
    }
    private void StartTransfer()
    {
        this.HadError = (false);
        this.HadConnectionError = (false);
        this.SetBusy(true);
        // An empty batch closes the state at once, with no error reported.
        if (this.BatchRequest.GetCount() == 0)
        {
            this.Complete();
            return;
        }
        if (this.Protocol == null)
        {
            this.CreateProtocol();
        }
        this.completedCount = 0;
        if (this.Protocol != null && this.BatchRequest.GetCount() > 0)
        {
            this.Protocol.Enqueue(this.BatchRequest);
        }
    }
}
