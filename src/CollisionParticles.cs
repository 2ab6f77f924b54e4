/*
 * Turns physics collisions into particle effects: each contact emits sparks at once and queues a
 * smoke puff whose colour is sampled from a feature-map texture seen through a separate camera.
 * FixedUpdate emits the queued puffs together and clears the limiter boxes. While
 * UseParticleLimiter is on, those boxes cap how many contacts within one box produce particles
 * between flushes. Without the feature camera or texture, sampling falls back to white.
 */
using UnityEngine;
using System.Collections.Generic;

[ObfuscatorSkipMonoBehaviour]
public class CollisionParticles : MonoBehaviour
{
	/// <summary>
	/// A smoke emission held until the next flush; by the legacy Emit argument order, EmitMinEnergy
	/// is passed as particle size and EmitMaxEnergy as energy.
	/// </summary>
	public class QueuedBurst
	{
		public Color EmitColor;
		public float EmitMinEnergy;
		public Vector3 EmitPosition;
		public float EmitMaxEnergy;
		public Vector3 EmitVelocity;
	} 
	
	public Camera FeatureCam;
	
	public float AlphaFactor = 2;
	public FeatureMapTexture FeatureMap;
	
	public float LimiterBoxSize = 2;
	public float LimiterDuration = 0.02f;
	public int LimiterParticlesPerBox = 1;
	
	public ParticleEmitter ParticleSystem;
	public bool UseParticleLimiter = true;
	
	/// <summary>
	/// Parallel lists: m_LimiterCount[i] counts contacts that fell inside box i, and both are
	/// cleared together on every flush.
	/// </summary>
	private List<Bounds> m_LimiterBounds = new List<Bounds>();
	private List<int> m_LimiterCount = new List<int>();
	private List<QueuedBurst> mParticlesSizeTime = new List<QueuedBurst>();
	
	private float m_ParticleLimiterResetTimer;
	
	protected void  EmitSparks (Vector3 pPos, Vector3 pVel, Color32 pColor)
	{
		int count = 20;
		
		float velMag = pVel.magnitude;
		
		// The particle count grows with speed: at speed 10, n = (int)(20*10*0.1)+10 = 30.
		int n = (int)(count*velMag*0.1f)+10;
		
		Vector3 fwdNormed = pVel*(1/velMag);
		Vector3 right = new Vector3(fwdNormed.z,0,-fwdNormed.x);
		Vector3 up = Vector3.Cross(fwdNormed, right);
		float wt = velMag*0.2f;
		
		// Capped to 0.05–0.5, so each spark keeps between 0.01 and 0.01 + cool of its scattered
		// velocity, e.g. 0.01–0.51 at speed 10.
		float cool = Mathf.Clamp(velMag*0.1f,0.1f,1) * 0.5f;
		
		pColor.a = 200;
		
		for (int i = 0; i < n; i++)
		{
			
			float up2 = Random.Range(0.05f,0.2f);
			float size = Random.Range(1.5f,3.5f);
			
			Vector3 offset = right*Random.Range(-wt,wt) + up*Random.Range(-wt,wt) + fwdNormed*Random.Range(-wt,wt);
			
			Vector3 vel = pVel + offset;
			
			float m = 1-Mathf.Pow(Random.Range(0.0f,1.0f),2);
			vel *= cool*m + 0.01f;
			if (vel.y > 0)
			{
				vel.y *= 0.5f;
			}
			// By the legacy Emit argument order, up2 is the particle size and size is its energy.
			ParticleSystem.Emit(pPos, vel, up2, size, pColor);
		}
	}
	
	public void     FlushPendingParticles()
	{
		foreach ( QueuedBurst particle in mParticlesSizeTime)
		{
            ParticleSystem.Emit(particle.EmitPosition, particle.EmitVelocity, particle.EmitMinEnergy, particle.EmitMaxEnergy, particle.EmitColor);
		}
		
		mParticlesSizeTime.Clear();
		m_LimiterBounds.Clear();
		m_LimiterCount.Clear();
		
		m_ParticleLimiterResetTimer = Time.fixedTime + LimiterDuration;
	}
	
	public void FixedUpdate()
	{
		// With the limiter off the queue flushes every fixed step; otherwise it waits until
		// LimiterDuration after the previous flush.
		if (!UseParticleLimiter || m_ParticleLimiterResetTimer <= Time.fixedTime)
		{
			FlushPendingParticles();
		}
	}
	
    protected Color SampleFeatureColor(Vector3 Pos)
	{
		if (FeatureCam == null || FeatureMap == null)
			return Color.white;
		
		FeatureCam.aspect = 1;
		
		Texture2D featureMap = FeatureMap.FeatureMap;
		
		Vector3 viewportPoint = FeatureCam.WorldToViewportPoint(Pos);
		
		// Viewport 0–1 coordinates are scaled to pixel indices: x 0.5 on a 256-wide map gives
		// column 128.
		int w = (int)(viewportPoint.x*featureMap.width);
		int h = (int)(viewportPoint.y*featureMap.height);
		
		Color col = featureMap.GetPixel(w,h); 
		
		col = Color.Lerp(col,FeatureMap.BlendColor,FeatureMap.BlendFactor);
		
		// An Alpha8 map holds its data only in alpha, so alpha becomes grey; other formats
		// brighten by 0.2*(1-BlendFactor), e.g. +0.1 at BlendFactor 0.5.
		if (featureMap.format == TextureFormat.Alpha8)
		{
			col.r = col.a;
			col.g = col.a;
			col.b = col.a;
		}
		else // makre smokealpha texture a bit lighter
		{
			col.r += 0.2f * (1-FeatureMap.BlendFactor);
			col.g += 0.2f * (1-FeatureMap.BlendFactor);
			col.b += 0.2f * (1-FeatureMap.BlendFactor);
		}
		col.a = 1;
		return col;
	}

