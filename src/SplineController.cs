/// <summary>
/// The track spline that the replay cameras follow: a spline controller through its child points, as the
/// track's other spline controllers are.
/// </summary>
[UnityEngine.AddComponentMenu("Spline/Spline Controller")]
public class SplineController : DSplineController {
}
