/*
 * Base drivetrain node. Nodes form a tree through ConnectOutput, which fills one of two output
 * slots and points the child's Source back at the parent. Update then walks the tree from the top,
 * and subclasses set Torque and Speed before calling the base to reach their outputs. Ratio and
 * Inertia keep cached inverses through their setters.
 */
using System;
using System.Linq;

namespace VehiclePhysics
{
	public class PoweredNode
	{
		private static Func<PoweredNode, bool> notNullFilter;
		protected float Inertia = 1f;
		protected float Ratio = 1f;
		private float inverseInertia = 0f;
		private float inverseRatio = 0f;
		private VehicleBase vehicle;
		/// <summary>
		/// Two slots; ConnectOutput accepts only indices 0 and 1.
		/// </summary>
		public PoweredNode[] Outputs = new PoweredNode[2u];
		public PoweredNode Source;
		public float Torque = 0f;
		public float Speed = 0f;
		public float Coupling = 0.5f;
		private const uint OutputCount = 2u;

		public PoweredNode()
		{
			this.SetRatio( 1f );
			this.SetInertia( 1f );
		}
		public float GetInverseRatio()
		{
			return this.inverseRatio;
		}
		private void SetInverseRatio(float value)
		{
			this.inverseRatio = value;
		}
		public float GetInverseInertia()
		{
			return this.inverseInertia;
		}
		private void SetInverseInertia(float value)
		{
			this.inverseInertia = value;
		}
		public float GetRatio()
		{
			return this.Ratio;
		}
		public void SetRatio(float value)
		{
			// A zero ratio is replaced by 1 so that the cached inverse stays finite.
			if ( value == 0f )
			{
				this.Ratio = 1f;
				this.SetInverseRatio( 1f / this.Ratio );
			}
			else
			{
				this.Ratio = value;
				this.SetInverseRatio( 1f / value );
			}
		}
		public float GetInertia()
		{
			return this.Inertia;
		}
		public void SetInertia(float value)
		{
			this.Inertia = value;
			this.SetInverseInertia( 1f / this.Inertia );
		}
		public VehicleBase GetVehicle()
		{
			return this.vehicle;
		}
		private void SetVehicle(VehicleBase value)
		{
			this.vehicle = value;
		}
		/// <summary>
		/// Engine and Differential declare their own IsConnected without override, so a call
		/// through a PoweredNode reference reaches this version.
		/// </summary>
		public virtual bool IsConnected()
		{
			return true;
		}
		public virtual float ComputeOutput(float timeStep)
		{
			return 0f;
		}
		public virtual bool Attach(VehicleBase owner)
		{
			this.SetVehicle( owner );
			return true;
		}
		public virtual void Reset()
		{
			this.Torque = 0f;
			this.Speed = 0f;
		}
		public void ConnectOutput(int index, PoweredNode output)
		{
			if ( index >= 2L )
			{
                App.Core.Global.Fail( "Invalid index for output in PoweredConnection" );
				return;
			}
			this.Outputs[index] = output;
			if ( output != null )
			{
				// Sets the back-link that Gearbox and Differential read as Source.
				output.Source = this;
			}
		}

		public virtual void Update(float timeStep)
		{
			PoweredNode[] array = this.Outputs;
			if ( notNullFilter == null )
			{
				notNullFilter = new Func<PoweredNode, bool>( IsNotNull );
			}
			// Recursion follows the outputs depth first, skipping null slots.
			foreach ( PoweredNode current in from output in array where output != null where notNullFilter( output ) select output )
			{
				current.Update( timeStep );
			}
		}

		private static bool IsNotNull(PoweredNode node)
		{ return node != null; }
	}
}
