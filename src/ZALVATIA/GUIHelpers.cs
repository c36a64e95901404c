using UnityEngine;

namespace ZALVATIA
{
  public sealed class GUIHelpers
  {
    public GUIHelpers()
    {
    }

    static public void OutlineGUIText(
      Rect rect,
      string str,
      Color fg,
      Color bg,
      string style)
    {
      // Number of displacements is hard-coded here; make sure it
      // matches the dimension of the offsets array!
      float[] xyOffsets =
      {
        0, -2,
	      1, -2,
	      2, -2,
	      2, -1,
	      2, 0,
	      2, 1,
	      2, 2,
	      1, 2,
	      0, 2,
	      -1, 2,
	      -2, 2,
	      -2, 1,
	      -2, 0,
	      -2, -1,
	      -2, -2,
	      -1, -1
      };
 
      // The background copies are drawn first, so the final foreground label sits on top of the
      // outline.
      GUI.color = bg;
      for ( int i = 0; i < 16; ++i )
      {
        // use a local rect to avoid mutating argument above
        Rect r = new Rect( rect );

        float dx = xyOffsets[ i << 1 ]; // i << 1 === 2 * i
        float  dy = xyOffsets[ ( i << 1 ) + 1 ]; // y is immediately after x
        r.x += dx;
        r.y += dy;

        GUI.Label( r, str, style );
      }

      GUI.color = fg;
      // GUI.color stays set to fg after return. Callers that need another tint must set it again.
      GUI.Label( rect, str, style );
    }
  }
}
