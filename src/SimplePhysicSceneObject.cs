/*
 * Unity component that ties a scene object with a Rigidbody and a Collider to a physics body
 * described by PhysicsObjectInfo. Awake gives each instance a scene-unique Id and removes the
 * component if the Rigidbody or Collider is missing, and Start forces the Rigidbody kinematic. The
 * body is handed in from outside through SetBody. SyncAllBodies snaps every body back to its
 * described pose, and LateUpdate places the transform from the body's interpolated pose each
 * frame. The simulation step used for interpolation is static, so one value serves every instance.
 */
using Http;
using System;
using UnityEngine;
using App.Core;

[ObfuscatorSkipMonoBehaviour, ExecuteInEditMode]
public class PhysicsSceneObject : MonoBehaviour
{
    private Transform cachedTransform;

    public BodyDescription PhysicsObjectInfo;

    private BodyBase body;

    /// <summary>
    /// Shared by every instance; SetSimulationStep sets it, and LateUpdate passes it to the
    /// interpolator.
    /// </summary>
    private static float simulationStep;

    /// <summary>
    /// -1 means unassigned, and Awake then picks a free Id.
    /// </summary>
    public int Id = -1;

    [System.Runtime.CompilerServices.CompilerGenerated]
    [System.Runtime.CompilerServices.SpecialName]
    private BodyBase GetBody()
    {
        return this.body;
    }

    [System.Runtime.CompilerServices.CompilerGenerated]
    [System.Runtime.CompilerServices.SpecialName]
    public void SetBody(BodyBase value)
    {
        this.body = value;
    }

    [System.Runtime.CompilerServices.CompilerGenerated]
    [System.Runtime.CompilerServices.SpecialName]
    private static float GetSimulationStep()
    {
        return PhysicsSceneObject.simulationStep;
    }

    [System.Runtime.CompilerServices.CompilerGenerated]
    [System.Runtime.CompilerServices.SpecialName]
    public static void SetSimulationStep(float value)
    {
        PhysicsSceneObject.simulationStep = value;
    }

    public void Awake()
    {
        this.cachedTransform = base.transform;
        // The array includes this instance, so its length counts it too.
        PhysicsSceneObject[] sceneObjects = (PhysicsSceneObject[])UnityEngine.Object.FindObjectsOfType(typeof(PhysicsSceneObject));
        if (this.Id == -1)
        {
            // Starts at the count minus 1 and counts up past taken values. With three objects
            // holding 0, 2 and -1, the new one tries 2, finds it taken and settles on 3.
            this.Id = sceneObjects.Length - 1;
            while (Array.Exists(sceneObjects, o => o != this && o.Id == this.Id))
            {
                this.Id++;
            }
        }
        PhysicsSceneObject[] others = sceneObjects;
        // Duplicates are only logged, not resolved; they can arise when Ids are set by hand.
        for (int i = 0; i < others.Length; i++)
        {
            PhysicsSceneObject physicsSceneObject = others[i];
            if (physicsSceneObject.Id == this.Id && physicsSceneObject != this)
            {
                Global.LogCategoryError(LogCat.PHYSICS, "PhysicsSceneObject on " + physicsSceneObject.gameObject.name + " has to same Id as " + base.gameObject.name, physicsSceneObject.gameObject);
            }
        }
        Rigidbody rigidbody = base.GetComponent<Rigidbody>();
        if (rigidbody == null)
        {
            Global.LogCategoryError(LogCat.PHYSICS, "PhysicsSceneObject on " + base.gameObject.name + " needs a Rigidbody component.", base.gameObject);
            // Destroying the component, not the object, leaves the GameObject in the scene without
            // this script.
            UnityEngine.Object.Destroy(this);
            return;
        }
        Collider collider = base.GetComponent<Collider>();
        if (collider == null)
        {
            Global.LogCategoryError(LogCat.PHYSICS, "PhysicsSceneObject on " + base.gameObject.name + " needs a Collider component.", base.gameObject);
            UnityEngine.Object.Destroy(this);
            return;
        }
    }

    public void Start()
    {
        Rigidbody rigidbody = base.GetComponent<Rigidbody>();
        // Kinematic stops Unity's own physics from moving the object, so its pose comes from
        // LateUpdate.
        if (rigidbody != null && !rigidbody.isKinematic)
        {
            Global.LogCategoryWarning(LogCat.PHYSICS, "Rigidbody on " + base.gameObject.name + " is not Kinematic, forcing kinematic", base.gameObject);
            rigidbody.isKinematic = true;
        }
    }

    /// <summary>
    /// For each instance with a body, writes PhysicsObjectInfo's pose into the interpolator, lets
    /// RestoreState apply it, zeroes force and velocity, and turns the body off and on again. Each
    /// such instance needs a non-null PhysicsObjectInfo.
    /// </summary>
    public static void SyncAllBodies()
    {
        PhysicsSceneObject[] sceneObjects = (PhysicsSceneObject[])UnityEngine.Object.FindObjectsOfType(typeof(PhysicsSceneObject));
        if (sceneObjects == null || sceneObjects.Length == 0)
        {
            return;
        }
        PhysicsSceneObject[] others = sceneObjects;
        for (int i = 0; i < others.Length; i++)
        {
            PhysicsSceneObject physicsSceneObject = others[i];
            BodyBase body = physicsSceneObject.GetBody();
            if (body != null)
            {
                Achievements.CameraTransition interpolator = body.interpolator;
                interpolator.SetPosition(physicsSceneObject.PhysicsObjectInfo.Position);
                interpolator.SetRotation(physicsSceneObject.PhysicsObjectInfo.Rotation);
                body.RestoreState();
                body.SetForce(Achievements.Vec3.Zero);
                body.SetVelocity(Achievements.Vec3.Zero);
                body.Disable();
                body.Enable();
            }
        }
    }

    /// <summary>
    /// The interpolated rotation is applied first. The position then has the rotated CenterOffset
    /// subtracted, which undoes the offset BodyDescription added to Position. For example, an
    /// offset of (0,1,0) under the identity rotation with the body at (1,3,3) places the transform
    /// at (1,2,3).
    /// </summary>
    public void LateUpdate()
    {
        if (this.GetBody() == null)
        {
            return;
        }
        Achievements.CameraTransition interpolator = this.GetBody().interpolator;
        Quaternion rotation = interpolator.InterpolateRotation(PhysicsSceneObject.GetSimulationStep()).ToQuaternion();
        Vector3 offset = Vector3.zero;
        if (this.PhysicsObjectInfo != null)
        {
            offset = rotation * this.PhysicsObjectInfo.CenterOffset.ToVector3();
        }
        this.cachedTransform.rotation = rotation;
        this.cachedTransform.position = interpolator.InterpolatePosition(PhysicsSceneObject.GetSimulationStep()).ToVector3() - offset;
    }
}
