using UnityEngine;

public class BezierCurve : Curve
{
  private float _lengthDT;
  private float _length = -1.0f;
  
  public BezierCurve()
  {
  }
  
  /// <summary>
  /// The array is kept by reference when it has exactly 4 points. Otherwise its first 4 are copied,
  /// which throws when fewer are given.
  /// </summary>
  public override void FitCurve( Vector3[] controlPoints )
  {
    if( controlPoints.Length == 4 )
    {
      _controlPoints = controlPoints;
    }
    else //we'll copy the required number of control points
    {
      _controlPoints = new Vector3[4];
      for( int i=0; i<4; i++ )
      {
        _controlPoints[i] = controlPoints[i];
      }
    }
  }
  
  //using catmull-rom splines
  public override Vector3 ValueAt( float t )
  {
    t = Mathf.Clamp( t, 0.0f, 1.0f );
    
    float t2 = t*t;
    float t3 = t2*t;

    float alpha = 0.5f;//affects how weighted the control point is
                       //I think this controls how much each control point's effect drops off as you go further along the curve
    
    Vector3 t0 = alpha * ( _controlPoints[2] - _controlPoints[0] );
    Vector3 t1 = alpha * ( _controlPoints[3] - _controlPoints[1] );

    //this is the 'Hermite basis matrix' part of the equation
    float h00 = 2.0f*t3 - 3.0f*t2 + 1.0f;
    float h01 = -2.0f*t3 + 3.0f*t2;
    float h10 = t3 - 2.0f*t2 + t;
    float h11 = t3 - t2;
    
    return ( h00 * _controlPoints[1] + h01 * _controlPoints[2] + h10 * t0 + h11 * t1 );
  }
  
  public override float ApproximateLength( float dt )
  {
    // The length is cached per dt. The -1 start value forces the first computation.
    if( dt == _lengthDT && _length >= 0.0f )
    {
      return _length;
    }
    _lengthDT = dt;
    _length = 0.0f;
    // The sum covers samples from 0 up to and including t = 1, so the last piece is counted.
    for( float t = dt; t - dt < 1.0f; t += dt ) {
      _length += Vector3.Distance( ValueAt(Mathf.Min(t, 1.0f)), ValueAt(t-dt) );
    }
    return _length;
  }
}
