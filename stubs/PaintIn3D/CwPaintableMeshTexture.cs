// Stand-in for Paint in 3D's PaintIn3D.CwPaintableMeshTexture: a paintable texture on a mesh (all behaviour is in CwPaintableTexture).
using PaintCore;

namespace PaintIn3D
{
    public class CwPaintableMeshTexture : CwPaintableTexture { }
}
