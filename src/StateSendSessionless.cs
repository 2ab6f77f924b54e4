/*
 * Base for states that send one batch of commands straight to the server and react to each answer.
 * A subclass queues commands with AddCommand and then calls Send. Each successful command is
 * passed to HandleResponse, while the first command or connection error stops processing and calls
 * Finish. Finish closes the protocol, keeps the batch readable as FinishedBatchRequest and closes
 * the state.
 */
using Magic.Game.Common;
using UnityEngine;
using App.Core;
using Networking;

public abstract class StateSendSessionless : State
{
    /// <summary>
    /// Selects the server URL that Send uses when it first opens the protocol, so subclasses set it
    /// before calling Send.
    /// </summary>
    protected int ProtocolIndex;

    private BatchRequest batchRequest;

    private BatchRequest finishedBatchRequest;

    private bool hadConnectionError;

    private bool hadError;

    private Http.GhostServerProtocol protocol;
    protected StateSendSessionless()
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

    public BatchRequest FinishedBatchRequest
    {
        get
        {
            return this.finishedBatchRequest;
        }
        private set
        {
            this.finishedBatchRequest = value;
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

    public Http.GhostServerProtocol Protocol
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

    public override void OnNotify(object n, ref bool o)
    {
        base.OnNotify(n, ref o);
        if (n is Http.ConnectionFailedEvent || n is Http.ConnectionClosedEvent || n is Http.ConnectionErrorEvent || n is Http.ErrorEvent)
        {
            this.HadError = (true);
            this.HadConnectionError = (true);
            this.Finish();
        }
    }
    public override void OnCommandCompleted(object n)
    {
        base.OnCommandCompleted(n);
        // After any error, later completions are ignored, so no response is handled after a
        // failure.
        if (this.HadError)
        {
            return;
        }
        ClientCommand ht = n as ClientCommand;
        if (ht == null)
        {
            return;
        }
        if (ht.HasError())
        {
            this.HadError = (true);
            this.Finish();
        }
        else
        {
            this.HandleResponse(ht);
        }
    }
    /// <summary>
    /// Called once for each successful command, while no error has occurred.
    /// </summary>
    protected abstract void HandleResponse(ClientCommand n);
    protected void AddCommand(ClientCommand n)
    {
        if (n == null)
        {
            Global.Placeholder();
            return;
        }
        n.Owner = (this);
        // Created lazily because Finish sets BatchRequest to null, so Send needs at least one
        // AddCommand since the last Finish.
        if (this.BatchRequest == null)
        {
            this.BatchRequest = new BatchRequest();
        }
        this.BatchRequest.Add(n);
    }
    protected virtual void Finish()
    {
        this.CloseProtocol();
        // Kept so subclasses and callers can still inspect the answered commands after the state
        // closes.
        this.FinishedBatchRequest = this.BatchRequest;
        this.BatchRequest = null;
        this.Close();
    }
    protected void Send()
    {
        this.HadError = (false);
        this.HadConnectionError = (false);
        if (this.BatchRequest.GetCount() == 0)
        {
            this.Finish();
            return;
        }
        // Finish closes the protocol every time, so each Send after a Finish opens a new one,
        // unlike StateNetworkTransferShop.
        if (this.Protocol == null)
        {
            GameArgumentsBase gameArgumentsBase = State.Get<GameArgumentsBase>();
            this.Protocol = new Http.GhostServerProtocol(new HttpConnection(this), gameArgumentsBase.GetServerUrl(this.ProtocolIndex), 0, gameArgumentsBase.Edition.FacebookGame);
            this.Protocol.Open(false);
        }
        if (this.Protocol != null)
        {
            this.Protocol.Enqueue(this.BatchRequest);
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
}
