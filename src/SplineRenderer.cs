using UnityEngine;

public class SplineRenderer
{
  private LineRenderer _lineRenderer;
  private Spline _curSpline;
  private int _curCurveCount;
  
  public float dt = 0.01f, lineWidth = 0.2f;
  
  public SplineRenderer( LineRenderer lineRenderer )
  {
    _lineRenderer = lineRenderer;
    _lineRenderer.SetVertexCount(0);
  }
  
  //NOTE: Can be used as an UpdateSpline method.
  //Completely redraws the spline if it's not the same one
  public void DrawSpline( Spline s )
  {
    // For the same spline, only the curves added since the last draw are appended.
    if( s == _curSpline ) {
      UpdateSpline();
    }
    else {
      _curCurveCount = 0;
      RenderSpline(s);
    }
    
    _curSpline = s;
    _curCurveCount = s.curveCount;
    
    _lineRenderer.SetWidth( this.lineWidth, this.lineWidth );
  }

  public void Reset()
  {
  	_curSpline = null;
  	_lineRenderer.SetVertexCount(0);
  }
  
  // Takes the new curves and adds them to the Line Renderer
  private void AppendCurve( Curve c )
  {
    // Each curve gets about 1/dt vertices. For example, with dt = 0.01, curve 2 starts at vertex
    // 200.
    int start = (int)Mathf.Floor(_curCurveCount / dt);
    int count = (int)Mathf.Ceil((_curCurveCount + 1) / dt);
    _lineRenderer.SetVertexCount( count + 1 );
    
    int curPointIndex = start;
    for( float t = 0.0f; t <= 1.0f; t += dt )
    {
      _lineRenderer.SetPosition( curPointIndex++, c.ValueAt( t ) );
    }
    // The vertex count is cut to the number actually written, because float steps may give one
    // sample fewer than count.
    _lineRenderer.SetVertexCount( curPointIndex );
    _curCurveCount++;
  } 
  
  // Adds new control points to the already-drawn spline
  private void UpdateSpline() {
    int newC = _curSpline.curveCount;
    for( int i = _curCurveCount; i < newC; i++ )
    {
      AppendCurve( _curSpline.GetCurve(i) ); //add new curve
    }
  }
  
  // Draws a spline on a Line Renderer
  private void RenderSpline( Spline s ) 
  {
    for( int i=0; i<s.curveCount; i++ )
    {
      AppendCurve( s.GetCurve(i) );
    }
  }
}
