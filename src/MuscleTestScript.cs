using Achievements;
using Skiing;
using UnityEngine;

/// <summary>
/// Places the skier's model on the rig with the give of his body (MuscleSimulation): while an animation is
/// forced (start, finish, crash) the model sits on the rig, else it lags behind the rig's acceleration.
/// With CalculateExtraHeight the model stands on the rig by its stance height.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class MuscleTestScript : MonoBehaviour
{
	public bool ForceAnimation;
	public bool ForceForceAnimation;
	public bool CalculateExtraHeight = true;
	public float ExtraHeight = 0.1f;
	public Vec3 ApplyAcceleration;

	private readonly MuscleSimulation simulation = new MuscleSimulation();
	private float timeScale = 1f;

	// a new model on the rig: the body rests and gives at the normal speed
	public void Initialize()
	{
		simulation.Reset();
		timeScale = 1f;
	}

	// a replayed skier gives at the speed that the replay runs at
	public void SetTimeScale(float scale)
	{
		timeScale = scale;
	}

	// the model's colliders take part in collisions or not (off while the skier's ragdoll is active)
	public void SetCollisions(bool enabled)
	{
		// Passing true includes colliders on inactive children, so they are switched as well.
		foreach (Collider collider in GetComponentsInChildren<Collider>(true))
		{
			collider.enabled = enabled;
		}
	}

	// back on the rig: the body rests
	public void A(RigidBody rig)
	{
		simulation.Reset();
		Place(rig);
	}

	// one step with the rig: the body gives under ApplyAcceleration unless an animation is forced
	public void a(RigidBody rig)
	{
		// While an animation is forced the simulation is reset every step, so the model sits
		// exactly on the rig.
		if (ForceAnimation || ForceForceAnimation)
		{
			simulation.Reset();
		}
		else
		{
			// The step scales with replay speed; for example, a fixedDeltaTime of 0.02 at scale
			// 0.5 steps 0.01.
			simulation.Step(ApplyAcceleration, Time.fixedDeltaTime * timeScale);
		}
		Place(rig);
	}

	/// <summary>
	/// aE and A(state) pair up: a state captured here can be restored later.
	/// </summary>
	public MuscleSimulation.MuscleState aE()
	{
		return simulation.Capture();
	}

	public void A(MuscleSimulation.MuscleState state)
	{
		simulation.Restore(state);
	}

	private void Place(RigidBody rig)
	{
		Vec3 position = rig.Lw + simulation.Offset;
		if (CalculateExtraHeight)
		{
			// The model is raised by ExtraHeight along column 1 of rig.Lx.
			position = position + rig.Lx.GetColumn(1) * ExtraHeight;
		}
		transform.position = position.ToVector3();
		transform.rotation = rig.Lx.ToRotation().ToQuaternion();
	}
}
