/*
 * Keeps a ParticleSystem's live particles inside a box of Size centred on this transform by
 * wrapping each axis, and sets their velocity to straight down at FallVelocity. This runs each
 * Update, and also from OnDrawGizmos when SimulateInEditor is set. A Lead wrapper also moves
 * itself along local forward by half the smaller of Size.x and Size.z.
 */
using UnityEngine;
using System.Linq;

public class ParticleWrapper : MonoBehaviour 
{
	public Vector3 Size;
	public float FallVelocity;
	public bool Lead = false;
	ParticleSystem.Particle[] particleArray = new ParticleSystem.Particle[5000];
	bool mSimulateInEditor = false;
	public bool SimulateInEditor
	{
		get
		{
			return mSimulateInEditor;
		}
		set
		{
			mSimulateInEditor = value;
		}
	}
	protected void AlignToEdge()
	{
		transform.localPosition = Vector3.forward * Mathf.Min(Size.x, Size.z) * 0.5f;
	}	
	
	protected float Wrap(float a, float b)
	{
		// C# % keeps the sign of a, so adding b and applying % again lands in [0, b): Wrap(-3, 10)
		// goes -3, then 7, then 7.
		return (a % b + b) % b;
	}
	
	
	public void OnDrawGizmos()
	{
		if(!SimulateInEditor)
		{
			return;
		}
		WrapParticles();
		if(this.Lead == true)
		{
			this.AlignToEdge();
		}
	}
	public void Update()
	{
		WrapParticles();
		if(this.Lead == true)
		{
			this.AlignToEdge();
		}
	}
	
	protected void WrapParticles()
	{
		ParticleSystem parSys = GetComponent<ParticleSystem>();
		if(parSys == null)
		{
			return;
		}
		int noP = parSys.GetParticles(particleArray); 
		Vector3 size = Size;
		Vector3 halfSize = size * 0.5f;
		Vector3 pos = transform.position;
		Vector3 minPos = pos - halfSize;
		for(int i = 0; i < noP; i++)
		{
			Vector3 at = particleArray[i].position;
			at.x = Wrap(at.x - minPos.x, size.x) + minPos.x;
			at.y = Wrap(at.y - minPos.y, size.y) + minPos.y;
			at.z = Wrap(at.z - minPos.z, size.z) + minPos.z;
			particleArray[i].position = at;
			particleArray[i].velocity= Vector3.down*FallVelocity;
		}
		parSys.SetParticles(particleArray, noP);
		
	}
}
