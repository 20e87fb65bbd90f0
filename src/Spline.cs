using UnityEngine;

public class Spline {
  public const int MAX_CURVES = 1024;

  public const float DT = 0.01f;
  
  //---------------------------------
  
  private float _length;
  
  private Vector3[] _controlPoints;
  private int _curControlPoint;
  
  private Curve[] _curves;
  private int _curCurve;
  
  private int _cpsSinceCurve;
  
  /// <summary>
  /// The order is the enum value: 3 for Bezier, 1 for linear.
  /// </summary>
  private Curve.CURVE_TYPES _curveType = Curve.CURVE_TYPES.BEZIER;
  
  public Spline()
  {
    Reset();
  }

  public static Spline CreateSmooth( Spline rough )
  {
    // Splines shorter than 1 unit are returned unchanged, not copied.
    if( rough.length < 1.0f )
    {
      return rough;
    }

    Spline s = new Spline();
    s.curveType = Curve.CURVE_TYPES.BEZIER;

    //here we use the spline's length
    float dt = 1 / ( rough.length * 3 );

    // Each end point is added twice so that the first and last Catmull-Rom segments reach the
    // ends.
    s.AddControlPoint( rough.ValueAt(0.0f) );
    s.AddControlPoint( rough.ValueAt(0.0f) );
    for( float t = 0.0f; t <= 1.0f; t += dt )
    {
      s.AddControlPoint( rough.ValueAt(t) );
    }
    s.AddControlPoint( rough.ValueAt(1.0f) );
    s.AddControlPoint( rough.ValueAt(1.0f) );

    s.curveType = rough.curveType;
    return s;
  }

  public static Spline CreateTruncated( Spline tooLong, float targetLength )
  {
    // A null or empty spline, or one already shorter than the target, is returned as the same
    // object.
    if( tooLong == null || tooLong.length == 0f || tooLong.length < targetLength )
    {
      return tooLong;
    }
    else if( targetLength == 0f )
    {
      return new Spline();
    }

    Spline s = new Spline();
    s.curveType = tooLong.curveType;

    //take first (order + 1) / 2 cps
    float dt = 1 / (3 * tooLong.length);
    // The start point is repeated (order + 1) / 2 times. For Bezier that is 2 times, and for
    // linear it is 1 time.
    for( int i = 0; i < (int)( (float)( tooLong.order + 1) / 2.0f ); ++i )
    {
      s.AddControlPoint( tooLong.ValueAt(0.0f) );
    }
    //add each to stop
    float stopTime = (targetLength) / (tooLong.length);
    for( float t = 0f; t <= stopTime; t += dt )
    {
      s.AddControlPoint( tooLong.ValueAt(t) );
    }
    //add stop (order + 1) / 2 times
    for( int i = 0; i < (int)( (float)( tooLong.order + 1) / 2.0f ); ++i )
    {
      s.AddControlPoint( tooLong.ValueAt(stopTime) );
    }

    return s;
  }

  /////////////////////////////////////////////////////////////
  
  public int order
  {
    get { return (int)_curveType; }
  }
  
  public Curve.CURVE_TYPES curveType
  {
    get { return _curveType; }
    set { _curveType = value; }
  }
  
  public float length
  {
    get { return _length; }
  }
  
  public int curveCount
  {
    get { return _curCurve; }
  }
  
  //returns a specific curve if we need to for emergencies
  public Curve GetCurve( int index ) {
    return _curves[index];
  }
  
  // Adds a control point to our curve.
  // Every time we have enough control points we add a curve to our spline
  public void AddControlPoint( Vector3 cp )
  {
    // When the buffer is full, the write position wraps to the second-to-last slot, so later
    // points overwrite the end.
    if( _controlPoints.Length <= _curControlPoint  )
    {
      _curControlPoint = _controlPoints.Length-2;
    }
    _controlPoints[_curControlPoint++] = cp;
    ++_cpsSinceCurve;
    
    //we need at least 4 control points to make a cubic curve and 2 to make a linear one
    if( _cpsSinceCurve < order + 1 || _curControlPoint < order+1 ) { return; }
    
    //add a curve to our list
    Vector3[] nextCps = new Vector3[order+2];
    for( int i = 0; i < order + 1; i++ ) {
      nextCps[i] = _controlPoints[_curControlPoint-(order+1)+i];
    }
    AddCurve(nextCps);
    // The whole length is summed again on every added curve, which costs time in proportion to the
    // number of curves.
    RecalculateLength();
  }
  
  // Returns a 3D vector representing a position at time t
  // where time passes from 0 to 1
  public Vector3 ValueAt( float t )
  {
    t = Mathf.Clamp( t, 0.0f, 1.0f );
    float length_sofar = 0.0f;
    float total_length = this.length;
    // The position is found by arc length, not by dividing t evenly across curves.
    float seglength = total_length * t;
    
    for( int i = 0; i < _curCurve; ++i )
    {
      float curLength = _curves[i].ApproximateLength(DT);
      if( (length_sofar + curLength) >= seglength )
      {
        float segT = (seglength - length_sofar);
        float curveTime;
        if(curLength != 0f){
          curveTime = segT/curLength;
        }
        else{
          curveTime = 0f;
        }
        return _curves[i].ValueAt( curveTime );
      }
      length_sofar += curLength;
    }
    if( _curCurve > 0 )
    {
      return _curves[_curCurve-1].ValueAt( 1.0f );
    }
    
    // A spline with no curves gives the zero vector.
    return new Vector3();
  }
  
  // returns the tangent along the spline at t
  public Vector3 TangentAt( float t )
  {
    // The offsets are clamped in ValueAt, so at the ends this is a one-sided difference.
    return ( ValueAt( t + DT ) - ValueAt( t - DT ) ).normalized;
  }
  
  public void Reset()
  {
    _controlPoints = new Vector3[ 4096 ];
    _curves = new Curve[MAX_CURVES];
    _curControlPoint = 0;
    _curCurve = 0;
    // _cpsSinceCurve is not reset here.
    _length = 0.0f;
  }
  
  // Adds a new curve to our list of curves
  private void AddCurve( Vector3[] cps )
  {
    // Curves beyond MAX_CURVES are dropped silently.
    if( _curCurve >= MAX_CURVES ) { return; }
    
    _curves[_curCurve++] = Curve.CreateCurve( cps );
  }
  
  // Go through our list of curves to calculate the spline's length
  private void RecalculateLength()
  {
    float total = 0.0f;
    for( int i = 0; i < _curCurve; i++ )
    {
      total += _curves[i].ApproximateLength( DT );
    }
    _length = total;
  }
}
