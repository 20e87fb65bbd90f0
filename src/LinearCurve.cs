using UnityEngine;

public class LinearCurve : Curve  // we're not going to worry about curves with more than 2 points for this example
{
  private Vector3 _direction;
  
  //used for gizmos.. to avoid excessive Vector3.Distance calls
  private float _length = -1.0f; 
  
  public LinearCurve()
  {
  }
  
  public override void FitCurve( Vector3[] controlPoints )
  {
    // The array is kept by reference when it has exactly 2 points. Otherwise its first 2 are
    // copied.
    if( controlPoints.Length == 2 )
    {
      _controlPoints = controlPoints;
    }
    else //we'll copy the required number of control points
    {
      _controlPoints = new Vector3[2];
      for( int i=0; i<2; i++ )
      {
        _controlPoints[i] = controlPoints[i];
      }
    }          
    
    _direction = _controlPoints[1] - _controlPoints[0];
  }
  
  public override Vector3 ValueAt( float t )
  {
    t = Mathf.Clamp( t, 0.0f, 1.0f );
    //parametric line representation.. we save the _direction from instantiation for faster eval.
    return new Vector3( _direction.x * t + _controlPoints[0].x,
                        _direction.y * t + _controlPoints[0].y,
                        _direction.z * t + _controlPoints[0].z );
  }
  
  public override float ApproximateLength( float dt )
  {
    //the length between 2 control points is always the same so this whole function could be skipped really
    if( _length == -1.0f ) 
    {
      _length = Vector3.Distance( _controlPoints[0], _controlPoints[1] );
    }
    return _length;
  }
}
