using UnityEngine;

//an abstract class to uniformly deal with the varios types of curves
public abstract class Curve {
  public enum CURVE_TYPES
  {
    LINEAR = 1,  //now included a "curve type" by using the number of control points
    BEZIER = 3
  };
  
  //---------------------
  protected Vector3[] _controlPoints;
  
  public abstract void FitCurve( Vector3[] controlPoints );
  public abstract Vector3 ValueAt( float t );
  public abstract float ApproximateLength( float dt );

  protected Curve() {}
  
  public static Curve CreateCurve( Vector3[] controlPoints )
  {
    // The curve type is picked by point count: 5 points give a Bezier curve, and any other count
    // gives a linear curve. Spline passes order + 2 points, of which only the first order + 1 are
    // filled.
    int curveType = controlPoints.Length-2;
    
    Curve curve = null;
    switch( curveType )
    {
    case 3:
      curve = new BezierCurve();
      break;
    default:
      curve = new LinearCurve();
      break;
    }
    curve.FitCurve( controlPoints );

    return curve;
  }
}
