/*
 * Ties the renderers of the listed objects to this component's enabled state: they are hidden on
 * Awake and on disable, and shown on enable. Null entries and objects without a renderer are
 * skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerRendererScript : MagicBehaviour {
    public List<GameObject> Targets = new List<GameObject>();

    /// <summary>
    /// Awake runs before the first OnEnable, so a component that starts enabled ends up showing its
    /// targets.
    /// </summary>
    public override void Awake() {
        base.Awake();
        foreach(GameObject target in Targets) {
            if (target != null && target.renderer != null) {
                target.renderer.enabled = false;
            }
        }
    }
    
    public override void OnDisable() {
        foreach(GameObject target in Targets) {
            if (target != null && target.renderer != null) {
                target.renderer.enabled = false;
            }
        }
        base.OnDisable();
    }

    public override void OnEnable() {
        base.OnEnable();
        foreach(GameObject target in Targets) {
            if (target != null && target.renderer != null) {
                target.renderer.enabled = true;
            }
        }
    }
}
