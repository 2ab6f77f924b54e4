/*
 * Abstract state that the inventory states reach through State.Get: it holds a server-fetch flag
 * and the initialized flag, plus hooks for warnings, counts, names, the starting inventory and the
 * upload key.
 */
using UnityEngine;
using AdGeometry;

public abstract class EconomyManagerBase : State
{
    public bool GotInventoryFromServer;

    public abstract bool InventoryInitialized { get; set; }

    public abstract void ReportInventoryWarning(string message);

    public abstract int GetInventoryCount(int itemId, int index = 0, int defaultValue = -1);

    public abstract string GetInventoryName(int itemId, bool flag = false);

    public abstract ItemCounts CreateInitialInventory();

    public abstract int ClampInventoryIndex(int itemId, int index, int count);

    public abstract string GetInventoryKey();
}
