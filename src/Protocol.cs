/*
 * Runs as a State reached through State.Get, which GetInstance wraps. Each ProtocolBase registers
 * itself here in its constructor, Update pumps every live protocol, and CloseAll resets every
 * connection on quit or hide. RemoveByConnection nulls entries instead of removing them, so the
 * index loop in Update keeps its positions when a protocol calls it from inside its own Update;
 * the nulls are purged after the loop.
 */
using System.Collections.Generic;
using System.Linq;
using App.Core;
using Http;
using Networking;

/// Top level wrapper for handling the state machine altogether across all protocols.
public class StateConnectionManager : State {
    public bool DebugBlockReceive;
    public int LogLevel = 10;
    private readonly List<ProtocolBase> m_networks = new List<ProtocolBase>();


    protected StateConnectionManager() {
    }

    public override void OnApplicationQuit() {
        CloseAll();
    }

    public override void OnHide() {
        base.OnHide();
        CloseAll();
    }

    // --------------------------------------

    public void Register(ProtocolBase n) {
        m_networks.Add(n);
    }

    // ---------------------------------
    // singleton accessor

    public static StateConnectionManager GetInstance() {
        return State.Get<StateConnectionManager>();
    }

    // -------------------------------------------------
    // accessors

    public bool HasProtocols() {
        var b = m_networks.Count != 0;
        // True only when at least one entry is not null.
        if (b) b = m_networks.Any(n => n != null);

        return b;
    }

    // ---------------------------------------
    // close all connections

    public void CloseAll() {
        // Resets connections but keeps the protocols registered; a connection shared by several
        // protocols is reset once for each of them.
        foreach (var n in m_networks) {
            if (n == null)
                continue;

            var mConnection = n.GetConnection();
            if (mConnection != null)
                mConnection.Reset();
            else
                Global.Placeholder();
        }
    }

    // ---------------------------------------
    // close all connections to this location

    public void RemoveByConnection(Connection conn) {
        for (var i = 0; i < m_networks.Count; i++) {
            // Compares connections by reference and clears every protocol that uses this one.
            if (m_networks[i] == null || m_networks[i].GetConnection() != conn)
                continue;

            m_networks[i] = null;
        }
    }

    // ---------------------------------------
    // core

    public void Update() {
        // Count is read on every pass, so a protocol registered during the loop is pumped in the
        // same pass.
        for (var i = 0; i < m_networks.Count; i++) {
            var n = m_networks[i];
            if (n == null)
                continue;

            n.Update();
        }

        // remove obsolete protocols

        m_networks.RemoveAll(n => n == null);
    }
}
