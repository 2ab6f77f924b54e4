/*
 * Per-wheel settings read by Attach in both tyre classes; the constructor fills defaults,
 * including a new TireModel, so Curve starts non-null.
 */
namespace VehiclePhysics
{
    public class TyreParameters
    {
        public float Mass;
        public float Damping;
        public float WheelRadius;
        public float Inertia;
        public TireModel Curve;
        public float TyreWidth;

        public TyreParameters() : base()
        {
            this.Damping = 15f;
            this.WheelRadius = 0.3f;
            this.Inertia = 1.5f;
            this.Curve = new TireModel();
            this.TyreWidth = 0.3f;
            return;
        }
    }
}