	public void     OnCollisionEnter(Collision collision)
	{
		if (ParticleSystem == null)
		{
			return;
		}
		
		float minImpact = 0.0f;
		
		const float timeout = 6;
		float size = 5;
		
		Vector3 relativeVelocity = collision.relativeVelocity;
		
		float relVelocity = relativeVelocity.magnitude;
		if (relVelocity > minImpact)
		{
			Vector3 colli = Vector3.zero;
			foreach(ContactPoint c in collision.contacts)
			{
				colli += c.point;
			}
			// The average contact point gives one colour for every contact of this collision.
			colli *= 1f/collision.contacts.Length;
			
			Color col = SampleFeatureColor(colli);
			Color col2 = col;
			
			foreach(ContactPoint c in collision.contacts)
			{
				if (UseParticleLimiter)
				{
					bool hasFoundGroup = true;
					bool useParticle = true;
					// A contact inside an existing box bumps its count and is dropped once the
					// count reaches LimiterParticlesPerBox; with the default of 1, only the
					// contact that created the box emits until the next flush.
					for (int i = 0; i < m_LimiterBounds.Count; i++)
					{
						Bounds bounds = m_LimiterBounds[i];
						if (bounds.Contains(c.point))
						{
							hasFoundGroup = false;
							m_LimiterCount[i]++;
							if (m_LimiterCount[i] >= LimiterParticlesPerBox)
							{
								useParticle = false;
							}
							break;
						}
					}
					
					// True only when no box contains the point, so a new box is centred on it with
					// a count of 1.
					if (hasFoundGroup)
					{
						m_LimiterBounds.Add(new Bounds(c.point, new Vector3(LimiterBoxSize,LimiterBoxSize,LimiterBoxSize)));
						m_LimiterCount.Add(1);
					}
					
					if (!useParticle)
					{
						continue;
					}
				}
				
				
				Vector3 vel = Vector3.Reflect(collision.relativeVelocity, c.normal);
				
				// Spark brightness rises by 0.025 per emitting contact and accumulates across
				// contacts.
				col.r += 0.025f;
				col.g += 0.025f;
				col.b += 0.025f;
				
				EmitSparks( c.point, vel, col);
				
				float md = vel.magnitude;
				// Smoke alpha is 0.04 * reflected speed * AlphaFactor: speed 10 with AlphaFactor 2
				// gives 0.8.
				col2.a = 10*md*0.004f*AlphaFactor;
				
				mParticlesSizeTime.Add( new QueuedBurst
									{
										EmitPosition = c.point + Vector3.up*0.3f,
										EmitVelocity = Vector3.zero, 
										EmitMinEnergy = size,
										EmitMaxEnergy = timeout,
										EmitColor = col2
									});
			}
		}
	}
	
	public void     OnCollisionStay(Collision collision)
	{
		if (ParticleSystem == null)
		{
			return;
		}
		
		const float timeout = 6;
		const float size = 5;
		Vector3 hitPoint = Vector3.zero;
		float md = 0;
		
		// Stay events gate on the other body's transform position; if that position is inside any
		// box, the whole event is skipped.
		if (UseParticleLimiter)
		{
			for (int i = 0; i < m_LimiterBounds.Count; i++)
			{
				Bounds bounds = m_LimiterBounds[i];
				if (bounds.Contains(collision.transform.position))
				{
					return;
				}
			}
			
			m_LimiterBounds.Add(new Bounds(collision.transform.position, new Vector3(LimiterBoxSize,LimiterBoxSize,LimiterBoxSize)));
			m_LimiterCount.Add(1);
		}
		
		foreach (ContactPoint c in collision.contacts)
		{
			hitPoint += c.point;
			md += collision.relativeVelocity.magnitude;
		}
		float n = 1/(float)collision.contacts.Length;
		hitPoint *= n;
		md *= n;
		
		float r = Random.Range(0.0f,1.0f);
		
		// About 30% of stay events faster than 0.1 queue a puff, sized by speed clamped to 0.1–1,
		// with alpha 0.02 * speed * AlphaFactor.
		if (r < 0.3 && md > 0.1)
		{
			float cool = Mathf.Clamp(md,0.1f,1);
			
			Color col = SampleFeatureColor(hitPoint);
			
			col.a = 5*md*0.004f*AlphaFactor;
			
			mParticlesSizeTime.Add(
							new QueuedBurst
							{
								EmitPosition = hitPoint + Vector3.up*0.3f,
								EmitVelocity = Vector3.zero,
								EmitMinEnergy = size*cool,
								EmitMaxEnergy = timeout,
								EmitColor = col
							});
		}
	}
	
    public void     Start()
    {
        GameObject camFM = GameObject.Find("CameraFeatureMap");
        if (camFM)
        {
            FeatureCam = camFM.GetComponent<Camera>();
            FeatureMap = camFM.GetComponent<FeatureMapTexture>();
        }
    }
}
