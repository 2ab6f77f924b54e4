/*
 * Lists the bundle folders searched for GUI documents, by default only "Gui".
 */
using Magic.Gui.Unity.Controls;
using UnityEngine;

public class ResourceMapper : State
{
    public virtual string[] GetBundleFolders()
    {
        return new string[] { "Gui" };
    }
}
