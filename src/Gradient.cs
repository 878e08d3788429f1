/*
 * Recolours the vertices of a UI graphic's mesh into a vertical two-colour gradient, reading the
 * mesh as a triangle stream and writing it back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Gradient : BaseMeshEffect
{
    [SerializeField]
    private Color colorTop;
    [SerializeField]
    private Color colorBottom;

    protected Gradient()
    {
    }

    public Color ColorTop
    {
        get { return colorTop; }
        set { colorTop = value; }
    }

    public Color ColorBottom
    {
        get { return colorBottom; }
        set
        {
            // Marking the vertices dirty makes ModifyMesh reapply the gradient on the next
            // rebuild.
            colorBottom = value;
            graphic.SetVerticesDirty();
        }
    }

    private void SetColor(List<UIVertex> verts, int index, Color32 c)
    {
        UIVertex uiVertex = verts[index];
        uiVertex.color = c;
        verts[index] = uiVertex;
    }

    private void ModifyVertices(List<UIVertex> verts)
    {
        // Works in groups of six vertices, the two triangles of one quad: positions 0, 4 and 5 get
        // the bottom colour and positions 1, 2 and 3 the top colour.
        for (int i = 0; i < verts.Count; i += 6)
        {
            SetColor(verts, i, ColorBottom);
            SetColor(verts, i + 1, ColorTop);
            SetColor(verts, i + 2, ColorTop);
            SetColor(verts, i + 3, ColorTop);
            SetColor(verts, i + 4, ColorBottom);
            SetColor(verts, i + 5, ColorBottom);
        }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        // The indexed mesh is expanded into a flat triangle list, recoloured, and then replaces
        // the old mesh entirely.
        var verts = new List<UIVertex>(vh.currentVertCount);
        vh.GetUIVertexStream(verts);
        ModifyVertices(verts);

        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
    }
}
