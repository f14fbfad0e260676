/*
 * Builds a rounded-rectangle mesh as a fan of triangles around a centre vertex, which is vertex 0.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>
    /// Image that draws a rounded-corner panel when no sprite is assigned;
    /// an assigned sprite is drawn as a normal image.
    /// </summary>
    public sealed class RoundedPanel : Image
    {
        public float Radius = 16f;

        protected override void OnPopulateMesh( VertexHelper mesh )
        {
            if( sprite )
            {
                base.OnPopulateMesh( mesh );
                return;
            }

            mesh.Clear();
            Rect rect = GetPixelAdjustedRect();
            // Radius is capped at half the shorter side, so a 100 x 20 rect with Radius 16 uses 10
            // and its short ends become semicircles.
            float radius = Mathf.Min( Radius, Mathf.Min( rect.width, rect.height ) * 0.5f );
            mesh.AddVert( rect.center, color, Vector4.zero );
            int ring = 0;
            // Corners run counter-clockwise from top-right (0 to 90 degrees) through top-left,
            // bottom-left and bottom-right, each adding 9 vertices, 36 in all. The gap between one
            // corner's last vertex and the next corner's first forms a straight edge.
            for( int corner = 0; corner < 4; corner++ )
            {
                float first = corner * 90f;
                Vector2 center = new Vector2(
                    corner == 0 || corner == 3 ?
                    rect.xMax - radius : rect.xMin + radius,
                    corner < 2 ? rect.yMax - radius : rect.yMin + radius );
                for( int step = 0; step <= 8; step++ )
                {
                    float angle = ( first + ( 90f * step / 8f ) ) * Mathf.Deg2Rad;
                    mesh.AddVert( center + new Vector2(
                        Mathf.Cos( angle ), Mathf.Sin( angle ) ) * radius,
                        color, Vector4.zero );
                    ring++;
                }
            }
            // The last triangle joins vertex 36 back to vertex 1, which closes the fan.
            for( int index = 1; index <= ring; index++ )
                mesh.AddTriangle( 0, index, index == ring ? 1 : index + 1 );
        }
    }
}
